/*
 * Builds one grid level of a block game and runs it tick by tick. Init reads a level text made of
 * a header of "name value" lines, ended by a "-" line, and then rows that start with an
 * apostrophe. It turns each character into a Block, groups touching blocks of equal sticky value
 * into Shapes, and attaches Actors such as the player, enemies, pushers and pumps. Step advances
 * one tick. Actors and gravity emit Forces that push, balance and move blocks from the blocks grid
 * into blocksNext, which then replaces it. After that, Step handles selection, falling blocks and
 * typed input. The empty virtual On* methods report game events to subclasses.
 */
using Microsoft.Xna.Framework.Graphics;
using SmackPack.Animation;
using SmackPack.HOF;
using System;
using System.Collections.Generic;
using System.IO;
using SmackPack;

namespace SmackPack.RockEngine
{
    /// <summary>
    /// Cells are addressed as [x,y], with y growing down the rows of the level text. Reads outside
    /// the grid return null and writes outside it are ignored, so callers can probe neighbours at
    /// the border without range checks.
    /// </summary>
    class Arena
    {
        #region Instance objects
        /// <summary>
        /// Grid width and height in cells. Init takes the width from the longest row and the height
        /// from the number of rows.
        /// </summary>
        public Point2 dimensions;
        /// <summary>
        /// Header entries from the level text, keyed by their first word. A single-character key
        /// also redefines that grid character as a text block, and a key made of the character plus
        /// "-&gt;" gives such blocks a url.
        /// </summary>
        public Dictionary<String,String> attribs;
        /// <summary>
        /// Header lines named "~", in file order. Each "~" cell in the grid takes the next one,
        /// counting cells left to right and top to bottom.
        /// </summary>
        public List<String> strings;
        /// <summary>
        /// Current grid, indexed [x,y]. The last loop of Init fills it with every shape's blocks,
        /// and Step replaces the whole array each tick.
        /// </summary>
        public Block[,] blocks;
        /// <summary>
        /// Target grid of a tick. Step allocates it fresh just before forces move blocks, then
        /// makes it the current grid. It is null until the first Step, so GetBlock or SetBlock with
        /// primary false must not run before that.
        /// </summary>
        public Block[,] blocksNext;
        public List<Actor> actors = new List<Actor>();
        public List<Force> forces = new List<Force>();
        public List<Shape> shapes = new List<Shape>();
        /// <summary>
        /// Number of diamonds left on the board. -1 means no diamond was ever created, which keeps
        /// "none placed" apart from "all eaten" (0).
        /// </summary>
        public int diamondCount = -1;
        /// <summary>
        /// Blocks that the tail of Step moves one cell along the gravity direction. Eaten blocks
        /// leave this list through OnEat.
        /// </summary>
        private List<Block> fallingBlocks = new List<Block>();
        public List<Emoticon> emoticons = new List<Emoticon>();
        public int gameNumber;
        /// <summary>
        /// When set, PlayerScoreAdd adds the plain delta instead of twice the delta.
        /// </summary>
        public bool novice;
        #endregion
        #region Context objects
        /// <summary>
        /// Gravity direction, (0,1) after Init, which points towards higher row numbers. Both the
        /// gravity forces and the falling-block loop use it.
        /// </summary>
        private Point2 direction;
        private Microsoft.Xna.Framework.Content.ContentManager Content;
        private GameState gs;
        /// <summary>
        /// While false, Step neither steps nor completes the player, and applies no gravity,
        /// falling or typed input.
        /// </summary>
        private bool focus;
        private Player player;
        /// <summary>
        /// HOF version that the level was loaded with. It stays -1 for levels read through the
        /// content manager, so Reload never rebuilds those.
        /// </summary>
        private int version = -1;
        /// <summary>
        /// The '%' cell whose text Step rewrites with the player's typed input. It is null when the
        /// level has no such cell.
        /// </summary>
        private Block inputBlock;
        #endregion

        /// <summary>
        /// Makes an empty grid of the given size without loading a level. attribs and strings stay
        /// null and no player exists, so the player methods that skip the null check must not be
        /// called on it.
        /// </summary>
        public Arena(Point2 dimensions)
        {
            this.dimensions = new Point2(dimensions);
            this.blocks = new Block[dimensions.X, dimensions.Y];
        }

        /// <summary>
        /// Loads the level at once. Focus starts off, so the player stays still until
        /// SetFocus(true) is called.
        /// </summary>
        public Arena(Microsoft.Xna.Framework.Content.ContentManager Content, GameState gs)
        {
            this.Content = Content;
            this.gs = gs;
            Init();
            focus = false;
        }

