/*
 * Damped 2D spring whose value only changes when Step is called. Step adds the distance to the
 * target onto velocity and scales the sum by f, then moves value by g times that velocity. Set and
 * Add move the target, Push overwrites the velocity, and Get reads the current value.
 */
using Microsoft.Xna.Framework;


namespace SmackPack.Animation
{
    public class Elastic2
    {
        private float f;
        private float g;
        private Vector2 value;
        private Vector2 velocity;
        private Vector2 target;

        public Elastic2(float f, float g, Vector2 target)
        {
            this.f = f;
            this.g = g;
            value = Vector2.Zero;
            velocity = Vector2.Zero;
            this.target = target;
        }


        public Elastic2(float f, float g)
            : this(f, g, Vector2.Zero)
        {
        }


        public void Set(Vector2 target)
        {
            this.target = target;
        }


        public void Add(Vector2 delta)
        {
            target += delta;
        }


        public void Push(Vector2 velocity)
        {
            this.velocity = velocity;
        }


        public Vector2 Get()
        {
            return value;
        }


        public Vector2 GetTarget()
        {
            return target;
        }


        public void Step()
        {
            // With f = 0.5, g = 1, value 0, target 10 and velocity 0: the first step gives
            // velocity 5 and value 5. The second gives velocity 0.5·(5 + 5) = 5 and value 10. The
            // third gives velocity 2.5 and value 12.5, so the spring overshoots.
            Vector2 e = target - value;
            velocity = f * (velocity + e);
            value += g * velocity;
        }
    }
}
