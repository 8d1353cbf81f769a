/*
 * Each Step adds one Force, built from this actor, its head block and the fixed forceValue, to
 * that block's arena force list.
 */
namespace SmackPack.RockEngine
{
    class Pusher : Actor
    {
        public Pusher(Shape shape, Point2 forceValue) : base(shape,false) 
        {
            this.forceValue = forceValue;
        }
        public override void Step(bool lowFrequentAlso)
        {            
            Block b = shape.blocks[0];
            Force f = new Force(this, b,forceValue);
            b.arena.forces.Add(f);            
        }
        

        Point2 forceValue;
    }
}