        /// <summary>
        /// Rebuilds the level only when it came from the HOF store (version 0 or more) and the
        /// store's version has changed since the load. Content levels and unchanged HOF levels are
        /// kept as they are.
        /// </summary>
        public void Reload()
        {
            if (0<=version && version != HOFs.VersionGet()) {
                Init();
            }
        }

        /// <summary>
        /// Parses the level text in three passes and recreates every per-level list first, so a
        /// second call discards the previous level entirely.
        /// </summary>
        private void Init()
        {
            this.attribs = new Dictionary<String, String>();
            this.strings = new List<string>();
            this.direction = new Point2(0,1);
            this.actors = new List<Actor>();
            this.forces = new List<Force>();
            this.shapes = new List<Shape>();
            this.fallingBlocks = new List<Block>();
            this.emoticons = new List<Emoticon>();
            this.diamondCount = -1;
            this.inputBlock = null;
            String text;
            String url = gs.UrlGet();
            // A url containing "HOF" is read as a word followed by an index; for example "HOF 3"
            // loads entry 3. Only this path records the version that Reload compares against.
            if (-1 != url.IndexOf("HOF")) {
                String[] items = url.Split(' ');
                int ix = Convert.ToInt32(items[1]);
                this.version = HOFs.VersionGet();
                text = HOFs.ArenaGet(gs,ix);
            } else {
                text = Content.Load<String>(url);
            }
            StringReader reader = new StringReader(text);
            String line;
            // First pass: header lines up to the "-" line. If the "-" line is missing, this pass
            // consumes the whole text and the grid gets zero size.
            while (true) {
                line = reader.ReadLine()?.Trim();
                if (null == line || "-" == line) {
                    break;
                }
                if (0 < line.Length) {
                    String[] items = line.Split(' ');
                    String name = items[0];
                    String value = "";
                    // The value is everything after the first word and one space, so it may itself
                    // contain spaces. For "title My Level" the name is "title" and the value is
                    // "My Level". A name with no value gets "".
                    if (name.Length+1 < line.Length) {
                        value = line.Substring(1+name.Length);
                    }
                    if ("~" == name) {
                        this.strings.Add(value);
                    } else {
                        // Dictionary.Add throws on a repeated key, so each header name other than
                        // "~" may appear only once.
                        this.attribs.Add(name, value);
                    }
                }
            }
            dimensions = new Point2();
            // Second pass: it continues on the same reader after "-" and only measures. Each line
            // starting with an apostrophe is one row, and rows may differ in length; rows of 5 and
            // 8 characters give a width of 8. Other lines are skipped.
            while (true) {
                line = reader.ReadLine();
                if (null == line) {
                    break;
                }
                line = line.Trim();
                if (0 < line.Length) {
                    if ('\'' == line[0]) {
                        line = line.Substring(1);
                        dimensions.X = Math.Max(dimensions.X,line.Length);
                        dimensions.Y++;
                    }
                }
            }
            blocks = new Block[dimensions.X,dimensions.Y];
            reader.Close();
            int stringIndex = 0;
            // Static creator state is reset before any creator block is built.
            Creator.Init();
            Point2 point = new Point2();
            int pumpCount = 0;
            // Third pass: it rereads the text from the start and skips the header again, so rows
            // are visited in the same order the second pass counted them.
            reader = new StringReader(text);
            do {
                line = reader.ReadLine()?.Trim();
            }while (null!=line && "-" != line);
            for (point.Y = 0; point.Y < dimensions.Y; point.Y++) {
                line = reader.ReadLine();
                if (null == line) {
                    break;
                }
                line = line.Trim();
                if (0 < line.Length && '\'' == line[0]) {
                    line = line.Substring(1);
                    for (point.X=0; point.X < line.Length; point.X++) {
                        // Parse next block from line
                        Block block = null;
                        char ch = line[point.X];
                        // Header-defined characters are checked before the built-in ones, so a
                        // single-character header key overrides the built-in meaning of that
                        // character.
                        if ('~' == ch) {
                            block =  new Block(this,null,point,Color.TransparentWhite);
                            block.text = strings[stringIndex++];
                            block.rigidH = true;
                            block.rigidV = true;
                        } else if (attribs.ContainsKey(ch.ToString())) {
                            block = new Block(this, null, point, Color.TransparentWhite);
                            block.text = attribs[ch.ToString()];
                            block.rigidH = true;
                            block.rigidV = true;
                            // A header key made of the character and "->" sets the url of every
                            // text block drawn with that character.
                            String urlDesig = ch.ToString() + "->";
                            if (attribs.ContainsKey(urlDesig)) {
                                block.url = attribs[urlDesig];
                            }
                        } else {
                            switch (ch){
                            case ' ':
                                break;
                            case '@':
                                block = new Block(this,null,point,Color.TransparentWhite);
                                // '@' shows the game title taken from the GameState.
                                block.text = this.gs.TitleGet();
                                break;
                            case '#':
                                block = new Block(this,null,point,Color.Gray);
                                block.rigidH = true;
                                block.rigidV = true;
                                break;
                            case '|':
                                block = new Block(this,null,point,Color.Orange);
                                block.rigidH = true;
                                block.rigidV = false;
                                break;
                            case '=':
                                block = new Block(this,null,point,Color.Orange);
                                block.rigidH = false;
                                block.rigidV = true;
                                break;
                            case '_':
                                block = new Block(this,null,point,Color.TransparentWhite);
                                block.rigidH = true;
                                block.rigidV = true;
                                break;
                            case '%':
                                block = new Block(this, null, point, Color.TransparentWhite);
                                // Each '%' cell overwrites this field, so only the last one in
                                // grid order receives the typed input.
                                this.inputBlock = block;
                                break;
                            case '$':
                                block = new Block(this,null,point,Color.AntiqueWhite);
                                block.rigidH = true;
                                block.rigidV = true;
                                break;
                            case ':':
                                block = new Block(this,null,point,Color.Peru);
                                block.rigidH = true;
                                block.rigidV = true;
                                block.eatable = true;
                                break;
                            case 'o':
                                block = new Block(this,null,point,Color.Orange);
                                break;
                            case 'O':
                                block = new Block(this,null,point,Color.Yellow);
                                break;
                            case 'a':
                                block = new Block(this,null,point,Color.Green);
                                break;
                            case 'b':
                                block = new Block(this,null,point,Color.Salmon);
                                break;
                            case 'X':
                                block = new Block(this,null,point,Color.White);
                                block.eatable = true;
                                break;
                            case 'p':
                                block = new Block(this,null,point,Color.Red);
                                block.eater = true;
                                block.selector = true;
                                block.emoticon = new Emoticon(Color.Yellow,true);
                                emoticons.Add(block.emoticon);
                                Shape shape = new Shape(block);
                                shapes.Add(shape);
                                // These header keys only need to be present; their values are
                                // ignored. The player's score continues from the GameState. A
                                // second 'p' cell would add a second Player actor, while the
                                // player field keeps only the last one.
                                bool glue           = attribs.ContainsKey("playerglue");
                                bool tail           = attribs.ContainsKey("playertail");
                                bool run            = attribs.ContainsKey("playerrun");
                                bool scoreForApples = !attribs.ContainsKey("noScoreForApples");
                                this.player         = new Player(shape,glue,tail,run,gs.ScoreGet(),scoreForApples);
                                this.actors.Add(player);
                                break;
                            case 'e':
                                block = new Block(this,null,point,Color.Violet);
                                block.emoticon = new Emoticon(Color.Tomato,false);
                                emoticons.Add(block.emoticon);
                                Shape enemyShape = new Shape(block);
                                shapes.Add(enemyShape);
                                Enemy enemy = new Enemy(enemyShape);
                                this.actors.Add(enemy);
                                break;
                            case 'E':
                                block = new Block(this,null,point,Color.Tomato);
                                block.emoticon = new Emoticon(Color.Tomato,false);
                                emoticons.Add(block.emoticon);
                                Shape smartEnemyShape = new Shape(block);
                                shapes.Add(smartEnemyShape);
                                SmartEnemy smartEnemy = new SmartEnemy(smartEnemyShape);
                                this.actors.Add(smartEnemy);
                                break;
                            case 'W':
                                block = new Block(this,null,point,Color.Blue);
                                break;
                            case 'c':
                                block = new Block(this,null,point,Color.Purple);
                                block.creator = true;
                                break;
                            case 'G':
                                block = new Block(this,null,point,Color.MediumSlateBlue);
                                // 'G' blocks start falling and are listed in fallingBlocks from
                                // the start. With sticky 0 they stay in the grid, so the grouping
                                // pass can join them with touching blocks that also have sticky 0.
                                block.sticky = 0;
                                block.falling = true;
                                fallingBlocks.Add(block);
                                break;
                            case 'd':
                                // CreateDiamond puts the diamond into the grid and into its own
                                // shape by itself, so block stays null here.
                                CreateDiamond(point);
                                break;
                            case '.': //East
                                // Arrow blocks take an angle in radians: 0 points east, pi/2
                                // south, -pi/2 north and pi west. South has the positive angle
                                // because rows grow downward.
                                block = new Block(this,null,point,0);
                                break;
                            case '`': //South
                                block = new Block(this,null,point,Math.PI/2);
                                break;
                            case '\'': //North
                                block = new Block(this,null,point,Math.PI/-2);
                                break;
                            case ',': //West
                                block = new Block(this,null,point,Math.PI);
                                break;
                            case 'L':
                                block = new Block(this,null,point,Color.Azure); // Left pusher;
                                block.sticky = 0;
                                Shape lShape = new Shape(block);
                                shapes.Add(lShape);
                                // Pushers get a fixed direction, (-1,0) for 'L' and (1,0) for 'R'.
                                Pusher lPusher = new Pusher(lShape,new Point2(-1,0));
                                this.actors.Add(lPusher);
                                break;
                            case 'R':
                                block = new Block(this,null,point,Color.Azure); // Right pusher;
                                block.sticky = 0;
                                Shape rShape = new Shape(block);
                                shapes.Add(rShape);
                                Pusher rPusher = new Pusher(rShape,new Point2(1,0));
                                this.actors.Add(rPusher);
                                break;
                            case '!':
                                block = new Block(this,null,point,Color.Azure); // Up pump;
                                block.sticky = 0;
                                Shape pumpShape = new Shape(block);
                                shapes.Add(pumpShape);
                                // Each pump starts its cycle at its own running index, counted in
                                // grid order.
                                Pump pump = new Pump(pumpShape,
                                                     new Point2(0,-1),10,
                                                     new Point2(0,+1),10,20,
                                                     pumpCount++);
                                this.actors.Add(pump);
                                break;
                            case '-':
                                block = new Block(this,null,point,Color.Azure); // Zag zig blocker;
                                block.sticky = 0;
                                Shape zigzagShape = new Shape(block);
                                shapes.Add(zigzagShape);
                                ZigZag zigzag = new ZigZag(zigzagShape,new Point2(1,0),new Point2(-1,0));
                                this.actors.Add(zigzag);
                                break;
                            default:
                                // Any character not handled above becomes a plain orange block.
                                block = new Block(this,null,point,Color.Orange);
                                break;
                            }
                        }
                        // Blocks whose shape is already set stay out of the grid here, so the
                        // grouping pass cannot put them into a second shape. The last loop of Init
                        // places every shape's blocks.
                        if (null!=block && null==block.shape) {
                            blocks[point.X,point.Y] = block;
                        }
                    }
                } else {
                    // a line that is no row, such as a blank one, takes no row
                    point.Y--;
                }
            }
            reader.Close();
            reader = null;
            point = new Point2();
            // Grouping pass: each remaining block seeds a flood fill that collects the touching
            // blocks with the same sticky value into one Shape. The fill empties the cells it
            // visits, so later seeds skip blocks already taken. Only the seed decides whether a
            // Creator actor is attached, and the seed is the topmost, then leftmost, block of its
            // group.
            for (point.Y=0; point.Y<dimensions.Y; point.Y++) {
                for (point.X=0; point.X<dimensions.X; point.X++) {
                    Block block = blocks[point.X,point.Y];
                    if (null != block) {
                        List<Block> shapeBlocks = new List<Block>();
                        FetchEqualStickyBlocks(block,point,ref shapeBlocks);
                        Shape shape = new Shape(shapeBlocks);
                        shapes.Add(shape);
                        if (block.creator) {
                            actors.Add(new Creator(shape));
                        }
                    }
                }
            }
            // The flood fill emptied the grid, so each shape's blocks are written back at their
            // own positions. This also places the actor blocks.
            foreach (Shape s in shapes) {
                foreach (Block block in s.blocks) {
                    SetBlock(new Point2(block.position),block);
                }
            }
        }

