/*
 * Enemy actor that walks in a straight line and turns when stuck. Every step it adds a force along
 * its direction to the arena for its first block. When that block ends two consecutive steps on
 * the same cell, the direction is rotated right.
 */
namespace SmackPack.RockEngine
{
    class Enemy : Actor
    {
        private Point2 direction = new Point2(1, 0);

        private int surplace;


        public Enemy(Shape shape) : base(shape, false)
        {
            // Clears stickiness on every block of the enemy's shape.
            foreach (Block block in shape.blocks)
            {
                block.sticky = 0;
            }
        }


        public override void Step(bool lowFrequentAlso)
        {
            Block block = shape.blocks[0];
            Arena arena = block.arena;

            // A missing previous position counts as movement and resets the counter. Needing two
            // unmoved steps in a row keeps a single blocked step from turning the enemy.
            if (null != block.positionPrev && block.positionPrev.ToPoint() == block.position.ToPoint())
            {
                surplace++;
                if (1 < surplace)
                {
                    direction = direction.RotateRight();
                    surplace = 0;
                }
            }
            else
            {
                surplace = 0;
            }
            Force force = new Force(this, block, direction);
            arena.forces.Add(force);
        }


        public override void OnPushRigid(Block block, Force force)
        {
        }
    }
}
