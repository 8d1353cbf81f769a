/*
 * Player-controlled actor whose behaviour is chosen by the run, glue and tail flags. Step reads
 * keyboard keys into a name-entry buffer and turns the queued buttons into a force on the head
 * block, shape.blocks[0]. Complete then handles tail movement or rotation tricks, respawns eaten
 * food, and runs any pending row collapse. The collision callbacks Eat, OnPush, OnPushed and
 * OnPushRigid set the food, superFood and collapseState fields that Complete consumes, or end the
 * life through the arena.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SmackPack.Animation;
using System;
using System.Collections.Generic;


namespace SmackPack.RockEngine
{
    class Player : Actor
    {
        /// <summary>
        /// A run of adjacent blocks in one line counts as full once it reaches exactly this many
        /// blocks (see Collapse).
        /// </summary>
        private const int MaxRowLength = 10;    // Must be larger than 2.

        /// <summary>
        /// When false, yellow, white and ordinary food add no score, and a superfood is not
        /// respawned as ordinary food after spawning its blocks.
        /// </summary>
        private bool scoreForApples;

        /// <summary>
        /// Glue mode makes the head a non-eater, keeps block stickiness, and merges touching
        /// glueable shapes into the player.
        /// </summary>
        private bool glue;

        /// <summary>
        /// In tail mode Complete drags the body behind the head instead of reading rotation
        /// buttons.
        /// </summary>
        private bool tail;

        /// <summary>
        /// In run mode the player keeps moving along directionPrev, and pushing into any foreign
        /// block ends the life.
        /// </summary>
        private bool run;

        /// <summary>
        /// Direction used on the previous step. Zero length means not yet moving, which makes run
        /// mode start from the arena direction rotated left.
        /// </summary>
        private Point2 directionPrev = new Point2();

        private int score;

        /// <summary>
        /// Tail segments still to grow. Each tail move with a free cell behind the last block
        /// spends one.
        /// </summary>
        private int foodCount = 5;

        /// <summary>
        /// Second queued direction from the last step, exposed through DirectionPrognosis; null
        /// when there is none.
        /// </summary>
        private Point2 directionPrognosis;

        /// <summary>
        /// Non-null while a row-collapse scan is pending. Glue sets it and Collapse clears it after
        /// all four directions are scanned.
        /// </summary>
        private CollapseState collapseState;

        /// <summary>
        /// Eaten ordinary food block waiting for FoodCreate to put it back at a random reachable
        /// cell.
        /// </summary>
        private Block food;

        /// <summary>
        /// Eaten white block around which FoodCreate spawns new blocks.
        /// </summary>
        private Block superFood;

        /// <summary>
        /// After a board rotation this makes the following Complete skip the rotation buttons once.
        /// </summary>
        private bool creatorRotateIgnore;

        /// <summary>
        /// The same one-call skip, applied to rolling the player's own shape.
        /// </summary>
        private bool playerRotateIgnore;

        /// <summary>
        /// Name-entry buffer, seeded with the gamer tag and edited through OnInput.
        /// </summary>
        private string input = "";

        private bool capital = true;

        /// <summary>
        /// Scan cursor for Collapse. Step moves offset one cell along direction from the head.
        /// Rotate turns the direction right, resets offset, and returns true on its fourth turn, so
        /// all four directions get scanned.
        /// </summary>
        private class CollapseState
        {
            private int count;

            public Point2 direction;

            public Point2 offset;

            public CollapseState(Point2 direction)
            {
                count = 0;
                this.direction = new Point2(direction);
                offset = new Point2();
            }


            public void Step()
            {
                offset += direction;
            }


            public bool Rotate()
            {
                count++;
                direction = direction.RotateRight();
                offset = new Point2();
                return 4 == count;
            }
        }


        public Player(Shape shape, bool glue, bool tail, bool run, int score, bool scoreForApples) : base(shape, false)
        {
            this.scoreForApples = scoreForApples;
            this.glue = glue;
            this.tail = tail;
            this.run = run;
            this.score = score;
            // Only a non-glue player eats with its head; a glue player absorbs shapes through Glue
            // instead.
            shape.blocks[0].eater = !glue;
            input = Controller.GamerTagGet();
            shape.actor = this;
            // Without glue, every block in the body has its stickiness cleared.
            if (!glue)
            {
                foreach (Block block in shape.blocks)
                {
                    block.sticky = 0;
                }
            }
        }


        public int ScoreGet()
        {
            return score;
        }


        public void ScoreAdd(int delta)
        {
            score += delta;
        }


        /// <summary>
        /// Copies the name buffer and capitalisation flag out through the ref parameters.
        /// </summary>
        public void GetInput(ref string input, ref bool capital)
        {
            input = this.input;
            capital = this.capital;
        }


        /// <summary>
        /// Edits the name buffer. '&lt;' deletes the last character, '^' toggles capital, '_'
        /// becomes a space, and anything else is appended.
        /// </summary>
        private void OnInput(string keys)
        {
            if ("<" == keys)
            {
                // Trimming
                if (0 < input.Length)
                {
                    input = input.Substring(0, input.Length - 1);
                }
            }
            else if ("^" == keys)
            {
                // Capitalize
                capital = !capital;
            }
            else
            {
                if ("_" == keys) keys = " ";
                // At 12 or more characters, the first 11 are kept and the new text replaces the
                // rest: "ABCDEFGHIJKL" plus "M" gives "ABCDEFGHIJKM".
                if (12 > input.Length)
                {
                    input += keys;
                }
                else
                {
                    input = input.Substring(0, 11) + keys;
                }
            }
        }


        public override void Step(bool lowFrequentAlso)
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;

            // Keyboard keys feed name entry: Back deletes, Space types a space, single-character
            // key names (letters) are typed as they are, and D0–D9 type their digit.
            List<Keys> keys = Controller.GetPressedKeys();
            foreach (Keys key in keys)
            {
                string keyString = key.ToString();
                if ("Back" == keyString)
                {
                    OnInput("<");
                }
                else if ("Space" == keyString)
                {
                    OnInput("_");
                }
                else if (1 == keyString.Length && char.IsLetterOrDigit(keyString, 0))
                {
                    OnInput(keyString);
                }
                else if (2 == keyString.Length && 'D' == keyString[0] && char.IsDigit(keyString, 1))
                {
                    // the digit keys are named D0 to D9
                    OnInput(keyString.Substring(1));
                }
            }

            // direction stays zero when no direction is chosen, and a zero direction later means
            // no force. Directions are relative to the arena direction: Down is the arena
            // direction itself, Up its inverse, and Left and Right its right and left rotations.
            Point2 direction = new Point2();
            Point2 direction2 = null;
            Point2 directionOld = new Point2(arena.DirectionGet());
            if (run)
            {
                if (0 == directionPrev.Length())
                {
                    direction = arena.DirectionGet().RotateLeft();
                }
                else
                {
                    direction = directionPrev;

                    bool first = false;
                    // Only the first recognised button in the queue counts. Triggers and shoulders
                    // turn relative to the current heading, while the stick and D-pad pick an
                    // arena-relative direction.
                    List<Buttons> queue = Controller.GetPressedButtonsQueue();
                    foreach (Buttons button in queue)
                    {
                        if (first)
                        {
                            break;
                        }
                        switch (button)
                        {
                            // Pre ordered list of directions
                            case Buttons.LeftTrigger:
                            case Buttons.LeftShoulder:
                                direction = directionPrev.RotateLeft();
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.RightTrigger:
                            case Buttons.RightShoulder:
                                direction = directionPrev.RotateRight();
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickLeft:
                            case Buttons.DPadLeft:
                                direction = directionOld.RotateRight();
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickRight:
                            case Buttons.DPadRight:
                                direction = directionOld.RotateLeft();
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickUp:
                            case Buttons.DPadUp:
                                direction = directionOld.Invert();
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickDown:
                            case Buttons.DPadDown:
                                direction = directionOld;
                                first = true;
                                Controller.IsButtonDown(button);
                                break;
                        }
                    }


                    // Reversing straight back is refused; choosing the opposite direction keeps
                    // the current heading.
                    if (direction.Opposite(directionPrev))
                    {
                        direction = directionPrev;
                    }
                }
            }
            else
            {
                // Normal mode reads up to two directions from the queue. Step 0 takes the first,
                // step 1 the second, and step 2 ends the scan at the next button.
                int step = 0;

                List<Buttons> queue = Controller.GetPressedButtonsQueue();
                foreach (Buttons button in queue)
                {
                    if (0 == step)
                    {
                        switch (button)
                        {
                            // Pre ordered list of directions
                            case Buttons.LeftThumbstickLeft:
                            case Buttons.DPadLeft:
                                direction = directionOld.RotateRight();
                                step = 1;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickRight:
                            case Buttons.DPadRight:
                                direction = directionOld.RotateLeft();
                                step = 1;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickUp:
                            case Buttons.DPadUp:
                                direction = directionOld.Invert();
                                step = 1;
                                Controller.IsButtonDown(button);
                                break;
                            case Buttons.LeftThumbstickDown:
                            case Buttons.DPadDown:
                                direction = directionOld;
                                step = 1;
                                Controller.IsButtonDown(button);
                                break;
                            default:
                                break;
                        }
                    }
                    else if (1 == step)
                    {
                        switch (button)
                        {
                            // Pre ordered list of directions
                            case Buttons.DPadLeft:
                            case Buttons.LeftThumbstickLeft:
                                direction2 = directionOld.RotateRight();
                                step = 2;
                                break;
                            case Buttons.DPadRight:
                            case Buttons.LeftThumbstickRight:
                                direction2 = directionOld.RotateLeft();
                                step = 2;
                                break;
                            case Buttons.DPadUp:
                            case Buttons.LeftThumbstickUp:
                                direction2 = directionOld.Invert();
                                step = 2;
                                break;
                            case Buttons.DPadDown:
                            case Buttons.LeftThumbstickDown:
                                direction2 = directionOld;
                                step = 2;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (2 == step)
                    {
                        break;
                    }
                }

                // A second direction equal to the first is dropped. An opposite pair cancels out,
                // so the player does not move this step.
                if (null != direction2)
                {
                    if (direction2 == direction) direction2 = null;
                    else if (direction2.Opposite(direction))
                    {
                        direction2 = null;
                        direction = new Point2();
                    }
                }
            }

            // Pressing A activates every neighbouring block that has text. Plain text other than
            // "Next" is typed into the name buffer with a score event. Blocks with a url, or the
            // text "Next", trigger a hit and OnGosub with their url.
            if (Controller.IsButtonDown(Buttons.A))
            {
                foreach (Point2 delta in Point2.deltas)
                {
                    Block block2 = arena.GetBlock(block.position + delta);
                    if (null != block2 && null != block2.text)
                    {
                        if (null == block2.url && "Next" != block2.text)
                        {
                            arena.OnScore();
                            OnInput(block2.text);
                        }
                        else
                        {
                            arena.OnHit(block2.position);
                            arena.OnGosub(block2.url);
                        }
                    }
                }
            }

            // The prognosis is reset each step and is set only when this step moves and a second
            // direction was queued.
            directionPrognosis = null;
            if (0 < direction.Length())
            {
                Force force = new Force(this, block, direction);
                arena.forces.Add(force);
                if (null != direction2)
                {
                    directionPrognosis = direction2;
                }
            }
            // In run mode this stored direction is what keeps the player moving without input.
            directionPrev = direction;
        }


        /// <summary>
        /// Returns the queued second direction only for blocks of this player's shape, otherwise
        /// null.
        /// </summary>
        public Point2 DirectionPrognosis(Block block)
        {
            Point2 prognosis = null;
            if (null != directionPrognosis)
            {
                if (shape.blocks.Contains(block))
                {
                    prognosis = directionPrognosis;
                }
            }
            return prognosis;
        }


        /// <summary>
        /// In tail mode this moves the body; otherwise it applies the board-rotate and roll
        /// buttons. In every mode it then respawns pending food and finishes any pending collapse.
        /// </summary>
        public override void Complete(bool lowFrequentAlso)
        {
            if (tail)
            {
                Tail();
            }
            else
            {
                if (creatorRotateIgnore)
                {
                    creatorRotateIgnore = false;
                }
                else if (Controller.IsButtonDown(Controller.TrickButtons.RotateLeft))
                {
                    Creator.Rotate(true);
                    creatorRotateIgnore = true;
                }
                else if (Controller.IsButtonDown(Controller.TrickButtons.RotateRight))
                {
                    Creator.Rotate(false);
                    creatorRotateIgnore = true;
                }

                if (playerRotateIgnore)
                {
                    playerRotateIgnore = false;
                }
                else if (Controller.IsButtonDown(Controller.TrickButtons.RollLeft))
                {
                    shape.RotateAndPublish(true);
                    playerRotateIgnore = true;
                }
                else if (Controller.IsButtonDown(Controller.TrickButtons.RollRight))
                {
                    shape.RotateAndPublish(false);
                    playerRotateIgnore = true;
                }
            }
            FoodCreate();
            Collapse();
        }


        /// <summary>
        /// Does nothing unless food or superFood is pending, and does nothing while no cell is
        /// reachable from the head. For superFood, each delta d is paired with the next delta d' to
        /// try the cell superFood + 2d + d'; for example, d = (1,0) and d' = (0,1) give an offset
        /// of (2,1). Each candidate reachable cell gets a new block whose previous position is the
        /// superfood cell and whose rotation is Atan2(-d.X, -d.Y).
        /// </summary>
        private void FoodCreate()
        {
            if (null != superFood || null != food)
            {
                Block block = shape.blocks[0];
                Arena arena = block.arena;
                List<Point> reachables = arena.ReachablesGet(block.position.ToPoint());
                if (0 < reachables.Count)
                {
                    if (null != superFood)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Point2 point = Point2.deltas[i];
                            Point2 point2 = Point2.deltas[(i + 1) % 4];
                            Point2 position = superFood.position + point * 2 + point2;
                            if (reachables.Contains(position.ToPoint()))
                            {
                                Shape shape = new Shape(new Block(arena, null, position, Math.Atan2(-point.X, -point.Y))
                                {
                                    positionPrev = superFood.position
                                });
                                if (shape.Publish())
                                {
                                    arena.shapes.Add(shape);
                                }
                            }
                        }

                        // With apple scoring on, the superfood block is also respawned below as
                        // ordinary food.
                        if (scoreForApples)
                        {
                            food = superFood;
                        }
                        superFood = null;
                    }
                    if (null != food)
                    {
                        // The eaten block object itself is placed at a cell chosen at random from
                        // the reachable list, using a generator seeded with the current
                        // millisecond.
                        Random rnd = new Random(DateTime.Now.Millisecond);
                        int index = rnd.Next(reachables.Count);
                        Point pointNew = reachables[index];
                        Point2 position = new Point2(pointNew);
                        arena.SetBlock(position, food);
                        food = null;
                    }
                }
            }
        }


        /// <summary>
        /// Collects the player's blocks on the line through head + offset that runs across
        /// direction. For a vertical direction this is the row at that Y sorted by X; otherwise it
        /// is the column at that X sorted by Y. Returns null when head + offset lies outside the
        /// bounds from shape.Size, which ends that scan direction.
        /// </summary>
        private List<Block> Row(Point2 direction, Point2 offset)
        {
            List<Block> blocks = null;
            Block block = shape.blocks[0];
            Arena arena = block.arena;
            Point2 max = new Point2();
            Point2 min = new Point2();
            shape.Size(ref max, ref min);
            Point2 position = block.position + offset;
            if (min.X <= position.X && position.X <= max.X && min.Y <= position.Y && position.Y <= max.Y)
            {
                blocks = new List<Block>();
                if (direction.Vertical())
                {
                    foreach (Block block1 in shape.blocks)
                    {
                        if (block.position.Y + offset.Y == block1.position.Y)
                        {
                            blocks.Add(block1);
                        }
                    }
                    blocks.Sort(delegate (Block block1, Block block2)
                    {
                        return Math.Sign(block1.position.X - block2.position.X);
                    });
                }
                else
                {
                    foreach (Block block1 in shape.blocks)
                    {
                        if (block.position.X + offset.X == block1.position.X)
                        {
                            blocks.Add(block1);
                        }
                    }
                    blocks.Sort(delegate (Block block1, Block block2)
                    {
                        return Math.Sign(block1.position.Y - block2.position.Y);
                    });
                }
            }
            return blocks;
        }


        /// <summary>
        /// Flood fill: gives the neighbours that are player blocks with no shape yet to this block's
        /// shape, then recurses from each.
        /// </summary>
        private void AddAdjecentBlocks(Block block)
        {
            Shape shape = block.shape;
            Arena arena = block.arena;
            foreach (Point2 delta in Point2.deltas)
            {
                Block block1 = arena.GetBlock(block.position + delta);
                // Blocks with a shape already set are not revisited, and the Contains check keeps
                // the fill inside blocks that belong to the player.
                if (null != block1 && null == block1.shape && this.shape.blocks.Contains(block1))
                {
                    block1.shape = shape;
                    shape.blocks.Add(block1);
                    AddAdjecentBlocks(block1);
                }
            }
        }


        /// <summary>
        /// Splits the player's blocks into connected pieces. Every block's shape is cleared first,
        /// then each block still without a shape seeds a new Shape and flood-fills its neighbours
        /// into it. Afterwards block.shape refers to these new pieces, so Collapse has to reassign
        /// the piece that stays with the player.
        /// </summary>
        private List<Shape> Disconnected()
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;
            foreach (Block block1 in shape.blocks)
            {
                block1.shape = null;
            }
            List<Shape> shapeList = new List<Shape>();
            foreach (Block block1 in this.shape.blocks)
            {
                if (null == block1.shape)
                {
                    Shape shape = new Shape(block1);
                    shapeList.Add(shape);
                    AddAdjecentBlocks(block1);
                }
            }
            return shapeList;
        }


        /// <summary>
        /// Runs the whole pending scan in one call. For each direction it walks offsets from the
        /// head and splits each line into runs of adjacent blocks. Any run reaching MaxRowLength is
        /// removed, except the head, for 10 points per block. Pieces cut off from the head then
        /// become separate shapes.
        /// </summary>
        private void Collapse()
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;
            while (null != collapseState)
            {
                List<Block> blocks = Row(collapseState.direction, collapseState.offset);
                if (null == blocks)
                {
                    // Leaving the bounding box ends this direction, and the fourth rotation ends
                    // the scan.
                    if (true == collapseState.Rotate())
                    {
                        collapseState = null;
                    }
                    continue;
                }
                List<List<Block>> fullRuns = new List<List<Block>>();
                List<Block> currentRun = null;
                Block block1Prev = null;
                foreach (Block block1 in blocks)
                {
                    if (null == block1Prev)
                    {
                        currentRun = new List<Block>();
                        currentRun.Add(block1);
                    }
                    else
                    {
                        if (block1Prev.position.Adjacent(block1.position))
                        {
                            currentRun.Add(block1);
                            // A run is recorded once, when it reaches exactly MaxRowLength. Blocks
                            // that extend it later are still added to the same list, so a run of
                            // 12 removes all 12 blocks.
                            if (currentRun.Count == MaxRowLength)
                            {
                                fullRuns.Add(currentRun);
                            }
                        }
                        else
                        {
                            currentRun = new List<Block>();
                            currentRun.Add(block1);
                        }
                    }
                    block1Prev = block1;
                }
                // No full run at this offset, so the scan moves one cell further along the
                // direction.
                if (0 == fullRuns.Count)
                {
                    collapseState.Step();
                    continue;
                }
                foreach (List<Block> fullRun in fullRuns)
                {
                    foreach (Block block1 in fullRun)
                    {
                        // The head is never removed, so shape.blocks[0] still exists after the
                        // collapse.
                        if (block1 != block)
                        {
                            shape.blocks.Remove(block1);
                            arena.SetBlock(block1.position, null);
                            arena.PlayerScoreAdd(10);
                            arena.OnBling(block1.position);
                        }
                    }
                }
                // The offset is not advanced after a removal, so the same line is scanned again on
                // the next pass.
                List<Shape> pieces = Disconnected();
                foreach (Shape shape in pieces)
                {
                    // The piece holding the head stays with the player, and its blocks point back
                    // at the player's shape. Every other piece leaves the player and becomes a
                    // gravity-driven, glueable shape with sticky 1, handed to Creator.active.
                    if (shape.blocks.Contains(block))
                    {
                        foreach (Block block1 in shape.blocks)
                        {
                            block1.shape = this.shape;
                        }
                    }
                    else
                    {
                        foreach (Block block1 in shape.blocks)
                        {
                            this.shape.blocks.Remove(block1);
                        }
                        arena.shapes.Add(shape);
                        shape.applyGravity = true;
                        shape.glueable = true;
                        shape.actor = Creator.active;
                        foreach (Block block1 in shape.blocks)
                        {
                            block1.sticky = 1;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Snake movement that runs only after the head has changed cell. Each following block, in
        /// list order, moves into the previous position of the block ahead of it. If a block is
        /// more than one orthogonal step from that cell, the chain stops there, and every block
        /// past it is cut loose as its own yellow, eatable, non-rigid, non-sticky block.
        /// </summary>
        private void Tail()
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;
            if (tail)
            {
                if (null != block.positionPrev)
                {
                    if (block.position.X != block.positionPrev.X || block.position.Y != block.positionPrev.Y)
                    {
                        Block block1Prev = block;
                        List<Block> blocksNew = new List<Block>();
                        foreach (Block block1 in shape.blocks)
                        {
                            if (block1 != block)
                            {
                                Point2 position = new Point2(block1Prev.positionPrev);

                                // Must be handle gracefully
                                if (block1.position.DistanceOrthogonal(block1Prev.positionPrev) > 1)
                                {
                                    break;
                                }

                                // The old cell is cleared before the new one is written, so the
                                // arena holds the block at only one position.
                                block1.arena.SetBlock(block1.position, null);
                                block1.position = position;
                                block1.arena.SetBlock(position, block1);
                            }
                            blocksNew.Add(block1);
                            block1Prev = block1;
                        }
                        foreach (Block block1 in shape.blocks)
                        {
                            if (!blocksNew.Contains(block1))
                            {
                                block1.shape = new Shape(block1);
                                block1.color = Color.Yellow;
                                block1.sticky = 0;
                                block1.eatable = true;
                                block1.rigidH = false;
                                block1.rigidV = false;
                            }
                        }
                        shape.blocks = blocksNew;

                        // While growth is pending, a copy of the head that is rigid and not an
                        // eater is appended at the last block's previous cell, but only if that
                        // cell is empty.
                        if (0 < foodCount)
                        {
                            Block blockLast = shape.blocks[shape.blocks.Count - 1];
                            if (null != blockLast.positionPrev)
                            {
                                Point2 position = new Point2(blockLast.positionPrev);
                                if (null == arena.GetBlock(position))
                                {
                                    Block block1New = new Block(block);
                                    block1New.rigidH = true;
                                    block1New.rigidV = true;
                                    block1New.eater = false;
                                    block1New.position = position;
                                    shape.blocks.Add(block1New);
                                    arena.SetBlock(position, block1New);

                                    foodCount--;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Merges a glueable shape into the player when glue mode is on and the head is not rigid
        /// in both axes. The shape is released from Creator and removed from the arena's shapes,
        /// and each of its blocks takes the head's stickiness and shape for 10 points per block. A
        /// collapse scan is then armed, starting opposite Creator.forceValue. Returns whether a
        /// merge happened.
        /// </summary>
        private bool Glue(Shape shape)
        {
            bool result = false;
            Block block = this.shape.blocks[0];
            Arena arena = block.arena;
            if (glue)
            {
                if (!(block.rigidH && block.rigidV))
                {
                    if (shape.glueable)
                    {
                        result = true;
                        Creator.Release(shape);
                        arena.shapes.Remove(shape);
                        foreach (Block block1 in shape.blocks)
                        {
                            arena.PlayerScoreAdd(10);
                            block1.sticky = block.sticky;
                            block1.shape = block.shape;
                            block.shape.blocks.Add(block1);
                        }
                        // A slight additional score
                        arena.OnScore();
                        collapseState = new CollapseState(-Creator.forceValue);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Dispatches on the eaten block. One of the player's own blocks ends the life, and yellow,
        /// the colour of cut-off tail blocks, adds one segment. Peru only plays a sound, white
        /// becomes the pending superfood, and aquamarine counts as a diamond. Any other colour is
        /// ordinary food: it adds five segments, is respawned by FoodCreate, and may turn the arena
        /// direction to the food's rotation.
        /// </summary>
        public override void Eat(Block food)
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;

            if (shape.blocks.Contains(food))
            {
                arena.OnHit(food.position);
                arena.OnLiveOver();
            }
            else if (Color.Yellow == food.color)
            {
                arena.OnBling(food.position);
                if (scoreForApples) arena.PlayerScoreAdd(10);
                foodCount++;

            }
            else if (Color.Peru == food.color)
            {
                Sounds.SoundEatSand();
            }
            else if (Color.White == food.color)
            {
                arena.OnHit(food.position);
                if (scoreForApples) arena.PlayerScoreAdd(200);
                superFood = food;
                Sounds.SoundStart();
            }
            else if (Color.Aquamarine == food.color)
            {
                arena.OnDiamondCollected(food.position);
                arena.PlayerScoreAdd(10);
                arena.OnEat(food);
            }
            else
            {
                arena.OnBling(food.position);
                if (scoreForApples) arena.PlayerScoreAdd(50);
                foodCount += 5;
                this.food = food;

                if ((1 == arena.gameNumber) && arena.novice)
                {
                    // No grab direction help in game 1 novice
                }
                else
                {
                    arena.DirectionSet(new Point2(food.rotation));
                    Controller.WaitForAllReleased();
                }
            }
        }


        /// <summary>
        /// Handles this player's own push reaching a block and returns the reject flag. Blocks of
        /// its own shape are always rejected. In run mode any foreign block ends the life and lets
        /// the push through. With glue, an adjacent glueable shape is merged but the push is still
        /// rejected, while a non-adjacent glueable shape lets the push through.
        /// </summary>
        public override bool OnPush(Force force, Block block)
        {
            bool reject = true;
            Arena arena = block.arena;
            if (shape != block.shape)
            {
                if (run)
                {
                    // point B
                    arena.OnHit(block.position);
                    arena.OnLiveOver();
                    reject = false;
                }
                else if (glue && block.shape.glueable)
                {
                    if (shape.Adjacent(block))
                    {
                        if (Glue(block.shape))
                        {
                            arena.OnBump(force.direction, block.position);
                        }
                    }
                    else
                    {
                        reject = false;
                    }
                }
            }
            return reject;
        }


        /// <summary>
        /// Handles a foreign push reaching the player. With glue, a glueable pusher that gets
        /// merged is accepted. In run mode the push is accepted. A tomato-coloured block next to
        /// the head ends the life. In every case the head turns sad.
        /// </summary>
        public override bool OnPushed(Force force, Block block)
        {
            Block block1 = shape.blocks[0];
            Arena arena = block.arena;
            bool reject = true;
            if (shape != block.shape)
            {
                if (block.shape.glueable && glue)
                {
                    if (Glue(block.shape))
                    {
                        arena.OnBump(force.direction, block.position);
                        reject = false;
                    }
                }
                else if (run)
                {
                    reject = false;
                }
                else if (Color.Tomato == block.color && block.position.Adjacent(block1.position))
                {
                    arena.OnHit(block.position);
                    arena.OnLiveOver();
                    reject = false;
                }
            }
            block1.emoticon.EmotionSet(Emoticon.Emotion.sad);

            return reject;
        }


        /// <summary>
        /// Hitting a rigid block ends the life in run mode. In every case the head turns angry
        /// before the base handling runs.
        /// </summary>
        public override void OnPushRigid(Block block, Force force)
        {
            Block block1 = shape.blocks[0];
            Arena arena = block.arena;
            if (run)
            {
                arena.OnHit(block.position);
                arena.OnLiveOver();
            }
            block1.emoticon.EmotionSet(Emoticon.Emotion.angry);
            base.OnPushRigid(block, force);
        }
    }
}