        /// <summary>
        /// Places a falling, eatable diamond in its own shape and returns it. It returns null when
        /// the point lies outside the grid or the cell holds a block other than a ':' (Peru) block;
        /// a ':' block is replaced. The count jumps from -1 to 1 on the first diamond and then
        /// rises by one per call, so three calls give 3.
        /// </summary>
        public Block CreateDiamond(Point2 point)
        {
            Block block = null;
            if (0<=point.X && dimensions.X>point.X && 0<=point.Y && dimensions.Y>point.Y) {
                Block bb = this.GetBlock(point);
                if (null==bb || Color.Peru==bb.color) {
                    block = new Block(this,null,point,Color.Aquamarine);
                    block.sticky = 0;
                    block.falling = true;
                    block.eatable = true;
                    SetBlock(point,block);
                    Shape shape = new Shape(block);
                    shapes.Add(shape);
                    fallingBlocks.Add(block);
                    if (diamondCount<0) {
                        diamondCount=1;
                    } else {                                                
                        diamondCount++;
                    }
                }
            }
            return block;
        }
        
        /// <summary>
        /// Recursive depth-first fill from point over the Point2.deltas neighbours. Clearing each
        /// cell before visiting its neighbours stops the fill from coming back to a block, so each
        /// block enters shapeBlocks once. A neighbour with a different sticky value ends the fill
        /// in that direction. Recursion depth grows with the size of the group.
        /// </summary>
        private void FetchEqualStickyBlocks(Block block, Point2 point, ref List<Block> shapeBlocks)
        {
            shapeBlocks.Add(block); 
            this.SetBlock(point,null);
            foreach (Point2 d in Point2.deltas) {
                Point2 p = point + d;
                Block b = this.GetBlock(p);
                if (null!=b && block.sticky == b.sticky) {
                    FetchEqualStickyBlocks(b,p,ref shapeBlocks);
                }
            }
        }

