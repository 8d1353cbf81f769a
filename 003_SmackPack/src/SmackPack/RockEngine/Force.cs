/*
 * Resolves one push of a block in a direction through three calls: Push, Balance and Move. Push
 * floods from the block through the blocks PropagateTo returns, recording opposing forces, touched
 * shapes and whether a rigid block stops it. Balance sums this force with everything reachable
 * through opponent links and marks it eliminated when cancelled, outweighed by rigid forces or
 * refused by an actor. Move shifts the connected blocks only if all of them can go.
 * Block.actionCount stamps visits in Push and Move, the static actionCount in Balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmackPack.RockEngine
{
    class Force
    {
        /// <summary>
        /// Pass counter for Balance; each force stores the pass it was last summed in, so it is
        /// counted once per Balance.
        /// </summary>
        static int actionCount = 0;
        static Random random = new Random();

        /// <summary>
        /// Per-instance value drawn from the shared generator, from 0 to 254.
        /// </summary>
        public int order = random.Next(0, 255);
        public Actor actor;
        public Block block;
        public Point2 direction;
        public bool eliminated;
        public bool rigid;
        public bool eliminatedByActor;

        /// <summary>
        /// Forces pointing against this one that reached one of its blocks; filled by their Push
        /// and followed by BalancePropagate.
        /// </summary>
        public List<Force> opponents = new List<Force>();
        /// <summary>
        /// Shapes this push reached; each is offered once to OnPush and later to its own actor in
        /// Balance.
        /// </summary>
        public List<Shape> shapes = new List<Shape>();
        private int actionID;

        public Force(Actor actor, Block block, Point2 direction)
        {
            this.actor = actor;
            this.block = block;
            this.direction = direction;

            // Registering on the block lets later pushes find this force as an opponent.
            block.forces.Add(this);
        }

        public void Push()
        {
            // Starts a new visit pass, so blocks stamped by earlier passes are walked again.
            Block.ActionInit();
            PushPropagate(block);
        }
        void PushPropagate(Block block)
        {
            // A block already stamped in this pass ends the walk, which keeps cycles between
            // linked blocks finite.
            if (block.actionID == Block.actionCount)
            {
                return;
            }
            block.actionID = Block.actionCount;

            foreach (Force f in block.forces)
            {
                // Only the first opposite force on the block is linked, and the link goes onto
                // that force, which records this one as its opponent.
                if (direction.Opposite(f.direction))
                {
                    f.opponents.Add(this);
                    break;
                }
            }

            if (!shapes.Contains(block.shape))
            {
                shapes.Add(block.shape);

                // The actor is consulted once per new shape; a refusal makes the force rigid and
                // eliminated by the actor, but the walk goes on.
                if (actor != null && !actor.OnPush(this, block))
                {
                    rigid = true;
                    eliminatedByActor = true;
                }
            }

            // The walk stops at a block rigid on both axes or on the axis of the push, and the
            // force becomes rigid.
            if (block.rigidH && block.rigidV || 
               (direction.Horizontal() && block.rigidH ||
                direction.Vertical() && block.rigidV))
            {
                rigid = true;
                return;
            }

            foreach (Point2 p in Point2.deltas)
            {
                Block adjecentBlock = block.PropagateTo(direction, p);
                if (adjecentBlock != null)
                {
                    PushPropagate(adjecentBlock);
                }
            }
        }

        public void Balance()
        {
            block.direction = direction;

            if (rigid)
            {
                eliminated = true;
            }
            else
            {
                Point2 accumulatedDirections = new Point2();
                Point2 rigidDirectionsPositive = new Point2();
                Point2 rigidDirectionsNegative = new Point2();
                actionCount++;        // specific to balance
                // Sums this force and, recursively through opponents, every connected force; rigid
                // ones are also added to the positive or negative total.
                BalancePropagate(ref accumulatedDirections, ref rigidDirectionsPositive, ref rigidDirectionsNegative);

                eliminated = false;
                // A net push against this force eliminates it; otherwise the non-zero net axis is
                // compared with the rigid total of the same sign. Example: this force (1,0), a
                // rigid (1,0) and an opposing (-1,0) give net (1,0) and rigid positive (1,0), so 1
                // <= 1 eliminates it. A zero net also eliminates.
                if (new Point2(accumulatedDirections).Opposite(new Point2(direction)))
                {
                    eliminated = true;
                }
                else if (0 < accumulatedDirections.X)
                {
                    if (Math.Abs(accumulatedDirections.X) <= Math.Abs(rigidDirectionsPositive.X))
                    {
                        eliminated = true;
                    }
                }
                else if (accumulatedDirections.X < 0)
                {
                    if (Math.Abs(accumulatedDirections.X) <= Math.Abs(rigidDirectionsNegative.X))
                    {
                        eliminated = true;
                    }
                }
                else if (0 < accumulatedDirections.Y)
                {
                    if (Math.Abs(accumulatedDirections.Y) <= Math.Abs(rigidDirectionsPositive.Y))
                    {
                        eliminated = true;
                    }
                }
                else if (accumulatedDirections.Y < 0)
                {
                    if (Math.Abs(accumulatedDirections.Y) <= Math.Abs(rigidDirectionsNegative.Y))
                    {
                        eliminated = true;
                    }
                }
                else
                {
                    eliminated = true;
                }
            }

            // stability test
            foreach (Shape shape in shapes)
            {
                // Each touched shape with a different actor is asked even when the force is
                // already eliminated, and any refusal eliminates it.
                if (shape.actor != null && shape.actor != actor && !shape.actor.OnPushed(this, block))
                {
                    eliminated = true;
                    eliminatedByActor = true;
                }
            }

            // OnPushRigid is reserved for a force stopped by rigidity, not one refused by an
            // actor.
            if (eliminated && rigid && !eliminatedByActor && actor != null)
            {
                actor.OnPushRigid(block, this);
            }
        }
        private void BalancePropagate(ref Point2 accumulatedDirections, ref Point2 rigidDirectionsPositive, ref Point2 rigidDirectionsNegative)
        {
            if (actionID != actionCount)
            {
                actionID = actionCount;

                accumulatedDirections = accumulatedDirections + direction;
                if (rigid)
                {
                    // A direction with positive X or Y counts as positive; anything else,
                    // including zero, counts as negative.
                    if (0 < direction.X || 0 < direction.Y)
                    {
                        rigidDirectionsPositive = rigidDirectionsPositive + direction;
                    }
                    else
                    {
                        rigidDirectionsNegative = rigidDirectionsNegative + direction;
                    }
                }

                foreach (Force opponent in opponents)
                {
                    opponent.BalancePropagate(ref accumulatedDirections, ref rigidDirectionsPositive, ref rigidDirectionsNegative);
                }
            }
        }

        public void Move()
        {
            if (!eliminated)
            {
                Block.ActionInit();
                // The first pass only checks that every linked block can move; the second, with a
                // fresh stamp, moves them, so a blocked chain moves no block.
                bool peek = MovePropagate(block, true);
                if (peek)
                {
                    Block.ActionInit();
                    MovePropagate(block, false);
                }
                else
                {
                    eliminated = true;
                }
            }

            // Reject is reported for every eliminated force with an actor, whether Balance or the
            // peek eliminated it.
            if (actor != null && eliminated)
            {
                actor.OnReject();
            }
        }
        /// <summary>
        /// return true if able to peek and move
        /// </summary>
        public bool MovePropagate(Block block, bool peek)
        {
            bool handled = true;

            // Blocks already visited in this pass or marked done are skipped and count as success.
            if ((block.actionID != Block.actionCount) &&
                (!block.done))
            {
                block.actionID = Block.actionCount;

                foreach (Point2 p in Point2.deltas)
                {
                    // Once one linked block fails, the remaining deltas are not followed.
                    if (handled)
                    {
                        Block pushedBlock = block.PropagateTo(direction, p);
                        if (pushedBlock != null)
                        {
                            handled = handled & MovePropagate(pushedBlock, peek);
                        }
                    }
                }

                if (handled)
                {
                    // Blocks reached from this one are handled first, so in the moving pass they
                    // move before it; during the peek the target cell must hold no block.
                    Point2 movedPosition = block.position + direction;
                    if (peek)
                    {
                        Block movedBlock = block.arena.GetBlock(movedPosition, false);
                        handled = handled & (null == movedBlock);
                    }
                    else
                    {
                        block.Set(movedPosition);
                    }
                }
            }

            return handled;
        }
    }
}
