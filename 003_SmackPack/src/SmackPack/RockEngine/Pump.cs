/*
 * Actor that pushes its first block in a repeating cycle counted by time. The cycle runs
 * periodPause idle steps, then period1 steps with forceValue1, then periodPause idle steps again,
 * then period2 steps with forceValue2. timeStart chooses where in the cycle the pump begins.
 */
namespace SmackPack.RockEngine
{
    class Pump : Actor
    {
        private Point2 forceValue1;

        private Point2 forceValue2;

        private int period1;

        private int period2;

        private int periodPause;

        private int time;


        public Pump(Shape shape, Point2 forceValue1, int period1, Point2 forceValue2, int period2, int periodPause, int timeStart) : base(shape, false)
        {
            this.forceValue1 = forceValue1;
            this.forceValue2 = forceValue2;
            this.period1 = period1;
            this.period2 = period2;
            this.periodPause = periodPause;
            this.time = timeStart;
        }


        public override void Step(bool lowFrequentAlso)
        {
            if (time >= periodPause)
            {
                if (time < periodPause + period1)
                {
                    Block block = shape.blocks[0];
                    Force force = new Force(this, block, forceValue1);
                    block.arena.forces.Add(force);
                }
                else if (time >= periodPause + period1 + periodPause)
                {
                    Block block = shape.blocks[0];
                    Force force = new Force(this, block, forceValue2);
                    block.arena.forces.Add(force);
                }
            }
            // The cycle length is period1 + period2 + 2·periodPause. With pause 2, period1 3 and
            // period2 4 the length is 11: times 0–1 are idle, 2–4 push forceValue1, 5–6 are idle,
            // and 7–10 push forceValue2.
            time = (time + 1) % (period1 + period2 + 2 * periodPause);
        }
    }
}