        public void DirectionSet(Point2 direction)
        {
            // Stores a copy, so the caller can later change its own Point2 without turning
            // gravity.
            this.direction = new Point2(direction);
        }

        public Point2 DirectionGet()
        {
            return this.direction;
        }

        /// <summary>
        /// Grid centre in cell coordinates; a 10 by 7 grid gives (4.5, 3).
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 CenterPosition()
        {
            return new Microsoft.Xna.Framework.Vector2((this.dimensions.X-1)/2.0f,(dimensions.Y-1)/2.0f);
        }

        /// <summary>
        /// When the level has no player, this returns the zero vector, as do MassPosition and
        /// PlayerSize (an empty Point2), while DirectionPrognosis returns null.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 HeadPosition()
        {
            Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2();
            if (null!=player) {
                position = player.HeadPosition();
            }
            return position;
        }

        public Point2 DirectionPrognosis(Block block)
        {
            Point2 prognosis = null;
            if (null!=player) {
                prognosis = player.DirectionPrognosis(block);
            }
            return prognosis;
        }

        public Microsoft.Xna.Framework.Vector2 MassPosition()
        {
            Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2();
            if (null!=player) {
                position = player.CenterOfMass();
            }
            return position;
        }

        public Point2 PlayerSize()
        {
            Point2 size = new Point2();
            if (null!=player) {
                size = player.Size();
            }
            return size;
        }

