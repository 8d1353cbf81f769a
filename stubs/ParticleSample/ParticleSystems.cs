// Replacement for the ParticleSample sample code (outside code that can't be had), written from its
// callers: each system is a game component that bursts particles with random speeds at a screen point,
// moves and ages them in Update and draws them with the registered SpriteBatch in Draw. Each system has
// its own look; howManyEffects bounds how many bursts live at once.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSample
{
    public abstract class ParticleSystem : DrawableGameComponent
    {
        class Particle
        {
            public Vector2 position, velocity;
            public float age, life;
        }

        static readonly Random random = new Random();
        readonly int howManyEffects;
        readonly List<List<Particle>> bursts = new List<List<Particle>>();
        SpriteBatch spriteBatch;
        Texture2D texture;

        // The look: particles per burst, speed and life ranges (pixels a second, seconds), a
        // constant acceleration and the tint.
        protected int count;
        protected float minSpeed, maxSpeed, minLife, maxLife;
        protected Vector2 acceleration;
        protected Color color;

        protected ParticleSystem(Game game, int howManyEffects) : base(game)
        {
            this.howManyEffects = howManyEffects;
        }

        public void Register(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        protected override void LoadContent()
        {
            texture = Game.Content.Load<Texture2D>("particle");
        }

        public void AddParticles(Vector2 where)
        {
            if (bursts.Count >= howManyEffects)
                return;
            List<Particle> burst = new List<Particle>();
            for (int i = 0; i < count; i++)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                float speed = minSpeed + (float)random.NextDouble() * (maxSpeed - minSpeed);
                burst.Add(new Particle
                {
                    position = where,
                    velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed,
                    life = minLife + (float)random.NextDouble() * (maxLife - minLife)
                });
            }
            bursts.Add(burst);
        }

        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (List<Particle> burst in bursts)
            {
                foreach (Particle particle in burst)
                {
                    particle.velocity += acceleration * seconds;
                    particle.position += particle.velocity * seconds;
                    particle.age += seconds;
                }
                burst.RemoveAll(particle => particle.life <= particle.age);
            }
            bursts.RemoveAll(burst => 0 == burst.Count);
        }

        public override void Draw(GameTime gameTime)
        {
            if (null == spriteBatch || 0 == bursts.Count)
                return;
            spriteBatch.Begin();
            foreach (List<Particle> burst in bursts)
                foreach (Particle particle in burst)
                    spriteBatch.Draw(texture, particle.position, color);
            spriteBatch.End();
        }
    }

    // Slow bubbles that rise.
    public class BubbleParticleSystem : ParticleSystem
    {
        public BubbleParticleSystem(Game game, int howManyEffects) : base(game, howManyEffects)
        {
            count = 12; minSpeed = 10; maxSpeed = 60; minLife = 1; maxLife = 2;
            acceleration = new Vector2(0, -40); color = Color.Aquamarine;
        }
    }

    // A fast, short flash of sparks.
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game game, int howManyEffects) : base(game, howManyEffects)
        {
            count = 30; minSpeed = 100; maxSpeed = 400; minLife = 0.3f; maxLife = 0.8f;
            acceleration = Vector2.Zero; color = Color.Orange;
        }
    }

    // Smoke that spreads slowly after an explosion.
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game game, int howManyEffects) : base(game, howManyEffects)
        {
            count = 20; minSpeed = 20; maxSpeed = 120; minLife = 1; maxLife = 2.5f;
            acceleration = new Vector2(0, -10); color = Color.LightGray;
        }
    }

    // A thin plume that drifts up and sideways.
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(Game game, int howManyEffects) : base(game, howManyEffects)
        {
            count = 6; minSpeed = 5; maxSpeed = 30; minLife = 2; maxLife = 4;
            acceleration = new Vector2(15, -30); color = Color.Gray;
        }
    }
}
