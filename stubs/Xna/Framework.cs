// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework), which is not to be had: the game loop and
// its components. Frames run at XNA's fixed step of 1/60 s, paced to real time; nothing is drawn, and
// the texts a frame draws are printed to standard output after its Draw.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent
    {
        public GameComponent(Game game) { Game = game; }
        public Game Game { get; private set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }
        public override void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GameComponentCollection
    {
        internal readonly List<IGameComponent> items = new List<IGameComponent>();
        public void Add(IGameComponent component) { items.Add(component); }
    }

    public class GameTime
    {
        internal GameTime(TimeSpan total, TimeSpan elapsed, TimeSpan elapsedReal)
        {
            TotalGameTime = total;
            ElapsedGameTime = elapsed;
            ElapsedRealTime = elapsedReal;
        }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphics = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan step = TimeSpan.FromTicks(166667);
        internal GraphicsDeviceManager graphics;
        volatile bool exiting;

        public Game()
        {
            Components = new GameComponentCollection();
            Content = new ContentManager();
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return null == graphics ? null : graphics.GraphicsDevice; } }
        /// <summary>
        /// Always true here, while XNA's Game reports false whenever its window lacks focus.
        /// </summary>
        public bool IsActive { get { return true; } }
        public void Exit() { exiting = true; }
        /// <summary>
        /// Does nothing here; XNA's Game.Dispose releases the graphics device and the disposable
        /// components.
        /// </summary>
        public void Dispose() { }

        public void Run()
        {
            graphics.GraphicsDevice = new GraphicsDevice(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            Keyboard.feed = new KeyFeed(Console.In);
            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            List<string> printed = new List<string>();
            for (long frame = 1; !exiting; frame++)
            {
                // Frame n starts no earlier than (n-1)/60 s after the first; a late frame is not
                // skipped, so frames never run ahead of real time.
                TimeSpan wait = TimeSpan.FromTicks(step.Ticks * (frame - 1)) - clock.Elapsed;
                if (TimeSpan.Zero < wait)
                    Thread.Sleep(wait);
                Keyboard.feed.Advance();
                TimeSpan now = clock.Elapsed;
                GameTime gameTime = new GameTime(TimeSpan.FromTicks(step.Ticks * frame), step, now - last);
                last = now;
                Update(gameTime);
                SpriteBatch.texts.Clear();
                Draw(gameTime);
                if (!printed.SequenceEqual(SpriteBatch.texts))
                {
                    printed = new List<string>(SpriteBatch.texts);
                    Console.Out.WriteLine("-- frame " + frame);
                    foreach (string text in printed)
                        Console.Out.WriteLine(text);
                    Console.Out.Flush();
                }
            }
            UnloadContent();
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in Components.items.ToArray())
                component.Initialize();
            LoadContent();
        }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            // Every GameComponent is updated, in the order added; XNA skips components whose
            // Enabled is false and orders the rest by UpdateOrder, and this stub has neither
            // property.
            foreach (GameComponent component in Components.items.OfType<GameComponent>().ToArray())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            // Likewise every drawable component is drawn in the order added, with no Visible or
            // DrawOrder as XNA has.
            foreach (DrawableGameComponent component in Components.items.OfType<DrawableGameComponent>().ToArray())
                component.Draw(gameTime);
        }
    }
}