        /// <summary>
        /// Unlike the queries above, this uses the player without a null check, as do
        /// PlayerScoreAdd and PlayerInput, so the level needs a 'p' cell.
        /// </summary>
        public int PlayerScoreGet()
        {
            return this.player.ScoreGet();
        }

        /// <summary>
        /// Outside novice mode the player earns double: a delta of 5 adds 10, or 5 in novice mode.
        /// </summary>
        public void PlayerScoreAdd(int delta)
        {
            if (this.novice) {
                this.player.ScoreAdd(delta);
            } else {
                this.player.ScoreAdd(2*delta);
            }
        }

        /// <summary>
        /// The case flag that GetInput reports is discarded here; Step uses it.
        /// </summary>
        public String PlayerInput()
        {
            String input = "";
            bool upper = false;
            this.player.GetInput(ref input, ref upper);
            return input;
        }

        public bool InScope(Point2 pos)
        {
            return (0<=pos.X && pos.X<dimensions.X && 0<=pos.Y && pos.Y<dimensions.Y);
        }

        /// <summary>
        /// primary true reads the current grid, false the grid being built by the running Step.
        /// Positions outside the grid give null.
        /// </summary>
        public Block GetBlock(Point2 pos,bool primary)
        {
            Block result = null;
            Block[,] bs;
            if (primary) {
                bs = this.blocks;
            } else {
                bs = this.blocksNext;
            }
            if (InScope(pos)) {
                result = bs[pos.X,pos.Y];
            }
            return result;
        }

