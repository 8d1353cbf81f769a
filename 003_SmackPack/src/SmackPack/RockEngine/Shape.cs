/*
 * Groups blocks on an arena grid into one unit and moves them together, keeping the arena's cell
 * records in step with the block positions. Each constructor can point every block's shape field
 * back at this shape. Publish and Unpublish write the blocks into, or clear them from, the arena
 * cells. RotateAndPublish clears the old cells, rotates the positions about the bounding-box
 * centre, then tries to publish and puts the blocks back if the new cells are blocked. Rotate180
 * and the mirror methods change only positions, so the caller must clear and publish the arena
 * around them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SmackPack.RockEngine
{
    class Shape
    {
        public Actor actor;
        public List<Block> blocks;
        public bool glueable;
        public bool applyGravity;

        //constructors

        //single non-primary block
        public Shape(Block block) : this(block, null)
        {
        }
        //single block, referenced by actor
        public Shape(Block block, Actor actor)
        {
            this.actor = actor;
            blocks = new List<Block>();
            blocks.Add(block);
            LinkBlocks();
        }
        //existing blocks
        public Shape(List<Block> blocks) : this(blocks, null)
        {
        }
        //existing blocks, referenced by actor
        public Shape(List<Block> blocks, Actor actor)
        {
            this.actor = actor;
            // The caller's list is kept as is, not copied, so later changes to that list also
            // change this shape.
            this.blocks = blocks;
            LinkBlocks();
        }
        //existing blocks for cloning
        public Shape(List<Block> blocks, bool link)
        {
            // Leaves actor null. When link is false, each block's shape field still refers to
            // whatever shape it had before.
            this.blocks = blocks;
            if (link)
            {
                LinkBlocks();
            }
        }

        //link blocks to shape (circular referencing)
        private void LinkBlocks()
        {
            foreach (Block b in blocks)
            {
                b.shape = this;
            }
        }
        //store block positions on the Arena
        public void Unpublish(bool primary)
        {
            // Writes null into the arena at each block's current position, so it must run before
            // the positions change, or the old cells stay filled.
            foreach (Block b in blocks)
            {
                Arena a = b.arena;
                //update arena block record
                a.SetBlock(b.position, null, primary);
            }
        }
        //commit block positions onto the Arena
        public bool Publish()
        {
            // Works all-or-nothing: the first pass checks every position, and the second pass
            // writes only if none is out of scope or taken. A blocked result leaves the arena
            // unchanged. The shape's own cells count as taken, so call Unpublish first.
            bool blocked = false;
            //update arena for new position
            foreach (Block b in blocks)
            {
                Arena a = b.arena;
                if (!a.InScope(b.position) || a.GetBlock(b.position)!=null)
                {
                    blocked = true;
                    break;
                }
            }
            if (!blocked)
            {
                //update arena block record
                foreach (Block b in blocks)
                    b.arena.SetBlock(b.position, b);
            }
            return !blocked;
        }

        public void Size(ref Point2 max, ref Point2 min)
        {
            // Starts at the extreme values so the first block sets both corners. For an empty
            // shape the corners stay at these extremes.
            max = new Point2(int.MinValue, int.MinValue);
            min = new Point2(int.MaxValue, int.MaxValue);
            foreach (Block b in blocks)
            {
                max.X = Math.Max(max.X, b.position.X);
                max.Y = Math.Max(max.Y, b.position.Y);
                min.X = Math.Min(min.X, b.position.X);
                min.Y = Math.Min(min.Y, b.position.Y);
            }
        }
        public Point2 Size()
        {
            Point2 max = new Point2();
            Point2 min = new Point2();
            Size(ref max, ref min);
            // Gives the span, not the block count. Blocks at X 3 to 5 give 2, and a single block
            // gives (0,0).
            return new Point2(max.X - min.X, max.Y - min.Y);
        }
        public Vector2 CenterOfMass()
        {
            Point2 max = new Point2(int.MinValue, int.MinValue);
            Point2 min = new Point2(int.MaxValue, int.MaxValue);
            foreach (Block b in blocks)
            {
                max.X = Math.Max(max.X, b.position.X);
                max.Y = Math.Max(max.Y, b.position.Y);
                min.X = Math.Min(min.X, b.position.X);
                min.Y = Math.Min(min.Y, b.position.Y);
            }
            // Takes the centre of the bounding box, not the mean of the block positions. X from 0
            // to 3 and Y from 0 to 1 give (1.5, 0.5).
            return new Vector2((max.X + min.X) / 2f, (max.Y + min.Y) / 2f);
        }
        //determines if blocks are adjacent, thus potentially connected: requires blocks
        public bool Adjacent(Shape shape)
        {
            // Returns at the first pair that Point2.Adjacent accepts, and checks every pair in the
            // worst case.
            foreach (Block sb in shape.blocks)
                foreach (Block b in blocks)
                    if (sb.position.Adjacent(b.position))
                        return true;
            return false;
        }
        public bool Adjacent(Block block)
        {
            foreach (Block b in blocks)
            {
                if (block.position.Adjacent(b.position))
                    return true;
            }
            return false;
        }

        public void RotateAndPublish(bool left)
        {
            // Needs at least one block. The restore step uses this one arena for every block.
            Arena a = blocks[0].arena;    //shortcut to the block arena
            //record original block positions
            List<Point2> originals = new List<Point2>();
            foreach (Block b in blocks)
                originals.Add(new Point2(b.position));
            //blank out old arena blocks
            Unpublish(true);
            //rotate block positions
            if (left)
            {
                RotateLeft();
            }
            else
            {
                RotateRight();
            }
            //publish new arena blocks
            if (Publish())
            {
                // The cells were freed by Unpublish, so the rotated shape never collides with
                // itself.
                Sounds.SoundSelect();
                //successful                
            }
            else
            {
                Sounds.SoundBack();
                int i = 0;
                foreach (Block b in blocks)
                {
                    // Publish wrote nothing on failure, so the original cells are still empty and
                    // can be refilled without a check.
                    b.position = originals[i++];
                    a.SetBlock(b.position, b);
                }
            }
        }

        public void RotateLeft()
        {
            Point2 c = new Point2(CenterOfMass());
            Point2 offset;
            foreach (Block b in blocks)
            {
                offset = b.position - c;
                //rotate
                b.position.X += -offset.X + offset.Y;
                // The new position is (c.X + offset.Y, c.Y - offset.X). With c=(1,1), a block at
                // (2,1) moves to (1,0).
                b.position.Y += -offset.Y -offset.X;
            }
        }

        public void RotateRight()
        {
            Point2 c = new Point2(CenterOfMass());
            Point2 offset;
            foreach (Block b in blocks)
            {
                offset = b.position - c;
                //rotate
                b.position.X += -offset.X - offset.Y;
                // The new position is (c.X - offset.Y, c.Y + offset.X). With c=(1,1), a block at
                // (2,1) moves to (1,2).
                b.position.Y += -offset.Y + offset.X;
            }
        }

        public void Rotate180()
        {
            Point2 m = new Point2();
            Point2 n = new Point2();
            Size(ref m, ref n);
            Point2 offset;
            foreach (Block b in blocks)
            {
                offset = b.position - n;
                //mirror
                b.position.X = m.X - offset.X;
                // Each coordinate becomes max + min - value, which mirrors both axes and keeps the
                // same bounding box. In the X range 2 to 5, X=2 becomes 5.
                b.position.Y = m.Y - offset.Y;
            }
        }
        public void MirrorX()
        {
            Point2 m = new Point2();
            Point2 n = new Point2();
            Size(ref m, ref n);
            Point2 offset;
            foreach (Block b in blocks)
            {
                offset = b.position - n;
                //mirror
                b.position.X = m.X - offset.X;
            }
        }
        public void MirrorY()
        {
            Point2 m = new Point2();
            Point2 n = new Point2();
            Size(ref m, ref n);
            Point2 offset;
            foreach (Block b in blocks)
            {
                offset = b.position - n;
                //mirror
                b.position.Y = m.Y - offset.Y;
            }
        }
    }
}
