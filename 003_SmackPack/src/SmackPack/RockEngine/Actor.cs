namespace SmackPack.RockEngine
{
    // Actor is an Arena related view on the type of block a Shape is
    // Base class to implement the type specific behaviors

    class Actor
    {
        /// <summary>
        /// blocks[0] is treated as the head by HeadPosition and HeadGet, so a shape must hold at
        /// least one block.
        /// </summary>
        public Shape shape;        
        bool lowFrequent;

        public Actor(Shape shape,bool lowFrequent)
        {
            this.shape = shape;
            this.lowFrequent = lowFrequent;
        }

        // XNA position vector
        public Microsoft.Xna.Framework.Vector2 HeadPosition()
        {
            return shape.blocks[0].position.ToVector2();
        }

        // grid position vector
        public Block HeadGet()
        {
            return shape.blocks[0];
        }

        // virtual functions overrided by subclasses
        
        public virtual SmackPack.RockEngine.Point2 Size()
        {
            return shape.Size();
        }
        public virtual Microsoft.Xna.Framework.Vector2 CenterOfMass()
        {
            return shape.CenterOfMass();
        }

        /// <summary>
        /// lowFrequentAlso is true on the ticks where the environment also steps, not only the
        /// player.
        /// </summary>
        public virtual void Step(bool lowFrequentAlso)
        {
        }
        public virtual void Complete(bool lowFrequentAlso)
        {
        }
        // eats another actor
        public virtual void Eat(Block food)
        {
        }

        // tries to push a force against the head of another block
        // informs the opponent actor, so it can decide to react or not      
        // return: pulling or pushing object is allowed (not in case of sand)
        public virtual bool OnPush(Force force, Block block)
        {
            // Default allows the push; subclasses return false to block it.
            return true;
        }
        // called by onpush, which informs us, that the force is able to cause a chain rule ;
        public virtual void OnPushRigid(Block block,Force force)
        {
        }
        // called if this actor is pushed by another actor
        // indicates that all the ice has to melt
        public virtual bool OnPushed(Force force, Block block)
        {
            // Default accepts being pushed; subclasses may refuse.
            return true;
        }

        // a rigid actor is pushing an actor that does not allow to be moved
        // which causes this actor to reject any force
        public virtual void OnReject()
        {
        }
    }
}