        public Block GetBlock(Point2 pos)
        {
            return GetBlock(pos,true);
        }

        /// <summary>
        /// Writes outside the grid are ignored. Storing a block also sets its position to a copy of
        /// pos, which keeps the grid cell and the block's position in step. Storing null leaves the
        /// removed block's position unchanged.
        /// </summary>
        public void SetBlock(Point2 pos, Block block, bool primary)
        {
            if (0<=pos.X && pos.X<dimensions.X && 0<=pos.Y && pos.Y<dimensions.Y) {
                Block[,] bs;
                if (primary) {
                    bs = this.blocks;
                } else {
                    bs = this.blocksNext;
                }
                bs[pos.X,pos.Y] = block;
                if (null!=block) {
                    block.position = new Point2(pos);
                }
            }
        }

        public void SetBlock(Point2 pos, Block block)
        {
            SetBlock(pos,block,true);
        }

        public void SetFocus(bool enable)
        {
            this.focus = enable;
        }

        /// <summary>
        /// Walks from begin towards end one cell at a time and returns the visited cells, excluding
        /// begin and including end. It returns null as soon as a cell before end is occupied; end
        /// itself is never checked. Cells outside the grid count as empty.
        /// </summary>
        public List<Microsoft.Xna.Framework.Point> Path(Microsoft.Xna.Framework.Point begin, Microsoft.Xna.Framework.Point end)
        {
            List<Microsoft.Xna.Framework.Point> path = new List<Microsoft.Xna.Framework.Point>();
            // The step direction is computed once. When begin equals end, the step is zero and the
            // path holds just begin.
            Microsoft.Xna.Framework.Point delta = new Microsoft.Xna.Framework.Point(Math.Sign(end.X-begin.X),Math.Sign(end.Y-begin.Y));
            Microsoft.Xna.Framework.Point point = begin;
            bool done = true;
            while (true) {
                // Straight runs step directly. On a diagonal run, the x step and the y step are
                // compared by their distance to the line through begin and end, where LA*x+LB*y+LC
                // is zero; ties go to the y step. For begin (0,0) and end (2,1), LA is -1, LB 2
                // and LC 0. From (0,0) the candidates score 1 and 2, giving (1,0); then 2 and 1,
                // giving (1,1); then (2,1) scores 0 and ends the path.
                if (0==delta.X || 0==delta.Y) {
                    point.X += delta.X;
                    point.Y += delta.Y;
                } else {
                    Microsoft.Xna.Framework.Point pointA = point;
                    pointA.X += delta.X;
                    Microsoft.Xna.Framework.Point pointB = point;
                    pointB.Y += delta.Y;
                    int LA = begin.Y-end.Y;
                    int LB = end.X-begin.X;
                    int LC = begin.X*end.Y - end.X*begin.Y;
                    int AX = Math.Abs(LA*pointA.X + LB*pointA.Y + LC);
                    int BX = Math.Abs(LA*pointB.X + LB*pointB.Y + LC);
                    if (AX<BX) {
                        point = pointA;
                    } else {
                        point = pointB;
                    }
                }
                path.Add(point);
                if (point==end) {
                    break;
                }
                done = (null==GetBlock(new Point2(point)));
                if (false==done) {
                    break;
                }
            }
            if (false==done) {
                path = null;
            }
            return path;
        }

        /// <summary>
        /// Breadth-first fill on a copy of the grid, so the real grid is untouched. It returns
        /// every empty cell reachable through Point2.deltas steps, without from itself. from must
        /// lie inside the grid, but its cell may be occupied.
        /// </summary>
        public List<Microsoft.Xna.Framework.Point> ReachablesGet(Microsoft.Xna.Framework.Point from)
        {
            Block[,] temp = new Block[this.dimensions.X,this.dimensions.Y];
            Point2 pos = new Point2();
            for (pos.Y=0; pos.Y<dimensions.Y; pos.Y++) {
                for (pos.X=0; pos.X<dimensions.X; pos.X++) {
                    temp[pos.X,pos.Y] = this.blocks[pos.X,pos.Y];
                }
            }
            List<Microsoft.Xna.Framework.Point> reachables = new List<Microsoft.Xna.Framework.Point>();
            // One marker block fills each visited cell of the copy, so no cell is queued twice.
            Block activeBock = new Block(this,null,new Point2(from), Color.White);
            temp[from.X,from.Y] = activeBock;
            reachables.Add(from);
            for (int i=0; i<reachables.Count; i++) {
                Microsoft.Xna.Framework.Point present = reachables[i];
                foreach (Point2 delta in Point2.deltas) {
                    Point2 point = new Point2(present) + delta;
                    if (this.InScope(point) && null==temp[point.X,point.Y]) {
                        temp[point.X,point.Y] = activeBock;
                        reachables.Add(point.ToPoint());
                    }
                }
            }
            reachables.Remove(from);
            return reachables;
        }

