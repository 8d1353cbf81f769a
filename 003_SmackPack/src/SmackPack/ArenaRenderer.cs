/*
 * Draws a block arena on screen and runs its level flow: the constructor reads the arena settings,
 * Register loads textures, Update drives an input state machine and an elastic camera, and each
 * frame is drawn in two passes, with plain blocks before post-processing and sprites, emoticons,
 * text and the HUD after it. Engine callbacks such as OnHit or OnGoto come from the base class and
 * push camera animations, spawn particles, play sounds or change the state. OnGosub can open a
 * nested arena; while arenaSub is set, updates, draws, post-process settings and jitter go to it
 * first, and this arena only zooms out behind it. Register must run before any draw or engine
 * callback, because the sprite batch, fonts, textures and particle systems it stores are used
 * there without checks.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ParticleSample;
#endregion

namespace SmackPack
{
    /// <summary>
    /// Extends the engine arena with camera, HUD and state handling; attribs, blocks, dimensions,
    /// emoticons, diamondCount, gameNumber and novice are used here but not declared, so they come
    /// from the base class.
    /// </summary>
    class ArenaRenderer : RockEngine.Arena
    {
        /// <summary>
        /// Level flow: initial waits for all buttons to be released, starting shows the intro and
        /// waits for A or B, active is play, ending lasts three seconds after a lost life in game
        /// arenas, ended reports the end to the game state once and moves on to wait, and completed
        /// waits for A after the level is solved; wait has no handling of its own in Update.
        /// </summary>
        enum ArenaState
        {
            initial,
            starting,
            active,
            ending,
            ended,
            wait,
			completed
        }

        /// <summary>
        /// Nested arena opened by OnGosub or rebuilt in Step. While it is non-null it is updated
        /// and drawn first and this arena skips its own input handling; Step sets it back to null
        /// when its game state reports Back.
        /// </summary>
        ArenaRenderer arenaSub = null;
        /// <summary>
        /// Level timer. It is built in the constructor with game -1 when no lives are left, and it
        /// is queried for step progress, level progress and whether time forces the next level.
        /// </summary>
        Clock clock = null;
        /// <summary>
        /// Fraction returned by clock.Update each frame; DrawArena uses it to place moving blocks
        /// between their previous and current cells.
        /// </summary>
        float progress = 0;
        ArenaState arenaState = ArenaState.initial;
        /// <summary>
        /// Set by OnLiveOver; Update keeps game arenas in ending until three seconds have passed
        /// since this time.
        /// </summary>
        DateTime endTime;

		      /// <summary>
		      /// Counts draw calls so that UpdateShownFigures runs on every fifth
		      /// DrawBeforePostprocess.
		      /// </summary>
		      int drawCount = 0;

        /// <summary>
        /// Fixed culture so that numeric attributes such as scale, map and bitmap widths are parsed
        /// with '.' as the decimal separator whatever the system locale is.
        /// </summary>
        private CultureInfo culture = new CultureInfo("en-US");
        private SmackPackGame game = null;

        private SpriteBatch spriteBatch = null;
        private Texture2D emHead = null;
        private Dictionary<string, Texture2D> bitmaps = new Dictionary<string, Texture2D>();
        private Texture2D blockRegular;
        private Texture2D blockApple;
        private Texture2D blockSuperApple;
        private Texture2D blockSand;
        private Texture2D blockDiamond;
        private Texture2D blockSmack;
        private Texture2D blockGravity;
        private Texture2D buttonA;
        private Texture2D buttonB;
        private Texture2D buttonX;
        private Texture2D buttonY;
        SpriteFont normalFont;
        private BubbleParticleSystem bubble;
        private ExplosionParticleSystem explosion;
        private ExplosionSmokeParticleSystem smoke;
        private SmokePlumeParticleSystem smokePlume;
        /// <summary>
        /// ContextProjection is handed in by the caller on each Update and is the outermost
        /// transform; Projection is the full grid-to-screen matrix built in DrawBeforePostprocess
        /// and used by Project for drawing and particle positions.
        /// </summary>
        Matrix ContextProjection;
        Matrix Projection;
        /// <summary>
        /// Camera animations: each frame Update calls Set with the wanted value and then Step, and
        /// the event handlers call Push to give a kick; the constructor arguments are passed on as
        /// given.
        /// </summary>
        Animation.Elastic scale = new Animation.Elastic(0.6f, 0.15f, 1.0f);
        Animation.Elastic rotation = new Animation.Elastic(0.4f, 0.07f);
        Animation.Elastic centerPosX = new Animation.Elastic(0.5f, 0.1f);
        Animation.Elastic centerPosY = new Animation.Elastic(0.5f, 0.1f);
        /// <summary>
        /// Derived from Projection in SetProjection: rotationFinal is the screen rotation given to
        /// every sprite, and scaleFinal is a tenth of the x scale and sizes the block texts.
        /// </summary>
        float rotationFinal = 0;
        float scaleFinal = 0;
        float scaleOrg = 0;
        /// <summary>
        /// Extra offsets added to the camera targets in Update. They are zero normally, and a
        /// quarter turn plus a shift of (40,-10) grid units while a nested arena is shown.
        /// </summary>
        RockEngine.Point2 translationDelta = new RockEngine.Point2(0, 0);
        float rotationDelta = 0;
        /// <summary>
        /// Set to π/9 by OnLiveOver so the view stays tilted while the level ends; nothing in this
        /// class resets it.
        /// </summary>
        float rotationOffset = 0;
        int postprocess = 0;
        Color bgColor = Color.CornflowerBlue;
        /// <summary>
        /// Captured once in the constructor, so later viewport changes are not picked up.
        /// </summary>
        Viewport viewport;
        float scaleRelative = 0;
		      string musicFile = null;
        /// <summary>
        /// Milliseconds summed since the framerate was last sampled.
        /// </summary>
        float deltaFPSTime = 0f;
        double currentFramerate = 0;
        /// <summary>
        /// After a marketplace request the alert text is drawn for alertTimer draw calls, and
        /// alertSound makes the next draw play one sound.
        /// </summary>
        int alertTimer = 0;
        bool alertSound = false;
        string alertText = "";
        /// <summary>
        /// Negated screen offset of grid cell (0,0) as a fraction of the viewport size; DrawArena
        /// recomputes it and the caller reads it through SketchJitterGet.
        /// </summary>
        Vector2 sketchJitter = Vector2.Zero;

        /// <summary>
        /// Each HUD figure keeps its value as shown on screen, plus scale and rotation animations
        /// that UpdateShownFigures kicks when the real value changes.
        /// </summary>
        int shownScore = 0;
        Animation.Elastic scaleScore = new Animation.Elastic(0.8f, 0.05f, 0.7f);
        Animation.Elastic rotationScore = new Animation.Elastic(0.8f, 0.1f);

        int shownTimezone = 0;
        Animation.Elastic scaleTimezone = new Animation.Elastic(0.8f, 0.05f, 0.7f);
        Animation.Elastic rotationTimezone = new Animation.Elastic(0.8f, 0.1f);

        int shownLevel = 0;
        Animation.Elastic scaleLevel = new Animation.Elastic(0.8f, 0.05f, 0.7f);
        Animation.Elastic rotationLevel = new Animation.Elastic(0.8f, 0.1f);

        int shownLives = 0;
        Animation.Elastic scaleLives = new Animation.Elastic(0.8f, 0.05f, 0.7f);
        Animation.Elastic rotationLives = new Animation.Elastic(0.8f, 0.1f);
        /// <summary>
        /// Points awarded for finishing early; set in Step and shown on the completed screen.
        /// </summary>
        int timeBonus = 0;

        /// <summary>
        /// Starts at -1 so the first UpdateShownFigures call always sees a change; the gems line is
        /// drawn only once this is 0 or more.
        /// </summary>
        int shownDiamondCount = -1;
        Animation.Elastic scaleDiamondCount = new Animation.Elastic(0.8f, 0.05f, 0.7f);
        Animation.Elastic rotationDiamondCount = new Animation.Elastic(0.8f, 0.1f);

        /// <summary>
        /// Null means unranked. flashCountRank is set to 200 on a rank change and counts down,
        /// which makes the rank notice flash.
        /// </summary>
        int? shownRank = null;
        int flashCountRank = 0;
        Animation.Elastic scaleRank = new Animation.Elastic(0.8f, 0.05f, 0.5f);
        Animation.Elastic rotationRank = new Animation.Elastic(0.8f, 0.1f);

        /// <summary>
        /// How Update picks the camera centre while the view is not moving: the arena centre, the
        /// arena centre horizontally at head height, the head, or the mass position; the last two
        /// add headProgress.
        /// </summary>
        enum FocusMode { center, centerx, head, mass }
        FocusMode focusMode = FocusMode.center;
        /// <summary>
        /// scalesize zooms out as the player grows; supersize puts the emoticon on the head block
        /// alone and draws the other red blocks as plain heads.
        /// </summary>
        bool scalesize = false;
        bool supersize = false;
        /// <summary>
        /// Set in DrawArena from the head's movement and the step progress, then added to the
        /// camera target in Update so the view follows the head between cells.
        /// </summary>
        Vector2 headProgress = Vector2.Zero;
        float mapScale = 0;
        /// <summary>
        /// title is shown on the intro screen; arenaNext is where completion, OnGoto, and OnGosub
        /// with a null url lead.
        /// </summary>
        string title = null;
        string arenaNext = null;

        /// <summary>
        /// Flags set by the mere presence of an attribute in the constructor: submitGameEnd is
        /// passed on to gs.OnLiveOver, hideScore turns off the HUD, pause and level-end check,
        /// showCopyright shows the credits and allows B to go back, deactivate calls
        /// Controller.Deactivate on each update, and practise is passed to nested game states.
        /// </summary>
        bool submitGameEnd = false;
        bool hideScore = false;

        bool showCopyright = false;
        GameState gs = null;

        bool deactivate = false;
        bool practise = false;

        /// <summary>
        /// Reads the attributes loaded by the base class. scale and postprocess are read without a
        /// ContainsKey check, so every arena must define them; all other keys are optional.
        /// </summary>
        public ArenaRenderer(SmackPackGame game, GameState gs, string arenaNext)
            : base(game.Content, gs)
        {
            this.game = game;
            this.gs = gs;
            viewport = game.GraphicsDevice.Viewport;
            // HUD scale relative to viewport height, e.g. a 1124-pixel-high viewport gives 2.0 and
            // draws every HUD size twice as large as a 562-pixel one.
            scaleRelative = viewport.Height / 562f;
            // Base zoom; every scale target set later in Update is a multiple of it.
            scaleOrg = (float)Convert.ToDouble(attribs["scale"], culture);
            scale.Set(scaleOrg);
            // An unknown focus value keeps the centre mode.
            if (attribs.ContainsKey("focus"))
            {
                switch (attribs["focus"])
                {
                    case "center":
                        focusMode = FocusMode.center;
                        break;
                    case "centerx":
                        focusMode = FocusMode.centerx;
                        break;
                    case "head":
                        focusMode = FocusMode.head;
                        break;
                    case "mass":
                        focusMode = FocusMode.mass;
                        break;
                }
            }
            scalesize = attribs.ContainsKey("scalesize");
            supersize = attribs.ContainsKey("supersize");
            postprocess = Convert.ToInt16(attribs["postprocess"]);
            if (attribs.ContainsKey("bgColor"))
            {
                // bgColor is "r,g,b" with byte components, e.g. "0,0,64"; Convert.ToByte throws on
                // a component outside 0 to 255.
                string[] colors = attribs["bgColor"].Split(',');
                bgColor = new Color(Convert.ToByte(colors[0]), Convert.ToByte(colors[1]), Convert.ToByte(colors[2]));
            }
            if (attribs.ContainsKey("map"))
            {
                mapScale = (float)Convert.ToDouble(attribs["map"], culture);
            }
            // The game attribute marks a playable level: it starts that game in the game state and
            // turns on the intro, pause and level-end logic that tests GameGet.
            if (attribs.ContainsKey("game"))
            {
                gameNumber = Convert.ToInt16(attribs["game"]);
                gs.GameStart(gameNumber);
            }
            if (attribs.ContainsKey("title"))
            {
                title = attribs["title"];
            }
            // Next arena precedence: the arena's own next attribute, then the value passed in,
            // then the game state's current URL; Step passes "" for rebuilt nested arenas to skip
            // the middle choice.
            if (attribs.ContainsKey("next"))
            {
                this.arenaNext = attribs["next"];
            }
            else if ("" != arenaNext)
            {
                this.arenaNext = arenaNext;
            }
            else
            {
                this.arenaNext = gs.UrlGet();
            }
            submitGameEnd = attribs.ContainsKey("submitGameEnd");
            hideScore = attribs.ContainsKey("hideScore");
            showCopyright = attribs.ContainsKey("showCopyright");
            deactivate = attribs.ContainsKey("deactivate");
            practise = attribs.ContainsKey("practise");
			// Music starts when the arena is built and is restarted by Step when a nested arena
			// closes.
			if (attribs.ContainsKey("music"))
            {
				musicFile = attribs["music"];
				Sounds.Play(game.Content, musicFile);
			}

            // The shown figures start at the real values, so no change animation fires on the
            // first update; the gem count is the exception.
            shownScore = gs.ScoreGet();
            // A level attribute overrides the game state's level, for display and for the trial
            // check on level 3 and above.
            if (attribs.ContainsKey("level"))
            {
                shownLevel = Convert.ToInt32(attribs["level"]);
            }
            else
            {
                shownLevel = gs.LevelGet();
            }
            shownRank = gs.RankGet();
            shownLives = gs.LivesGet();
            // With no lives left the clock is built for game -1, the same value that marks
            // non-game arenas elsewhere.
            if (gs.LivesGet() <= 0)
            {
                clock = new Clock(-1, gs.LevelGet());
            }
            else
            {
                clock = new Clock(gs.GameGet(), gs.LevelGet());
            }

            SetFocus(true);
        }

        /// <summary>
        /// Returns the post-process mode and clear colour of the innermost open arena by recursing
        /// through arenaSub, so a nested arena's look replaces its parent's.
        /// </summary>
        public void PostprocessGet(ref int postprocess, ref Color bgColor)
        {
            if (null == arenaSub)
            {
                postprocess = this.postprocess;
                bgColor = this.bgColor;
            }
            else
            {
                arenaSub.PostprocessGet(ref postprocess, ref bgColor);
            }
        }

        /// <summary>
        /// Same recursion as PostprocessGet: the innermost arena's jitter wins.
        /// </summary>
        public Vector2 SketchJitterGet()
        {
            if (null != arenaSub)
                return arenaSub.SketchJitterGet();
            return sketchJitter;
        }

        /// <summary>
        /// Loads every texture and the font and stores the shared sprite batch and particle
        /// systems. It must be called once after construction and before drawing or engine events;
        /// OnGosub and Step do the same for each nested arena.
        /// </summary>
        public void Register(SpriteBatch spriteBatch, BubbleParticleSystem bubble, ExplosionParticleSystem explosion, ExplosionSmokeParticleSystem smoke, SmokePlumeParticleSystem smokePlume)
        {
            emHead = game.Content.Load<Texture2D>("emHead");
            blockRegular = game.Content.Load<Texture2D>("block");
            blockApple = game.Content.Load<Texture2D>("apple");
            blockSuperApple = game.Content.Load<Texture2D>("superApple");
            blockSand = game.Content.Load<Texture2D>("sand");
            blockDiamond = game.Content.Load<Texture2D>("diamond");
            blockSmack = game.Content.Load<Texture2D>("smack");
            blockGravity = game.Content.Load<Texture2D>("gravity");
            buttonA = game.Content.Load<Texture2D>("xboxControllerButtonA");
            buttonB = game.Content.Load<Texture2D>("xboxControllerButtonB");
            buttonX = game.Content.Load<Texture2D>("xboxControllerButtonX");
            buttonY = game.Content.Load<Texture2D>("xboxControllerButtonY");
            // Emoticon textures are static and shared, so only the first registered arena loads
            // them.
            if (!Animation.Emoticon.TexturesInitialized())
            {
                Texture2D mouthAngry = game.Content.Load<Texture2D>("mouthAngry");
                Texture2D mouthNormal = game.Content.Load<Texture2D>("mouthNormal");
                Texture2D mouthSad = game.Content.Load<Texture2D>("mouthSad");
                Animation.Emoticon.TexturesInit(emHead, blockSmack, mouthNormal, mouthAngry, mouthSad);
            }
            // Collects bitmaps from attribute values of the form "?file,width": values opening
            // with '(' are skipped and a leading ')' is dropped, the same parsing DrawArena
            // applies to block texts before looking up bitmaps[file]. Each filename may appear
            // only once, because Dictionary.Add throws on a repeated key.
            foreach (KeyValuePair<string, string> pair in attribs)
			{
				if (0 < pair.Value.Length)
				{
					string text = pair.Value;
					bool quoted = false;
					if ('(' == text[0]) { quoted = true; }
					if (')' == text[0]) { text = text.Substring(1); }
                    if (!quoted && '?' == text[0])
                    {
                        string arg = text.Substring(1);
                        string[] cols = arg.Split(',');
                        string filename = cols[0];
                        Texture2D tex = game.Content.Load<Texture2D>(filename);
                        bitmaps.Add(filename, tex);
                    }
                }
            }
            normalFont = game.Content.Load<SpriteFont>("SpriteFont1");

            this.spriteBatch = spriteBatch;
            this.bubble = bubble;
            this.explosion = explosion;
            this.smoke = smoke;
            this.smokePlume = smokePlume;
        }

		/// <summary>
		/// Runs once per frame. It forwards to the nested arena, advances the clock (paused
		/// whenever the state is not active), handles input for the current state when no nested
		/// arena is open, then sets the camera targets and steps all animations.
		/// </summary>
		public void Update(GameTime gameTime, Matrix ContextProjection)
		{
            this.ContextProjection = ContextProjection;
            // Once more than 1000 ms have accumulated, the framerate is recomputed and one second
            // is subtracted.
            float milliseconds = (float)gameTime.ElapsedRealTime.TotalMilliseconds;
            deltaFPSTime += milliseconds;
            if (1000f < deltaFPSTime)
            {
                // The rate is taken from the last frame alone, e.g. a 20 ms frame gives 50.
                currentFramerate = 1000f / milliseconds;
                deltaFPSTime -= 1000f;
            }
			if (null != arenaSub)
			{
				// The nested arena gets this arena's context transform, not its projection, so it
				// is laid out in the same outer space.
				arenaSub.Update(gameTime, ContextProjection);
			}
            progress = clock.Update(gameTime, this, ArenaState.active != arenaState);
			// Input is handled only by the innermost arena and only while gs.Next() is false.
			if (null == arenaSub && !gs.Next())
			{
                if (deactivate)
                {
                    Controller.Deactivate();
                }
                Controller.Refresh(false);
				Reload();

                // Y or Start mutes on every frame it is held; the mute lasts until some button is
                // pressed while neither is held.
                if (Controller.IsButtonDown(Buttons.Y) || Controller.IsButtonDown(Buttons.Start))
                {
                    Sounds.Mute();
                }
                else if (Controller.AnyPressed())
                {
                    Sounds.Unmute();
                }
                // Leaving initial only after every button is released keeps a press carried over
                // from the previous screen from starting or skipping this one.
                if (ArenaState.initial == arenaState)
                {
                    if (Controller.AllReleased())
                    {
                        arenaState = ArenaState.starting;
                        SetFocus(true);
                    }
                }
                else if (Controller.IsButtonDown(Buttons.Back))
                {
                    // In a game arena Back ends the life through the game state with the last flag
                    // set to true; elsewhere it goes straight to ended.
                    if (-1 < gs.GameGet())
                    {
                        gs.OnLiveOver(submitGameEnd, PlayerInput(), true);
                    }
                    else
                    {
                        arenaState = ArenaState.ended;
                    }
                }
                else if (   ((null == arenaSub && (showCopyright || -1 == gs.GameGet())) ||
                            (ArenaState.starting == arenaState && 2 < shownLevel)) &&
                            Controller.IsTrialMode() && Controller.IsButtonDown(Buttons.X))
                {
                    // Trial mode only: X on the credits, on a non-game arena or on the intro of
                    // level 3 or above opens the marketplace, and its returned text is shown as an
                    // alert for 100 draws.
                    alertText = Controller.ShowMarketplace();
                    alertTimer = 100;
                    alertSound = true;
                }
                else if (   (-1 == gs.GameGet() || showCopyright || gs.LivesGet() <= 0) && 
                            Controller.IsButtonDown(Buttons.B))
                {
                    arenaState = ArenaState.ended;
                }
			    else if (ArenaState.active == arenaState &&
                            (   !Controller.IsConnected() || 
                                Controller.IsButtonDown(Buttons.Y) || 
                                Controller.IsButtonDown(Buttons.Start) ||
                                !game.IsActive))
                {
                    if (-1 < gs.GameGet() && !hideScore)
                    {
                        arenaState = ArenaState.starting;
                        Sounds.Mute();
                    }
                }
			    else if (ArenaState.starting == arenaState)
			    {
                    if (attribs.ContainsKey("game"))
                    {
                        bool timeStart = 0f == clock.ProgressGet();
                        if (Controller.IsButtonDown(Buttons.A) || (Controller.IsButtonDown(Buttons.B) && timeStart))
                        {
                            if (timeStart)
                            {
                                // The novice choice is fixed at the first start; in game 0, expert
                                // mode also turns the clock up.
                                novice = Controller.IsButtonDown(Buttons.B);
                                if (0 == gameNumber && !novice)
                                    clock.TurnUp();
                            }
                            Sounds.Unmute();
                            // In trial mode a level above 2 is not played; the life ends with the
                            // last flag set to true instead.
                            if (Controller.IsTrialMode() && 2 < shownLevel)
                            {
                                gs.OnLiveOver(submitGameEnd, PlayerInput(), true);
                            }
                            else
                            {
                                arenaState = ArenaState.active;
                                Sounds.SoundStart();
                            }
                        }
                        else if ((Controller.IsButtonDown(Buttons.B) && !timeStart))
                        {
                            // B after play has begun gives up the current life with the last flag
                            // set to false.
                            Sounds.Unmute();
                            gs.OnLiveOver(submitGameEnd, PlayerInput(), false);
                        }
                    }
                    else
                    {
                        // Arenas without a game attribute skip the intro and go straight to play.
                        arenaState = ArenaState.active;
                        Sounds.Unmute();
                    }
				}
				else if (ArenaState.ending == arenaState)
				{
					if (true == attribs.ContainsKey("game"))
					{
						if (3.0 <= (DateTime.Now - endTime).TotalSeconds)
						{
						   arenaState = ArenaState.ended;
						}
					}
					else
					{
					   arenaState = ArenaState.ended;
					}
				}
				else if (ArenaState.ended == arenaState)
				{
                    gs.OnLiveOver(submitGameEnd, PlayerInput(), false);
					arenaState = ArenaState.wait;
                    Sounds.SoundBack();
				}
				else if (ArenaState.completed == arenaState)
				{
					if (Controller.IsButtonDown(Buttons.A))
					{
						gs.OnGoto(arenaNext);
					}
				}
			}

			// Starting and ending show the whole arena centred; the other states use the focus
			// mode and the player-size zoom.
			bool movement = (ArenaState.starting == arenaState || ArenaState.ending == arenaState);
			if (null == arenaSub)
			{
                // Zoom that fits the whole arena plus four extra cells, with the axes swapped for
                // horizontal directions. E.g. 20x15 cells on a 1280x640 viewport, vertical:
                // max(24*640/1280, 19) = max(12, 19) = 19, so the final target
                // scaleOrg*scalePlanned is 1/19 whatever scaleOrg is.
                float scalePlanned;
                if(DirectionGet().Vertical())
                    scalePlanned = 1f / (scaleOrg * Math.Max((4 + dimensions.X) * viewport.Height / viewport.Width, 4 + dimensions.Y));
                else
                    scalePlanned = 1f / (scaleOrg * Math.Max((4 + dimensions.Y) * viewport.Height / viewport.Width, 4 + dimensions.X));
                float scaleRequested;
				if (movement)
				{
                    scaleRequested = scalePlanned;
				}
				else
				{
                    RockEngine.Point2 playerSize;
                    if (scalesize)
                        playerSize = PlayerSize();
                    else
                        playerSize = new RockEngine.Point2(1,1);
                    // Player-size zoom: up to 14 cells the base scale is kept; beyond that it
                    // shrinks as 14/size but never below the whole-arena fit, e.g. size 28 gives
                    // half of scaleOrg.
                    float sizeFactor = (float)Math.Max(1, Math.Max(playerSize.X, playerSize.Y));
                    scaleRequested = 1f / sizeFactor;
                    if (sizeFactor <= 14) 
                        scaleRequested = 1.0f;
                    else
                    {
                        scaleRequested = 14f / sizeFactor;
                        scaleRequested = Math.Max(scaleRequested, scalePlanned);
                    }
				}
                scale.Set(scaleOrg * scaleRequested);
                rotationDelta = 0;
                translationDelta = new RockEngine.Point2(0, 0);
			}
			else
			{
				// Behind a nested arena this one shrinks to a third, turns a quarter and moves
				// aside.
				scale.Set(scaleOrg / 3);
                rotationDelta = (float)Math.PI / 2;
                translationDelta = new RockEngine.Point2(40, -10);
			}
			Vector2? centerPosition = null;
            if (movement)
            {
                centerPosition = CenterPosition();
            }
			else
			{
                switch (focusMode)
                {
                    case FocusMode.center:
                        centerPosition = CenterPosition();
                        break;
                    case FocusMode.centerx:
                        centerPosition = new Vector2(CenterPosition().X, HeadPosition().Y);
                        break;
                    case FocusMode.head:
                        centerPosition = HeadPosition() + headProgress;
                        break;
                    case FocusMode.mass:
                        centerPosition = MassPosition() + headProgress;
                        break;
                    default:
                        centerPosition = HeadPosition() + headProgress;
                        break;
                }
			}
            // Targets are in grid cells; DrawBeforePostprocess turns them into the translation
            // that puts this point at the context origin.
            if (null != centerPosition)
            {
                centerPosX.Set(centerPosition.Value.X + translationDelta.X);
                centerPosY.Set(centerPosition.Value.Y + translationDelta.Y);
            }
            // The rotation target is the arena's direction angle plus the tilt after a lost life
            // and the quarter turn behind a nested arena.
            rotation.Set(rotationOffset + rotationDelta + DirectionGet().Angle());
            scale.Step();
            rotation.Step();
            centerPosX.Step();
            centerPosY.Step();

            // HUD animations are stepped here every frame, but only UpdateShownFigures, in the
            // draw path, kicks them.
            scaleScore.Step();
            rotationScore.Step();
            scaleTimezone.Step();
            rotationTimezone.Step();
            scaleLevel.Step();
            rotationLevel.Step();
            scaleRank.Step();
            rotationRank.Step();
            scaleLives.Step();
            rotationLives.Step();

            scaleDiamondCount.Step();
            rotationDiamondCount.Step();

            // Counts down once per update; DrawAfterPostprocess picks the flash colour from its
            // value mod 10.
            if (0 < flashCountRank)
                flashCountRank--;

            foreach (Animation.Emoticon emoticon in emoticons)
                emoticon.Update(gameTime);
		}

        /// <summary>
        /// Maps a grid point through the matrix to screen pixels, dropping z.
        /// </summary>
        private Vector2 Project(Matrix Projection, RockEngine.Point2 pos)
        {
		    Vector3 transformed = Vector3.Transform(new Vector3(pos.X, pos.Y , 0), Projection);
		    return new Vector2(transformed.X, transformed.Y);
        }

        /// <summary>
        /// Stores the grid-to-screen matrix and derives the sprite rotation from the angle of its
        /// first row, plus the text scale. The locals scale and rotation hide the elastic fields of
        /// the same names inside this method only.
        /// </summary>
        private void SetProjection(Matrix Projection)
        {
            this.Projection = Projection;
            rotationFinal = (float)Math.Atan2(Projection.M12, Projection.M11);
            Vector3 scale;
            Quaternion rotation;
            Vector3 translation;
            Projection.Decompose(out scale, out rotation, out translation);
            // E.g. if a cell spans 50 pixels, scaleFinal is 5 and plain block texts are drawn at
            // 5/5.75 of the font size.
            scaleFinal = scale.X / 10f;
        }

        /// <summary>
        /// Moves each HUD figure toward its real value, every fifth draw. The score climbs by at
        /// most 5 per call and plays the collected sound on each call, e.g. 100 to 112 shows 105,
        /// 110, then 112; a drop applies at once. The other figures jump straight to the new value
        /// and kick their animations.
        /// </summary>
        void UpdateShownFigures()
        {
            int delta = gs.ScoreGet() - shownScore;
            if (0 != delta)
            {
                Sounds.SoundCollected();
                if (delta <= 5)
                {
                    shownScore += delta;
                }
                else
                {
                    shownScore += 5;
                    rotationScore.Push(0.3f);
                    scaleScore.Push(1f);
                }
            }
            delta = clock.TimezoneGet() - shownTimezone;
            if (0 != delta)
            {
                shownTimezone += delta;
                rotationTimezone.Push(0.3f);
                scaleTimezone.Push(1f);
            }
            delta = gs.LivesGet() - shownLives;
            if (0 != delta)
            {
                // The extra-life sound plays on any change of lives, up or down.
                Sounds.SoundExtraLife();
                shownLives += delta;
                rotationLives.Push(0.3f);
                scaleLives.Push(1f);
            }
            delta = diamondCount - shownDiamondCount;
            if (0 != delta)
            {
                shownDiamondCount += delta;
                rotationDiamondCount.Push(0.3f);
                scaleDiamondCount.Push(1f);
            }
            int? rank = gs.RankGet();
            // Nullable comparison, so a change to or from unranked also counts.
            if (shownRank != rank)
            {
                flashCountRank = 200;
                shownRank = rank;
                rotationRank.Push(0.3f);
                scaleRank.Push(1f);
            }
        }

		/// <summary>
		/// Fixed-rate game step. With no nested arena it copies the score into the game state and
		/// checks for level completion; otherwise it closes or rebuilds the nested arena as its
		/// game state asks. Then the base class advances the blocks.
		/// </summary>
		public override void Step(bool lowFrequentAlso, bool paused)
        {
            foreach (Animation.Emoticon emoticon in emoticons)
                emoticon.Step();
			if (null == arenaSub)
			{
				if (!gs.Next())
				{
					Controller.Refresh(true);
				}
                if (-1 < gs.GameGet() && !hideScore)
                {
                    gs.ScoreSet(PlayerScoreGet());
                    // The level ends when no gems are left or the clock calls for the next level,
                    // once only since completed and ended are excluded. Time bonus: ProgressLevel
                    // 0.25 gives (int)(1000*0.75) = 750 points.
                    if (null != arenaNext && (0 == diamondCount || clock.NextLevel()) &&
                        ArenaState.completed != arenaState && ArenaState.ended != arenaState)
                    {
                        timeBonus = (int)(1000f * (1f - clock.ProgressLevel()));
                        PlayerScoreAdd(timeBonus);
                        OnGoto(arenaNext);
                    }
                }
			}
			else
			{
                // Alive hands back the nested arena's own game state.
                GameState gsSub = arenaSub.Alive();
                if (gsSub.Back())
				{
					// Closing the nested arena sends this one back to initial, where it waits for
					// released buttons, and restarts its music.
					arenaSub = null;
                    arenaState = ArenaState.initial;
					Sounds.Play(game.Content, musicFile);
				}
				else
				{   
	                if (gsSub.Step())
					{
	                    // When the nested game state steps on, a fresh arena is built for it and
	                    // registered with the shared resources; "" lets it take its next arena
	                    // from its attributes or its game state.
	                    arenaSub = new ArenaRenderer(game, gsSub, "");
                        arenaSub.Register(spriteBatch, bubble, explosion, smoke, smokePlume);
					}
				}
			}

            base.Step(lowFrequentAlso, paused);
            if (null == arenaSub)
            {
                if (!gs.Next())
                {
                    Controller.Clear();
                }
            }
        }

		/// <summary>
		/// First draw pass. The nested arena draws first, and once this arena's zoom-out has
		/// settled it stops drawing itself, so it shows only during the transition.
		/// </summary>
		public void DrawBeforePostprocess()
		{
			if (null != arenaSub)
			{
				arenaSub.DrawBeforePostprocess();
				if (scale.Stabalized())
				{
                    return;
				}
			}
			if (4 == drawCount)
			{
                drawCount = 0;
                UpdateShownFigures();
			}
			else
			{
				drawCount++;
			}
		    // Row-vector order: move the focus point to the origin (-0.5 aims at the middle of the
		    // cell), scale, rotate, then apply the caller's context transform.
		    Matrix World = Matrix.CreateTranslation(-centerPosX.Get() - 0.5f, -centerPosY.Get() - 0.5f, 0);
			Matrix Scale = Matrix.CreateScale(scale.Get(), scale.Get(), 0);
            Matrix Rotation = Matrix.CreateRotationZ(rotation.Get());
            Matrix transformation = World * Scale * Rotation * ContextProjection;
			SetProjection(transformation);
			DrawArena(true);
		}

		/// <summary>
		/// Second pass: the arena's sprites and texts, then the HUD in screen space within one
		/// batch, made of the timer bar, level, lives, gems, score, rank notice, blinking intro or
		/// completed messages, alert, credits and button hints.
		/// </summary>
		public void DrawAfterPostprocess()
		{
			if (null != arenaSub)
			{
				arenaSub.DrawAfterPostprocess();
				if (scale.Stabalized())
				{
                    return;
				}
			}
			bool selected = DrawArena(false);
            spriteBatch.Begin();
            if (-1 < gs.GameGet() && !hideScore)
            {
                // The timer bar grows toward 140 units between the brackets drawn at 0 and 140 as
                // level progress goes from 0 to 1, e.g. progress 0.5 gives 70, times
                // scaleRelative.
                int blockWidth = (int)(140 * clock.ProgressLevel());
                spriteBatch.Draw(blockRegular,
                    new Rectangle(viewport.TitleSafeArea.Left + (int)(scaleRelative * 16f), 
                                    viewport.TitleSafeArea.Top + (int)(scaleRelative * 47), 
                                    (int)(scaleRelative * blockWidth), 
                                    (int)(scaleRelative * 20)), 
                    null, Color.White, rotationTimezone.Get(), 
                    new Vector2(0, 0), SpriteEffects.None, 0);
                DrawText(normalFont, "[", new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top + (int)(scaleRelative * 34)), Color.LightGreen, scaleRelative * scaleTimezone.Get(), rotationTimezone.Get(), false);
                DrawText(normalFont, "]", new Vector2(viewport.TitleSafeArea.Left + (int)(scaleRelative * 140), viewport.TitleSafeArea.Top + (int)(scaleRelative * 34)), Color.LightGreen, scaleRelative * scaleTimezone.Get(), rotationTimezone.Get(), false);
                string textLevel = "level: " + shownLevel;
                DrawText(normalFont, textLevel, new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top + (int)(scaleRelative * 70)), Color.LightGreen, scaleRelative * scaleLevel.Get(), rotationLevel.Get(), false);
                string textLives = gs.PractiseGet() ? "practise" : "lives: " + shownLives;
                DrawText(normalFont, textLives, new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top + (int)(scaleRelative * 105)), Color.LightGreen, scaleRelative * scaleLives.Get(), rotationLives.Get(), false);
                if (0 <= shownDiamondCount)
                {
                    string textDiamonds = "gems: " + shownDiamondCount;
                    DrawText(normalFont, textDiamonds, new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top + (int)(scaleRelative * 140)), Color.LightGreen, scaleRelative * scaleDiamondCount.Get(), rotationDiamondCount.Get(), false);
                }
                string text = "score: " + shownScore;
                DrawText(normalFont, text, new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top), Color.LightGreen, scaleRelative * scaleScore.Get(), rotationScore.Get(), true);
                // Rank and best-player text need a connected storage device; otherwise the device
                // status text is shown in its place.
                if (!gs.PractiseGet())
                {
                    StorageDeviceManager.Status status = StorageDeviceManager.CheckStorageDeviceStatus(false);
                    string statusText = StorageDeviceManager.GetStorageDeviceStatus();
                    string notice = "";
                    if (StorageDeviceManager.Status.Connected == status)
                    {
                        if (null != shownRank)
                        {
                            notice = "You have rank " + shownRank + "!";
                            if (1 < shownRank && null != shownRank)
                            {
                                int scoreToReachFor = gs.GetMinimalScoreNextRank();
                                notice += " Score " + scoreToReachFor + " to move up.";
                            }
                        }
                        else
                        {
                            int scoreToReachFor = gs.GetMinimalScoreRanking();
                            notice = "Score more than " + scoreToReachFor + " to get in the High Scores.";
                        }
                        if (1 == shownRank)
                        {
                            notice += "\r\nYou are the best player EVER!!";
                        }
                        else
                        {
                            string bestPlayer = "";
                            int? bestScore = gs.GetBestPlayer(ref bestPlayer);
                            if (null != bestScore)
                            {
                                notice += "\r\nBest player is " + bestPlayer + " with score " + bestScore + ".";
                            }
                        }
                    }
                    else
                        notice = statusText;
                    Color color = Color.LightGreen;
                    // Flash colour from flashCountRank mod 10: 7 to 9 salmon, 3 white, otherwise
                    // green, e.g. 198 gives 8 and salmon; once the count reaches 0 it stays green.
                    if (6 < flashCountRank % 10)
                        color = Color.Salmon;
                    else if (3 == flashCountRank % 10)
                        color = Color.White;
                    DrawText(normalFont, notice, new Vector2(viewport.TitleSafeArea.Left, (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 60)), color, scaleRelative * scaleRank.Get(), rotationRank.Get(), false);
                }
                // The messages below show during the first 600 ms of each wall-clock second, which
                // makes them blink.
                if (600 > DateTime.Now.Millisecond)
                {
                    if (ArenaState.starting == arenaState &&
                        (Controller.IsTrialMode() && 2 < shownLevel))
                    {
                        DrawText(normalFont, "     Thank you for trying!\nBuy to play level 3 or higher", new Vector2(viewport.Width / 2 - (int)(scaleRelative * 430), viewport.Height / 2 - (int)(scaleRelative * 90)), Color.Salmon, scaleRelative * 1.2f, 0, false);
                    }
                    if (ArenaState.completed == arenaState)
                    {
                        DrawText(normalFont, "Level completed!", new Vector2(viewport.Width / 2 - (int)(scaleRelative * 270), viewport.Height / 2), Color.White, scaleRelative * 1.2f, 0, false);
                        if (0 < timeBonus)
                        {
                            string textTimeBonus = "time bonus is " + timeBonus + "!";
                            DrawText(normalFont, textTimeBonus, new Vector2(viewport.Width / 2 - (int)(scaleRelative * 300), viewport.Height / 2 - 90), Color.White, scaleRelative * 1.2f, 0, false);
                        }
                    }
                    if (ArenaState.starting == arenaState || ArenaState.completed == arenaState)
                    {
                        string levelNumber = "level " + shownLevel;
                        Vector2 levelNumberSize = scaleRelative * 1.2f * normalFont.MeasureString(levelNumber) / 2;
                        DrawText(normalFont, levelNumber, new Vector2(viewport.Width / 2 - levelNumberSize.X, (int)(-scaleRelative * 230 + viewport.Height / 2)), Color.LightGray, scaleRelative * 1.2f, 0, false);
                        if (null != title)
                        {
                            string textTitle = "\"" + title + "\"";
                            Vector2 textTitleSize = scaleRelative * 1.2f * normalFont.MeasureString(textTitle) / 2;
                            DrawText(normalFont, textTitle, new Vector2(viewport.Width / 2 - textTitleSize.X, (int)(-scaleRelative * 170 + viewport.Height / 2)), Color.White, scaleRelative * 1.2f, 0, false);
                        }
                        // The mode choice appears only before the level has started and when trial
                        // mode does not block this level; after that A continues, and once time
                        // has run B offers a retry.
                        if (0 == clock.ProgressGet() &&
                            (ArenaState.starting != arenaState || !Controller.IsTrialMode() || 2 >= shownLevel))
                        {
                            DrawText(normalFont, "press     for expert mode", new Vector2(viewport.Width / 2 - (int)(scaleRelative * 390), (int)(scaleRelative * 60 + viewport.Height / 2)), Color.White, scaleRelative * 1.2f, 0, false);
                            spriteBatch.Draw(buttonA, new Rectangle(viewport.Width / 2 - (int)(scaleRelative * 200), (int)(scaleRelative * 70 + viewport.Height / 2), (int)(scaleRelative * 60), (int)(scaleRelative * 60)), Color.White);
                            DrawText(normalFont, "or     for novice mode", new Vector2(viewport.Width / 2 - (int)(scaleRelative * 290), (int)(scaleRelative * 120 + viewport.Height / 2)), Color.White, scaleRelative * 1.2f, 0, false);
                            spriteBatch.Draw(buttonB, new Rectangle(viewport.Width / 2 - (int)(scaleRelative * 200), (int)(scaleRelative * 130 + viewport.Height / 2), (int)(scaleRelative * 60), (int)(scaleRelative * 60)), Color.White);
                            string info = "";
                            // Other game numbers get an empty hint line.
                            switch (gameNumber)
                            {
                                case 0: info = "(blocks fall slower, but you get half the score)"; break;
                                case 1: info = "(no screen rotation, but you get half the score)"; break;
                                case 2: info = "(dumb enemies, but you get half the score)"; break;
                            }
                            DrawText(normalFont, info, new Vector2(viewport.Width / 2 - (int)(scaleRelative * 280), (int)(scaleRelative * 180 + viewport.Height / 2)), Color.White, scaleRelative * 0.6f, 0, false);
                        }
                        else
                        {
                            DrawText(normalFont, "press     to continue", new Vector2(viewport.Width / 2 - (int)(scaleRelative * 310), (int)(scaleRelative * 60 + viewport.Height / 2)), Color.White, scaleRelative * 1.2f, 0, false);
                            spriteBatch.Draw(buttonA, new Rectangle(viewport.Width / 2 - (int)(scaleRelative * 120), (int)(scaleRelative * 70 + viewport.Height / 2), (int)(scaleRelative * 60), (int)(scaleRelative * 60)), Color.White);
                            if (0 < clock.ProgressGet())
                            {
                                spriteBatch.Draw(buttonB, new Rectangle((int)(viewport.TitleSafeArea.Right - scaleRelative * 100), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 40), (int)(scaleRelative * 40), (int)(scaleRelative * 40)), Color.White);
                                DrawText(normalFont, "Retry", new Vector2((int)(viewport.TitleSafeArea.Right - scaleRelative * 60), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 30)), Color.White, scaleRelative * 0.35f, 0, false);
                            }
                        }
                    }
                }
            }
            // The alert sound plays once, in the first draw after the request.
            if (alertSound)
            {
                Sounds.SoundBack();
                alertSound = false;
            }
            if (0 < alertTimer)
            {
                DrawText(normalFont, alertText, new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top), Color.Salmon, scaleRelative * 0.6f, 0, false);
                alertTimer--;
            }
            // Credits on screens with showCopyright, drawn small near the bottom of the safe area.
            if (null == arenaSub && showCopyright)
            {
                String line1 = "© 2010 Blockworks Games  /  www.blockworks.example";
                DrawText(normalFont, line1, 
                            new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Bottom - (int)(scaleRelative * 42)), 
                            Color.Salmon, scaleRelative * 0.35f, 0, false);
                String line2 = "music by Jane Composer  /  www.janecomposer.example";
                DrawText(normalFont, line2, new Vector2(viewport.TitleSafeArea.Left, 
                            viewport.TitleSafeArea.Bottom - (int)(scaleRelative * 22)), 
                            Color.Salmon, scaleRelative * 0.35f, 0, false);
            }
            // Uses the same test as the X handling in Update, so the Buy hint appears where X
            // works.
            if (   (null == arenaSub && (showCopyright || (-1 == gs.GameGet()))) ||
                (ArenaState.starting == arenaState && 2 < shownLevel))
            {
                if (Controller.IsTrialMode())
                {
                    spriteBatch.Draw(buttonX, new Rectangle((int)(viewport.TitleSafeArea.Right - scaleRelative * 100), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 130), (int)(scaleRelative * 40), (int)(scaleRelative * 40)), Color.White);
                    DrawText(normalFont, "Buy", new Vector2((int)(viewport.TitleSafeArea.Right - scaleRelative * 60), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 120)), Color.White, scaleRelative * 0.35f, 0, false);
                }
            }
            // selected comes from DrawArena: any visible text block marked selected shows the
            // Select hint.
            if (selected)
            {
                spriteBatch.Draw(buttonA, new Rectangle((int)(viewport.TitleSafeArea.Right - scaleRelative * 100), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 85), (int)(scaleRelative * 40), (int)(scaleRelative * 40)), Color.White);
                DrawText(normalFont, "Select", new Vector2((int)(viewport.TitleSafeArea.Right - scaleRelative * 60), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 75)), Color.White, scaleRelative * 0.35f, 0, false);
            }
            if (null == arenaSub)
            {
                // Matches the B branch in Update that goes back.
                if (   showCopyright || (-1 == gs.GameGet()) || gs.LivesGet() <= 0)
                {
                    spriteBatch.Draw(buttonB, new Rectangle((int)(viewport.TitleSafeArea.Right - scaleRelative * 100), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 40), (int)(scaleRelative * 40), (int)(scaleRelative * 40)), Color.White);
                    DrawText(normalFont, "Back", new Vector2((int)(viewport.TitleSafeArea.Right - scaleRelative * 60), (int)(viewport.TitleSafeArea.Bottom - scaleRelative * 30)), Color.White, scaleRelative * 0.35f, 0, false);
                }
            }
            spriteBatch.End();
		}

		/// <summary>
		/// Draws outlined text by stamping offset copies in the outline colours and then the text
		/// itself on top, mostly light to the left and shade to the right. Below scale 0.5 the four
		/// diagonal copies are skipped.
		/// </summary>
		private void DrawText(SpriteFont font, string text, Vector2 position, Color color, float scale, float rotation, bool selected)
		{
            int outline;
            Color colorOutlineLight;
            Color colorOutlineShade;
            if (selected)
            {
                // Selected text gets a bright green face and a thicker outline, e.g. scaleRelative
                // 2 gives 6 pixels instead of 4.
                outline = (int)Math.Max(1, 3 * scaleRelative);
                color = new Color(19, 213, 20);
                colorOutlineLight = Color.LightGreen;
                colorOutlineShade = Color.Gray;
            }
            else
            {
                outline = (int)Math.Max(1, 2 * scaleRelative);
                colorOutlineLight = Color.Gray;
                colorOutlineShade = Color.Black;
            }
            // A negative origin puts the text 10 scaled pixels right of position and turns it
            // about that point.
            Vector2 rotPoint = new Vector2(-10, 0);
			// Any exception from DrawString ends this text silently; copies already stamped stay
			// in the batch.
			try
			{
                if (0.5f < scale)
                {
                    spriteBatch.DrawString(font, text, position + new Vector2(-outline, -outline), colorOutlineLight, rotation, rotPoint, scale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(font, text, position + new Vector2(-outline, outline), colorOutlineLight, rotation, rotPoint, scale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(font, text, position + new Vector2(outline, -outline), colorOutlineShade, rotation, rotPoint, scale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(font, text, position + new Vector2(outline, outline), colorOutlineShade, rotation, rotPoint, scale, SpriteEffects.None, 0);
                }
                spriteBatch.DrawString(font, text, position + new Vector2(0, -outline), colorOutlineShade, rotation, rotPoint, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, text, position + new Vector2(0, outline), colorOutlineLight, rotation, rotPoint, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, text, position + new Vector2(-outline, 0), colorOutlineLight, rotation, rotPoint, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, text, position + new Vector2(outline, 0), colorOutlineShade, rotation, rotPoint, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, text, position, color, rotation, rotPoint, scale, SpriteEffects.None, 0);
			}
			catch { }
		}

		/// <summary>
		/// Draws every visible cell. It walks the grid with screen-space step vectors instead of
		/// projecting each cell, culls cells wholly outside the viewport and interpolates moving
		/// blocks by progress. The before pass draws only plain blocks; the after pass draws
		/// special blocks, enemies and block texts, and finally the player emoticon on top. Returns
		/// whether any drawn text block is selected.
		/// </summary>
		bool DrawArena(bool beforePostprocess)
		{
            bool selected = false;
			spriteBatch.Begin();
			// origin and begin are the same point; emoticonShadowPosition minus origin is the
			// screen vector of one (-1,-1) grid step, used to turn grid movement into pixels.
			Vector2 origin = Project(Projection, new RockEngine.Point2(0,0));
			Vector2 emoticonShadowPosition = Project(Projection, new RockEngine.Point2(-1,-1));
			Vector2 begin = Project(Projection, new RockEngine.Point2(0, 0));
			Vector2 endhor = Project(Projection, new RockEngine.Point2(dimensions.X, 0));
			Vector2 endver = Project(Projection, new RockEngine.Point2(0, dimensions.Y));
			// Per-cell screen steps along x and y, e.g. a 10-cell width spanning 300 pixels
			// horizontally gives xdelta (30,0); delta, the largest component, is the culling
			// margin.
			Vector2 xdelta = (endhor - begin) / dimensions.X;
			Vector2 ydelta = (endver - begin) / dimensions.Y;
			int delta = (int)Math.Max(Math.Max(xdelta.X, xdelta.Y), Math.Max(ydelta.X, ydelta.Y));
			Vector2 rowpos = begin;
            // E.g. grid (0,0) at (-640,-320) on a 1280x640 viewport gives (0.5,0.5).
            sketchJitter = new Vector2(begin.X / -viewport.Width, begin.Y / -viewport.Height);
            Vector2 pos1, pos2, pos3, pos4;
			Matrix? emoticonMatrix = null;
			Animation.Emoticon emoticon = null;
            RockEngine.Point2 pos = new RockEngine.Point2();
            // The four corners of each cell come from the running row start: pos2 is one x step
            // on, pos3 one y step on, pos4 both; the row start moves by ydelta per row and the
            // corners by xdelta per column.
            for (pos.Y = 0; pos.Y < dimensions.Y; pos.Y++)
            {
                pos1 = rowpos;
                pos2 = pos1 + xdelta;
                pos3 = pos1 + ydelta;
                pos4 = pos3 + xdelta;
                rowpos += ydelta;
                for (pos.X = 0; pos.X < dimensions.X; pos.X++)
                {
                    RockEngine.Block block = blocks[pos.X, pos.Y];
                    if (null != block)
                    {
                        RockEngine.Point2 pt1 = new RockEngine.Point2(pos1);
                        RockEngine.Point2 pt2 = new RockEngine.Point2(pos2);
                        RockEngine.Point2 pt3 = new RockEngine.Point2(pos3);
                        RockEngine.Point2 pt4 = new RockEngine.Point2(pos4);
                        // A cell is drawn when any of its corners lies within the viewport widened
                        // by delta on every side.
                        bool show =   (0 <= pt1.X + delta && pt1.X - delta < viewport.Width && 0 <= pt1.Y + delta && pt1.Y - delta < viewport.Height);
                        show = show || (0 <= pt2.X + delta && pt2.X - delta < viewport.Width && 0 <= pt2.Y + delta && pt2.Y - delta < viewport.Height);
                        show = show || (0 <= pt3.X + delta && pt3.X - delta < viewport.Width && 0 <= pt3.Y + delta && pt3.Y - delta < viewport.Height);
                        show = show || (0 <= pt4.X + delta && pt4.X - delta < viewport.Width && 0 <= pt4.Y + delta && pt4.Y - delta < viewport.Height);
                        if (show)
                        {
                            // Width and height are corner distances, so the rectangle is unrotated
                            // and rotationFinal turns it when drawn.
                            int xWidth = pt1.Distance(pt2);
                            int yWidth = pt1.Distance(pt3);
							Rectangle rectangle = new Rectangle(pt1.X, pt1.Y, xWidth, yWidth);
                            Vector2 offset = pos.ToVector2();
                            RockEngine.Point2 deltaDir = new RockEngine.Point2();
                            // Blocks with a previous position are interpolated: offset stays in
                            // grid units for the emoticon matrices, while rectangle is shifted in
                            // pixels.
                            if (null != block.positionPrev)
                            {
                                Vector2 moveOffset;
								RockEngine.Point2 predictDir = DirectionPrognosis(block);
                                deltaDir = block.direction;
                                if (null != predictDir)
                                {
                                    deltaDir += predictDir;
                                }
                                // Turning move: when the block moved and a next direction is
                                // predicted, the path cuts the corner, taking half the combined
                                // vector times progress plus a quarter-cell sideways bias whose
                                // side depends on whether the right-turned movement is opposite to
                                // the prediction.
                                if (0 != (block.position - block.positionPrev).Length() && null != predictDir)
                                {
                                    RockEngine.Point2 positionPrognosis = predictDir + block.position - block.positionPrev;
                                    RockEngine.Point2 movementDelta = block.position - block.positionPrev;
                                    RockEngine.Point2 cornerDeltaVertical = movementDelta.RotateRight();
                                    bool crossing = cornerDeltaVertical.Opposite(predictDir);
                                    RockEngine.Point2 cornerDelta = (crossing) ? positionPrognosis.RotateRight() : positionPrognosis.RotateLeft();
                                    moveOffset = positionPrognosis.ToVector2() * progress / 2 + cornerDelta.ToVector2() / 4;
                                }
                                else
                                {
                                    // Straight move: pulled back along the movement by progress,
                                    // e.g. a move of (1,0) at progress 0.25 subtracts 0.25 from
                                    // offset.X.
                                    RockEngine.Point2 movementDelta = block.position - block.positionPrev;
                                    moveOffset = movementDelta.ToVector2() * progress;
                                }
							    if (0 < moveOffset.Length())
							    {
                                    offset -= moveOffset;
                                    // The pixel shift is the componentwise product of the (-1,-1)
                                    // step vector and moveOffset; for horizontal directions the
                                    // components are swapped and negated.
                                    Vector2 deltaPixel = (emoticonShadowPosition - origin) * moveOffset;
                                    Vector2 vectorCorrected;
                                    if (DirectionGet().Vertical())
                                        vectorCorrected = deltaPixel;
                                    else
                                        vectorCorrected = new Vector2(-deltaPixel.Y, -deltaPixel.X);
                                    rectangle.Offset(new RockEngine.Point2(vectorCorrected).ToPoint());
							    }
                            }
							// Before pass: only plain blocks get the base texture, tinted with the
							// block colour; red, violet, tomato, slate-blue, purple and eatable
							// blocks are skipped here.
							if (beforePostprocess)
							{
							    Texture2D texture = null;
                                if (Color.Red == block.color || Color.Violet == block.color || Color.Tomato == block.color || Color.MediumSlateBlue == block.color || Color.Purple == block.color || block.eatable)
                                {
                                    texture = null;
                                }
                                else
                                {
                                    texture = blockRegular;
                                }
                                if (null != texture)
                                {
                                    spriteBatch.Draw(texture, rectangle, null, block.color, rotationFinal, Vector2.Zero, SpriteEffects.None, 0);
                                }
							}
							else
							{
                            Texture2D texture = null;
                            Color blockColor = block.color;
                            // Sprites turn with the screen minus the block's own rotation; super
                            // apples and gems set it to 0 and stay upright on screen.
                            float ownRotation = rotationFinal - block.rotation;
                            if (Color.Red == block.color)
                            {
                                // Player head: without supersize every red block qualifies, but
                                // only the last one found is kept and drawn after the loop; with
                                // supersize only the block at the head position qualifies and the
                                // others are drawn as yellow heads. headProgress is updated here
                                // for the camera.
                                bool showEmoticon = !supersize || pos.ToVector2() == HeadPosition();
                                if (showEmoticon)
                                {
                                    block.emoticon.DirectionSet(deltaDir);
                                    headProgress = -progress * deltaDir.ToVector2();
                                    emoticon = block.emoticon;
                                    emoticonMatrix = Matrix.CreateTranslation(new Vector3(offset.X + 0.5f, offset.Y + 0.5f, 0)) * Projection;
                                }
                                else
                                {
                                    blockColor = Color.Yellow;
                                    texture = emHead;
                                }
                            }
                            else if (Color.Violet == block.color || Color.Tomato == block.color)
                            {
                                // Enemies are drawn at once with their own emoticon, so the player
                                // emoticon drawn after the loop stays on top.
                                block.emoticon.DirectionSet(deltaDir);
                                Matrix enemyMatrix = Matrix.CreateTranslation(new Vector3(offset.X + 0.5f, offset.Y + 0.5f, 0)) * Projection;
                                block.emoticon.Draw(spriteBatch, enemyMatrix, supersize, rotationFinal);
                            }
                            else if (Color.MediumSlateBlue == block.color)
                            {
                                texture = blockGravity;
                            }
                            else if (block.eatable)
                            {
                                // Eatable blocks pick their sprite by colour: white is the super
                                // apple, aquamarine the gem, peru the sand, anything else the
                                // apple; creator blocks also use the apple.
                                if (Color.White == blockColor)
                                {
                                    texture = blockSuperApple;
                                    ownRotation = 0;
                                }
                                else if (Color.Aquamarine == blockColor)
                                {
                                    texture = blockDiamond;
                                    ownRotation = 0;
                                }
                                else if (Color.Peru == block.color)
                                {
                                    texture = blockSand;
                                }
                                else
                                {
                                    texture = blockApple;
                                }
                            }
                            else if (block.creator)
                            {
                                texture = blockApple;
                            }
                            if (null != texture)
                            {
                                // Textures turn about their centre, so the rectangle moves by half
                                // a cell along both steps to put that centre in the middle of the
                                // cell.
                                Vector2 rotationOrigin = new Vector2(texture.Width / 2, texture.Height / 2);
                                Vector2 rotationMargin = xdelta / 2 + ydelta / 2;
                                rectangle.Offset((int)rotationMargin.X, (int)rotationMargin.Y);
                                spriteBatch.Draw(texture, rectangle, null, blockColor , ownRotation, rotationOrigin, SpriteEffects.None, 0);
                            }
                            // Block text syntax: a leading '(' hides the text and a leading ')' is
                            // dropped; then "?file,width" draws a bitmap loaded in Register, '!'
                            // draws an info text, '*' draws a larger purple text, and anything
                            // else is plain green text.
                            if (null != block.text)
                            {
                                string text = block.text;
                                bool quoted = false;
                                if ('(' == text[0]) { quoted = true; }
                                if (')' == text[0]) { text = text.Substring(1); }
                                if (!quoted && 0 < text.Length)
                                {
                                    selected |= block.selected;
							        if ('?' == text[0])
							        {
								        string arg = text.Substring(1);
								        string[] cols = arg.Split(',');
								        string filename = cols[0];
								        // The width factor times scaleRelative scales the bitmap's
								        // own pixel size, e.g. "?name,0.5" at scaleRelative 2
								        // draws it at its native size, centred on the cell.
								        float reqWidth = scaleRelative * (float) Convert.ToDouble(cols[1], culture);
								        Texture2D tex = bitmaps[filename];
                                        spriteBatch.Draw(tex, new Rectangle(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2, (int)(reqWidth * tex.Width), (int)(reqWidth * tex.Height)), null, Color.White, rotationFinal, new Vector2(tex.Width / 2, tex.Height / 2), SpriteEffects.None, 1);
                                    }
							        else if ('!' == text[0])
							        {
								        string info = text.Substring(1);
								        string stripped = info.TrimStart();
								        // Each leading space moves the info text a further fifth
								        // of a cell left of the one-cell base shift, e.g. 5 spaces
								        // shift it by 2 cells.
								        int nspaces = info.Length - stripped.Length;
								        DrawText(normalFont, stripped, new Vector2(rectangle.X, rectangle.Y) - xdelta * (1f + nspaces / 5f), Color.LightGreen, scaleFinal / 5.75f, rotationFinal, block.selected);
							        }
                                    else if ('*' == text[0])
                                    {
                                        // Starred text sits slightly up and left of the cell and
                                        // uses a larger size, scaleFinal/4.2.
                                        DrawText(normalFont, text.Substring(1), new Vector2(rectangle.X, rectangle.Y) - xdelta * 0.2f - ydelta * 0.4f, new Color(161, 107, 255), scaleFinal / 4.2f, rotationFinal, block.selected);
                                    }
                                    else
							        {
                                        DrawText(normalFont, text, new Vector2(rectangle.X, rectangle.Y), Color.LightGreen, scaleFinal / 5.75f, rotationFinal, block.selected);
							        }
                                }
                            }
                            }
                        }
                    }
                    pos1 += xdelta;
                    pos2 += xdelta;
                    pos3 += xdelta;
                    pos4 += xdelta;
                }
            }
			// The player emoticon is drawn last so it covers the other blocks.
			if (emoticonMatrix.HasValue)
			{
				emoticon.Draw(spriteBatch, emoticonMatrix.Value, supersize, rotationFinal);
			}
			spriteBatch.End();
			return selected;
        }

        /// <summary>
        /// Explosion callback: kicks the rotation and spawns explosion and smoke particles at the
        /// screen point given by the last built Projection; the sound plays only in game arenas.
        /// </summary>
        public override void OnHit(RockEngine.Point2 pos)
		{
            rotation.Push(1f);
            Vector2 vec = Project(Projection, pos);
            explosion.AddParticles(vec);
            smoke.AddParticles(vec);
            if (-1 < gs.GameGet())
            {
                Sounds.SoundExplosion();
            }
        }

        /// <summary>
        /// The rotation kick is direction.X + direction.Y, e.g. a bump toward (0,-1) pushes -1,
        /// with a small zoom kick.
        /// </summary>
        public override void OnBump(RockEngine.Point2 direction, RockEngine.Point2 pos)
        {
            rotation.Push(direction.X + direction.Y);
            scale.Push(+0.04f);
			Sounds.SoundHilight();
        }

        /// <summary>
        /// Scoring gives a strong zoom kick plus its sound.
        /// </summary>
        public override void OnScore()
		{
			scale.Push(0.5f);
			Sounds.SoundScore();
		}

        /// <summary>
        /// Bubble particles at the projected point, with rotation and zoom kicks.
        /// </summary>
        public override void OnBling(RockEngine.Point2 pos)
		{
			Sounds.SoundImplode();            
            rotation.Push(1f);
            scale.Push(0.1f);
            Vector2 vec = Project(Projection, pos);
            bubble.AddParticles(vec);
        }

		/// <summary>
		/// Same feedback as OnBling, with the gem sound.
		/// </summary>
		public override void OnDiamondCollected(RockEngine.Point2 pos)
		{
			Sounds.SoundDiamondCollected();
            rotation.Push(1f);
            scale.Push(0.1f);
            Vector2 vec = Project(Projection, pos);
            bubble.AddParticles(vec);
        }

		/// <summary>
		/// Smoke particles only, without sound or camera kick.
		/// </summary>
		public override void OnSmoke(RockEngine.Point2 pos)
		{
			Vector2 vec = Project(Projection, pos);
			smoke.AddParticles(vec);
		}

		/// <summary>
		/// Opens url as a nested arena with its own GameState; null means arenaNext and "Back" ends
		/// the life instead. The nested arena gets practise and arenaNext and is registered with
		/// the shared batch and particle systems.
		/// </summary>
		public override void OnGosub(string url)
		{
            if (url == null)
                url = arenaNext;
            if ("Back" == url)
            {
                OnLiveOver();
                return;
            }
            SetFocus(false);
            GameState gsSub = new GameState(url, practise);
            arenaSub = new ArenaRenderer(game, gsSub, arenaNext);
            arenaSub.Register(spriteBatch, bubble, explosion, smoke, smokePlume);
            Sounds.SoundSelect();
        }

        /// <summary>
        /// Marks the level completed; Step credits the time bonus before calling this, and Update
        /// waits for A and then goes to arenaNext.
        /// </summary>
        public override void OnGoto(string url)
        {
            if (null == url)
                url = arenaNext;
            if ("Back" == url)
            {
                OnLiveOver();
                return;
            }
            arenaState = ArenaState.completed;
            Sounds.SoundLevelCompleted();
        }

		/// <summary>
		/// Starts the life-lost sequence once, and calls during ending, ended or wait are ignored.
		/// It tilts the view by π/9 (20 degrees), kicks scale and rotation and starts the
		/// three-second timer; the sound plays only in a game with lives left.
		/// </summary>
		public override void OnLiveOver()
        {
            if (ArenaState.ending != arenaState && ArenaState.ended != arenaState && ArenaState.wait != arenaState)
            {
                scale.Push(1f);
                rotation.Push(20);
                rotationOffset = (float)Math.PI / 9f;
                arenaState = ArenaState.ending;
                endTime = DateTime.Now;
                if (-1 < gs.GameGet() && 0 < gs.LivesGet())
                {
                    Sounds.SoundLiveOver();
                }
            }
		}

        /// <summary>
        /// Game state of this arena; the parent uses it in Step to decide when to close or rebuild
        /// this nested arena.
        /// </summary>
        public GameState Alive()
        {
            return gs;
        }

        /// <summary>
        /// Whether the game state asks to leave this arena.
        /// </summary>
        public bool Back()
        {
            return gs.Back();
        }

    }
}
