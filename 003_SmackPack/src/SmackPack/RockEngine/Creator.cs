/*
 * Spawns and tracks gravity-driven projectile shapes ("bullits") fired from creator actors. Every
 * Creator adds itself to a static group when constructed. Reset picks a random creator block and
 * direction, then CreateBullit builds an eleven-block template in front of it, randomly keeps two
 * disjoint neighbouring pairs, splits them into connected pieces and publishes each piece as a
 * glueable shape. Live projectiles are held in a static list that Release trims and Rotate turns
 * as one unit. Init must run before any Creator is built, because the constructor and Reset use
 * the lists it creates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SmackPack.RockEngine
{

    class Creator : Actor
    {
        #region Initialize
        /// <summary>
        /// Set to the creator whose option Reset last tried, even when that attempt published
        /// nothing.
        /// </summary>
        public static Creator active;
        /// <summary>
        /// Direction of the latest CreateBullit call; CreateBaseSet reads this static value instead
        /// of a parameter, so it must be assigned first.
        /// </summary>
        public static Point2 forceValue;
        /// <summary>
        /// One candidate shot for Reset: a creator, which of its blocks to shoot from, and the step
        /// from that block to the target cell.
        /// </summary>
        class BullitOption
        {
            public BullitOption(Creator creator, int blockIndex, Point2 forceValue)
            {
                this.creator = creator;
                this.blockIndex = blockIndex;
                this.forceValue = forceValue;
            }
            public Creator creator;
            public int blockIndex;
            public Point2 forceValue;
        }
        /// <summary>
        /// Replaces the lists, so creators built before the call drop out of Reset, and earlier
        /// projectiles drop out of Rotate.
        /// </summary>
        public static void Init()
        {
            active = null;
            group = new List<Creator>();
            bullits = new List<Shape>();
        }
        /// <summary>
        /// Stops tracking a projectile; shapes that are not tracked are ignored.
        /// </summary>
        public static void Release(Shape shape)
        {
            if (bullits.Contains(shape))
            {
                bullits.Remove(shape);
            }
        }
        /// <summary>
        /// Seeded from the millisecond part of the clock, so at most 1000 distinct sequences are
        /// possible.
        /// </summary>
        static Random random = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Shared by all creators, so consecutive projectile pieces cycle through four colours.
        /// </summary>
        static int colorCount = 0;
        /// <summary>
        /// Acts only when some creator's first block lies in the given arena; otherwise nothing
        /// happens.
        /// </summary>
        public static void Reset(Arena arena)
        {
            bool found = false;
            foreach (Creator creator in group)
            {
                if (arena == creator.shape.blocks[0].arena)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // Every creator, block and delta combination is a candidate; for example, two
                // creators of three blocks with four deltas give 24 options.
                List<BullitOption> option = new List<BullitOption>();
                foreach (Creator creator in group)
                {
                    if (arena == creator.shape.blocks[0].arena)
                    {
                        for (int index = 0; index < creator.shape.blocks.Count; index++)
                        {
                            foreach (Point2 delta in Point2.deltas)
                            {
                                option.Add(new BullitOption(creator, index, delta));
                            }
                        }
                    }
                }
                // Draws options at random without replacement until one publishes a projectile. A
                // tried option is removed whether or not it worked, so there are at most
                // option.Count attempts, and none at all if projectiles are already live.
                while (bullits.Count == 0 && 0 < option.Count)
                {
                    int index = random.Next(option.Count);
                    BullitOption selected = option[index];
                    active = selected.creator;
                    selected.creator.CreateBullit(selected.forceValue, selected.blockIndex);
                    option.Remove(selected);
                }

                // No option could place a projectile, so every creator in the group, not only
                // those in this arena, is reported hit at its first block before the life ends.
                if (bullits.Count == 0)
                {
                    foreach (Creator creator in group)
                    {
                        arena.OnHit(creator.shape.blocks[0].position);
                    }
                    arena.OnLiveOver();
                }
            }
        }
        static List<Shape> bullits ;
        static List<Creator> group;

        /// <summary>
        /// Collects the blocks of every live projectile into one temporary shape so they are
        /// rotated together rather than piece by piece.
        /// </summary>
        public static void Rotate(bool left)
        {
            if (0 < bullits.Count)
            {
                List<Block> bloks = new List<Block>();
                foreach (Shape bull in bullits)
                {
                    foreach (Block block in bull.blocks)
                    {
                        bloks.Add(block);
                    }
                }
                Shape comp = new Shape(bloks, false);
                comp.RotateAndPublish(left);
            }
        }

        /// <summary>
        /// Adds itself to the static group, which must already exist from Init.
        /// </summary>
        public Creator(Shape shape)
            : base(shape, true)
        {
            group.Add(this);
        }

        public override void Step(bool lowFrequentAlso)
        {
        }
        #endregion
        /// <summary>
        /// A push on a creator block ends the life only when the push is aligned with the arena's
        /// current direction, which CreateBullit sets to the last shot's direction.
        /// </summary>
        public override void OnPushRigid(Block block, Force force)
        {
            bool aligned = block.arena.DirectionGet().Aligned(force.direction);
            if (aligned)
            {
                block.arena.OnHit(block.position);
                block.arena.OnLiveOver();
            }
        }

        /// <summary>
        /// Moves into body every block that connects to it through a chain of Adjacent positions.
        /// After each move the scan restarts at 0, because the new block may make earlier skipped
        /// blocks adjacent. The loop ends when a full pass finds nothing, and both lists are
        /// changed in place.
        /// </summary>
        private void Grow(ref List<Block> body, ref List<Block> blocks)
        {
            int index = 0;
            while (index < blocks.Count)
            {
                Block block = blocks[index];
                bool found = false;
                foreach (Block old in body)
                {
                    if (old.position.Adjacent(block.position))
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    body.Add(block);
                    blocks.Remove(block);
                    index = 0;
                }
                else
                { 
                    index++;
                }
            }

        }
        /// <summary>
        /// Splits blocks into connected groups, each seeded with the first remaining block and then
        /// grown. The input list ends empty.
        /// </summary>
        private List<List<Block>> BreakUp(List <Block> blocks)
        {
            List<List<Block>> split = new List<List<Block>>();
            while (0 < blocks.Count)
            { 
                Block start = blocks[0];
                blocks.Remove(start);
                List<Block> body= new List<Block>{ start};
                Grow(ref body, ref blocks);
                split.Add(body);
            }
            return split;
        }
        /// <summary>
        /// Colour and stickiness are written to the blocks before Publish, so they stay changed
        /// even when publishing fails. Only a successful publish adds the shape to the tracked
        /// projectiles and to the arena.
        /// </summary>
        bool PublishBullit(Arena arena, List<Block> blocks)
        {
            bool success = false;
            Shape shape = new Shape(blocks, this);
            shape.applyGravity = true;
            shape.glueable = true;
            Microsoft.Xna.Framework.Graphics.Color color = Color.Gray;
            // Pre-increment then modulo: starting from 0, the first call yields 1 (DarkGreen),
            // then 2, 3 and 0, so the Gray default is never kept.
            colorCount = (++colorCount) % 4;
            switch (colorCount)
            {
                case 0:
                    color = Color.DarkOrange;
                    break;
                case 1:
                    color = Color.DarkGreen;
                    break;
                case 2:
                    color = Color.DarkBlue;
                    break;
                case 3:
                    color = Color.Brown;
                    break;
            }
            foreach (Block block in blocks)
            {
                block.color = color;
                block.sticky = Block.stickyValue(color);
            }

            if (shape.Publish())
            {
                success = true;
                bullits.Add(shape);
                arena.shapes.Add(shape);
            }
            return success;
        }
        /// <summary>
        /// Returns silently when the target cell is outside the arena or occupied, so callers see
        /// success only as growth of bullits.
        /// </summary>
        private void CreateBullit(Point2 forceValue, int blockIndex)
        {
            // 0) Set creator force value
            Creator.forceValue = forceValue;

            // 1) Find "empty" position for base set
            Block from = shape.blocks[blockIndex];
            Arena arena = from.arena;
            Point2 point = from.position + forceValue;
            if (!arena.InScope(point) || null != arena.GetBlock(point))
            { 
                return;
            }


            // 2) Built up base set
            List<Block> baseSet = CreateBaseSet(point, Microsoft.Xna.Framework.Graphics.Color.White);

            // 3) Elucidate partials
            // 3.0) Define structure
            List<List<Block>> basis;
            List<Block> element;
            // 3.1) Define candidates
            List<List<Block>> candidates = new List<List<Block>>();
            // Each pair joins two neighbouring template cells as laid out in CreateBaseSet:
            // neighbours within the two rows, links between the rows, and the stalk.
            candidates.Add(new List<Block> { baseSet[0], baseSet[1] });
            candidates.Add(new List<Block> { baseSet[1], baseSet[2] });
            candidates.Add(new List<Block> { baseSet[2], baseSet[3] });
            candidates.Add(new List<Block> { baseSet[3], baseSet[4] });
            candidates.Add(new List<Block> { baseSet[5], baseSet[6] });
            candidates.Add(new List<Block> { baseSet[6], baseSet[7] });
            candidates.Add(new List<Block> { baseSet[1], baseSet[5] });
            candidates.Add(new List<Block> { baseSet[2], baseSet[6] });
            candidates.Add(new List<Block> { baseSet[3], baseSet[7] });
            candidates.Add(new List<Block> { baseSet[6], baseSet[8] });
            candidates.Add(new List<Block> { baseSet[8], baseSet[9] });
            candidates.Add(new List<Block> { baseSet[9], baseSet[10] });
            // 3.2) Choose and elucidate single partial
            int sum = 0;
            List<Block> blocks = new List<Block>();
            // Keeps a random pair only if it shares no block with one already kept. Any single
            // pair overlaps at most five others, so a disjoint second pair always remains, and
            // blocks ends with four blocks.
            while (sum < 2 && 0 < candidates.Count)
            {
                int index = random.Next(candidates.Count);
                element = candidates[index];
                candidates.Remove(element);

                bool found = false;
                foreach (Block b in element)
                { 
                    if(blocks.Contains(b))
                    { 
                        found = true;
                    }
                }
                if (!found)
                {
                    sum ++;
                    foreach (Block b in element)
                    {
                        blocks.Add(b);
                    }
                }
            }

            // Gives one piece of four when the pairs touch, for example (1,2) and (3,7), since 2
            // and 3 neighbour each other. Otherwise it gives two pieces of two.
            basis = BreakUp(blocks);

            // 4) Publish partials
            sum = 0;
            foreach (List<Block> part in basis)
            {
                if(PublishBullit(arena, part))
                {
                    sum ++;
                }
            }
            // Under the layout traced in CreateBaseSet, this is a straight line of four running
            // forward from the target cell.
            if (sum == 0)
            {// fallback solution
                element = new List<Block> { baseSet[2], baseSet[6], baseSet[8], baseSet[9] };
                if (PublishBullit(arena, element))
                {
                    sum++;
                }
            }
            // Any published piece counts as a shot: the source cell is reported hit and the arena
            // direction is recorded for OnPushRigid.
            if (0 < sum)
            {// shoot
                arena.OnHit(from.position);
                arena.DirectionSet(forceValue);
            }
        }
        /// <summary>
        /// Lays out eleven blocks from point using f = forceValue, r = RotateRight(f) and l =
        /// RotateLeft(f). When l equals -r, indices 0-4 form a row across the shot from point+2r to
        /// point-2r, and 5-7 form the row one step ahead, from point+f+r to point+f-r. Indices 8-10
        /// are a stalk at point+2f, point+3f and point+4f, so index 2 is the target cell.
        /// </summary>
        private List<Block> CreateBaseSet(Point2 point, Microsoft.Xna.Framework.Graphics.Color color)
        {
            // Only the arena is taken from the first block; the shooting block's position arrives
            // through point.
            Block from = shape.blocks[0]; 
            Arena arena = from.arena;
            List<Block> blocks = new List<Block>();
            point = point + forceValue.RotateRight() * 2;
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));

            // From point-2r, one step forward plus three steps of r lands at point+f+r, the start
            // of the second row.
            point = point + forceValue + (forceValue.RotateRight() * 3);
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue.RotateLeft();
            blocks.Add(new Block(arena, null, point, color));

            // From point+f-r, adding f and r lands at point+2f, centred ahead of index 6.
            point = point + forceValue + (forceValue.RotateRight());
            blocks.Add(new Block(arena, null, point, color));
            point += forceValue;
            blocks.Add(new Block(arena, null, point, color));

            point += forceValue;
            blocks.Add(new Block(arena, null, point, color));
            return blocks;
        }
    }
}