        /// <summary>
        /// Runs one tick. lowFrequentAlso marks ticks that also apply gravity. Pause or lost focus
        /// freezes the player, gravity, falling and typed input, while the other actors keep
        /// moving.
        /// </summary>
        public virtual void Step(bool lowFrequentAlso, bool paused)
        {
            forces.Clear();
            foreach (Block t in blocks) {
                if (null!=t) {
                    // Per-tick block state is cleared before any actor produces forces.
                    t.Clear();
                }
            }
            foreach (Actor a in actors) {
                if (a != player) {
                    a.Step(lowFrequentAlso);
                }
            }
            if (!paused && this.focus) {
                player.Step(lowFrequentAlso);
                if (lowFrequentAlso) {
                    int allDone = 0;
                    // Each shape with applyGravity gets one force on its first block, along
                    // direction. allDone counts such shapes, including any without blocks, and
                    // when there are none Creator.Reset runs.
                    foreach (Shape s in shapes) {
                        if (s.applyGravity) {
                            allDone++;
                            if (0<s.blocks.Count) {
                                Block block = s.blocks[0];
                                Force force = new Force(s.actor,block,direction);
                                forces.Add(force);
                            }
                        }
                    }
                    if (0==allDone) {
                        Creator.Reset(this);
                    }
                }
            }
            // Forces act in ascending order value. Each stage, push, then balance, then move, runs
            // over the whole list before the next stage begins.
            forces.Sort(ForceOrder);
            foreach (Force force in forces) {
                force.Push();
            }
            foreach (Force force in forces) {
                force.Balance();
            }
            // Moves write into a fresh blocksNext. Each block not marked done is then passed to
            // Set at its unchanged position before the grids swap.
            blocksNext = new Block[dimensions.X,dimensions.Y];
            foreach (Force force in forces) {
                force.Move();
            }
            foreach (Block block in blocks) {
                if (null!=block && !block.done) {
                    block.Set(block.position);
                }
            }
            this.blocks = blocksNext;
            // The done flags are reset so the selection pass below can reuse them for this tick.
            foreach (Block block in blocks) {
                if (null!=block) {
                    block.done = false;
                }
            }
            // A selector block selects each neighbouring block with non-empty text. OnBump fires
            // only when a block becomes selected, not on every tick it stays selected. done marks
            // the blocks touched this tick, so the next loop clears selected only on the others.
            foreach (Block block in blocks) {
                if (null!=block && block.selector) {
                    foreach (Point2 d in Point2.deltas) {
                        Block nb = GetBlock(block.position + d);
                        if (null != nb && !nb.done && null != nb.text && "" != nb.text) {
                            if (!nb.selected) {
                                this.OnBump(new Point2(1,0),nb.position);
                                nb.selected = true;
                            }
                            nb.done = true;
                        }
                    }
                }
            }
            foreach (Block block in blocks) {
                if (null!=block && false==block.done) {
                    block.selected = false;
                }
            }
            // Completion follows the same gating as stepping: the player completes only when the
            // game is unpaused and focused.
            foreach (Actor a in actors) {
                if (a!=player || (!paused && this.focus)) {
                    a.Complete(lowFrequentAlso);
                }
            }
            if (!paused && this.focus) {
                // FallingOrder puts blocks further along the gravity direction first, so a column
                // of falling blocks can all drop in one tick instead of each one waiting for the
                // block beneath it.
                this.fallingBlocks.Sort(FallingOrder);
                foreach (Block block in fallingBlocks) {
                    Point2 newPos = block.position + direction;
                    Block bn = GetBlock(newPos);
                    // A free cell ahead lets the block drop one cell.
                    if (null==bn) {
                        // Disengage;
                        SetBlock(block.position,null);
                        block.position = newPos;
                        SetBlock(newPos,block);
                    } else if (this.fallingBlocks.Contains(bn)) {
                        bool side = bn.sidekick;
                        bn.sidekick = (false==side);
                        bool[] cycle = new bool[2] { side, false == side };
                        bool done = false;
                        foreach (bool s in cycle) {
                            if (false==done) {
                                if (s) {
                                    Point2 sidePosition = block.position + direction.RotateRight();
                                    Block sideBlock = GetBlock(sidePosition);
                                    Point2 diagonalPosition = newPos + direction.RotateRight();
                                    Block diagonalBlock = GetBlock(diagonalPosition);
                                    if (null==sideBlock && null==diagonalBlock) {
                                        SetBlock(block.position,null);
                                        block.position = sidePosition;
                                        SetBlock(sidePosition,block);
                                        done = true;
                                    }
                                } else {
                                    Point2 sidePosition = block.position + direction.RotateLeft();
                                    Block sideBlock = GetBlock(sidePosition);
                                    Point2 diagonalPosition = newPos + direction.RotateLeft();
                                    Block diagonalBlock = GetBlock(diagonalPosition);
                                    if (null == sideBlock && null == diagonalBlock) {
                                        SetBlock(block.position, null);
                                        block.position = sidePosition;
                                        SetBlock(sidePosition, block);
                                        done = true;
                                    }
                                } 
                            }
                        }
                        if (done) {
                            Sounds.SoundBlockFallsDown();
                        }
                    }
                    // Diamond sound plays while the diamond has moved along the gravity direction
                    // since its previous position.
                    if (Color.Aquamarine==block.color) {
                        if (null!=block.positionPrev
                        &&  block.positionPrev.ToPoint() != block.position.ToPoint()
                        &&  (block.position-block.positionPrev).Aligned(direction)) {
                            Sounds.SoundDiamondFallsDown();
                        }
                    }
                    // Landing sound plays when the block moved along the gravity direction between
                    // its two previous positions and has not moved since.
                    if (null!=block.positionPrevPrev 
                    && null!=block.positionPrev 
                    && block.positionPrevPrev.ToPoint() != block.positionPrev.ToPoint()
                    && block.positionPrev.ToPoint() == block.position.ToPoint()) {
                        if ((block.positionPrev-block.positionPrevPrev).Aligned(direction)) { 
                            Sounds.SoundBlockFallsDown();
                        }
                    }
                }
                // Single-character text blocks switch to upper or lower case according to the
                // player's case flag. The input block then shows the typed text followed by "_".
                if (null!=inputBlock) {
                    String input = "";
                    bool upper = true;
                    player.GetInput(ref input,ref upper);
                    foreach (Block block in this.blocks) {
                        if (null!=block && null!=block.text && 1==block.text.Length) {
                            if (upper) {
                                block.text = block.text.ToUpper();
                            } else {
                                block.text = block.text.ToLower();
                            }
                        }
                    }
                    inputBlock.text = input + "_";
                }
            }
        }

