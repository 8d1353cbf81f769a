/*
 * Moves a float value toward a target like a damped spring. Each Step adds 0.9 of the remaining
 * gap to the velocity, scales the velocity by f, and moves the value by g times the velocity. Set
 * and Add move the target, and Push replaces the velocity.
 */
using System;
using Microsoft.Xna.Framework;

namespace SmackPack.Animation
{
    // follows a moving value with a certain acceleration and friction, f<1 , g>1 for oscilating


    public class Elastic
    {
        private float f;
        private float g;
        private float value;
        private float velocity;
        private float target;
        public Elastic(float f, float g, float target)
        {
            this.f = f;
            this.g = g;
            this.value = 0;
            this.velocity = 0;
            this.target = target;
        }
        public Elastic(float f, float g) : this(f,g,0) {}

        public void Set(float target)
        {
            this.target = target;
        }
        public void Set(double target) { Set((float)target); }

        public void Add(float delta)
        {
            target += delta;
        }

        public void Push(float velocity){ this.velocity = velocity; }

        public float Get() { return value; }
        public float GetTarget() { return target; }
        public bool Stabalized()
        {
            return Math.Abs(value - target) < 0.0001 && Math.Abs(velocity) < 0.0001;
        }
        public void Step()
        {
            // Example: with f=0.6, g=0.1, value 0 and target 10, the velocity becomes 5.4 and the
            // value becomes 0.54.
            float delta = target-value;           
            velocity = f * (velocity + 0.9f *delta);
            value += g * velocity;
        }

    }
}