        /// <summary>
        /// Sorts forces by ascending order. Math.Sign limits the result to -1, 0 or 1.
        /// </summary>
        private static int ForceOrder(Force force1, Force force2)
        {
            return Math.Sign(force1.order - force2.order);
        }

        /// <summary>
        /// With direction (0,1) and two blocks in one column, the upper at y 2 and the lower at y
        /// 5, comparing the upper block to the lower gives 3, so the lower block sorts first.
        /// </summary>
        private int FallingOrder(Block block1, Block block2)
        {
            Point2 delta = (block2.position - block1.position) * direction;
            return delta.X + delta.Y;
        }

        /// <summary>
        /// Hooks with empty bodies; subclasses override them to react to game events.
        /// </summary>
        public virtual void OnHit(Point2 pos)
        {
        }

        public virtual void OnBump(Point2 direction, Point2 pos)
        {
        }

        public virtual void OnScore()
        {
        }

        /// <summary>
        /// Eating a diamond lowers the diamond count. An eaten block also leaves the falling list,
        /// so Step no longer moves it.
        /// </summary>
        public void OnEat(Block food)
        {
            if (Color.Aquamarine == food.color) {
                this.diamondCount--;
            }
            if (this.fallingBlocks.Contains(food)) {
                this.fallingBlocks.Remove(food);
            }
        }

        public virtual void OnBling(Point2 pos)
        {
        }

        public virtual void OnDiamondCollected(Point2 pos)
        {
        }
        public virtual void OnSmoke(Point2 pos)
        {
        }

        public virtual void OnGosub(String name)
        {
        }

        public virtual void OnGoto(String name)
        {
        }

        public virtual void OnLiveOver()
        {
        }
    }
}
