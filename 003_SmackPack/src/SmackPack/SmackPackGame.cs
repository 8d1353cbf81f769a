/*!
\file SmackPackGame.cs
*/
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SmackPack.RockEngine;
using ParticleSample;
using NonPhotoRealistic;

namespace SmackPack
{
  /*!
  \brief SmackPackGame class

  Main project class.
*/
  public class SmackPackGame : Microsoft.Xna.Framework.Game
  //--------------------------------------------------------------------------
  {
    #region Startup
    public static void Start ( string level, string StorageDeviceName )
    {
      // The game is disposed once Run returns.
      using ( var game = new SmackPackGame ( level, StorageDeviceName ) )
        game.Run();
    }
    #endregion

    #region Fields
    GraphicsDeviceManager graphics;
    int width, height;
    SpriteBatch spriteBatch;
    ArenaRenderer arena;
    float rotation;
    BubbleParticleSystem bubble;
    ExplosionParticleSystem explosion;
    ExplosionSmokeParticleSystem smoke;
    SmokePlumeParticleSystem smokePlume;

    // postprocessing
    Effect postprocessEffect;

    Color bgColor = Color.CornflowerBlue;

    // NonPhotoRealistic params
    int settingsIndex = 0;
    Vector2 sketchJitter = Vector2.Zero;
    Texture2D sketchTexture;
    RenderTarget2D sceneRenderTarget;
    RenderTarget2D normalDepthRenderTarget;
    #endregion

    #region Initialization
    string arenaNext;

    public SmackPackGame ( string arenaNext, string StorageDeviceName )
    {
      // An exception during setup reaches the caller, so the game never starts half set up.
      this.arenaNext = arenaNext;
      graphics = new GraphicsDeviceManager ( this );
      graphics.PreferredBackBufferWidth  = 1280;
      graphics.PreferredBackBufferHeight = 720;
      Content.RootDirectory              = "Content";

      // Particle systems are game components, so adding them to Components makes XNA initialize,
      // update and draw them with the game.
      bubble = new BubbleParticleSystem ( this, 20 );
      Components.Add ( bubble );
      explosion = new ExplosionParticleSystem ( this, 10 );
      Components.Add ( explosion );
      smoke = new ExplosionSmokeParticleSystem ( this, 20 );
      Components.Add ( smoke );
      smokePlume = new SmokePlumeParticleSystem ( this, 90 );
      Components.Add ( smokePlume );

      // Gamer services only run while this component is registered. The sign-in events below are
      // forwarded to Controller by player index.
      Microsoft.Xna.Framework.GamerServices.GamerServicesComponent Gamer =
        new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent ( this );
      Components.Add ( Gamer );
      Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn +=
        new EventHandler <Microsoft.Xna.Framework.GamerServices.SignedInEventArgs>
          ( OnSignedIn );
      Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut +=
        new EventHandler <Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs>
          ( OnSignedOut );

      Gameplay gameplayPlaceholder = new Gameplay ( 0 );

      StorageDeviceManager.Create ( this, StorageDeviceName );
    }

    void OnSignedIn (
      object sender, Microsoft.Xna.Framework.GamerServices.SignedInEventArgs e )
    {
      try
      {
        Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer = e.Gamer;
        PlayerIndex playerIndex = signedInGamer.PlayerIndex;
        Controller.OnSignedIn ( playerIndex );
      }
      catch
      {}
    }

    void OnSignedOut (
      object sender, Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs e )
    {
      try
      {
        Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer = e.Gamer;
        PlayerIndex playerIndex = signedInGamer.PlayerIndex;
        Controller.OnSignedOut ( playerIndex );
      }
      catch
      {}
    }

    /// <summary>
    /// Allows the game to perform any initialization it needs to before starting to
    /// run. This is where it can query for any required services and load any
    /// non-graphic related content. Calling base.Initialize will enumerate through
    /// any components and initialize them as well.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();
    }

    /// <summary>
    /// Loads the graphics content, the effects and the sounds.
    /// </summary>
    protected override void LoadContent()
    {
      try
      {
        // The GraphicsDevice first exists here, so everything that needs it is built in
        // LoadContent rather than in the constructor.
        spriteBatch = new SpriteBatch ( GraphicsDevice );

        bubble.Register ( spriteBatch );
        explosion.Register ( spriteBatch );
        smoke.Register ( spriteBatch );
        smokePlume.Register ( spriteBatch );

        // Every session starts at the splash arena, outside practice mode. arenaNext is passed on
        // to the renderer.
        GameState state =
          new GameState ( "Levels/splash", false );
        arena = new ArenaRenderer ( this, state, arenaNext );
        arena.Register ( spriteBatch, bubble, explosion, smoke, smokePlume );

        // Load effects
        postprocessEffect = Content.Load<Effect> ( "PostprocessEffect" );
        sketchTexture = Content.Load<Texture2D> ( "SketchTexture" );
        Effect CartoonEffect = Content.Load<Effect> ( "CartoonEffect" );

        // Create scene render target
        PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;

        // Same size, format and multisampling as the back buffer, so the postprocess draw covers
        // the screen one texel per pixel.
        sceneRenderTarget = new RenderTarget2D (
          graphics.GraphicsDevice,
          pp.BackBufferWidth, pp.BackBufferHeight, 1,
          pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality );

        // Matches the scene target, so edge samples line up with scene pixels.
        normalDepthRenderTarget = new RenderTarget2D (
          graphics.GraphicsDevice,
          pp.BackBufferWidth, pp.BackBufferHeight, 1,
          pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality );

        Sounds.Init ( Content );
      }
      catch
      {}
    }

    /// <summary>
    /// UnloadContent will be called once per game and is the place to unload
    /// all content.
    /// </summary>
    protected override void UnloadContent()
    {
      try
      {
        // Stops the hall of fame when content is unloaded on shutdown.
        HOF.HOFs.Stop();
      }
      catch
      {}
    }
    #endregion

    #region Update and Draw
    /// <summary>
    /// Allows the game to run logic such as updating the world,
    /// checking for collisions, gathering input, and playing audio.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Update ( GameTime gameTime )
    {
      try
      {
        GraphicsDevice device = graphics.GraphicsDevice;
        Viewport viewport = device.Viewport;
        width  = viewport.Width;
        height = viewport.Height;

        // Arena units are scaled by the shorter screen side, rotated, then centred. At 1280x720
        // one unit spans 720 pixels and the origin sits at (640, 360). XNA applies the product
        // left to right, so the order matters.
        Matrix translate = Matrix.CreateTranslation ( width/2, height/2, 0 );
        Single scale = Math.Min ( width, height );
        Matrix vectorScale = Matrix.CreateScale ( scale, scale, 0 );
        Matrix rotate = Matrix.CreateRotationZ ( rotation );
        Matrix worldMatrix = vectorScale * rotate * translate;

        arena.Update ( gameTime, worldMatrix );

        // The arena asks for Back when the player leaves the top level, which ends the program.
        if ( arena.Back() )
        {
          Exit();
        }
      }
      catch
      {}
      // Kept outside the try so that components still update after a failed arena update.
      base.Update ( gameTime );
    }

    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw ( GameTime gameTime )
    {
      try
      {
        GraphicsDevice device = graphics.GraphicsDevice;
        Viewport viewport = device.Viewport;

        float aspectRatio = viewport.Width / ( float ) viewport.Height;
        double time = gameTime.TotalGameTime.TotalSeconds;
        Matrix rotate = Matrix.CreateLookAt (
          new Vector3 ( 3000, 1500, 0 ), Vector3.Zero, Vector3.Up );

        // The arena picks the preset and background colour before any target is bound.
        arena.PostprocessGet ( ref settingsIndex, ref bgColor );
        // Edge detection needs a separate normal/depth image, so in that case the arena is drawn
        // twice.
        if ( Settings.EnableEdgeDetect )
        {
          // draw to render targets if needed
          device.SetRenderTarget ( 0, normalDepthRenderTarget );
          device.Clear ( Color.Black );
          arena.DrawBeforePostprocess();
        }

        if ( Settings.EnableEdgeDetect || Settings.EnableSketch )
        {
          device.SetRenderTarget ( 0, sceneRenderTarget );
        }
        else
        {
          device.SetRenderTarget ( 0, null );
        }

        device.Clear ( bgColor );
        arena.DrawBeforePostprocess();

        // In XNA 3.1 a render target's texture can only be read after another target is bound, so
        // the back buffer is set before ApplyPostprocess.
        if ( Settings.EnableEdgeDetect || Settings.EnableSketch )
        {
          device.SetRenderTarget ( 0, null );
          ApplyPostprocess();
        }
        
        // Drawn straight onto the back buffer, so these parts are never filtered.
        arena.DrawAfterPostprocess();
      }
      catch
      {}
      base.Draw ( gameTime );
    }
    #endregion

    NonPhotoRealisticSettings Settings
    {
      // settingsIndex has to stay a valid index into PresetSettings, or every Draw fails.
      get { return NonPhotoRealisticSettings.PresetSettings[settingsIndex]; }
    }

    private void ApplyPostprocess()
    {
      EffectParameterCollection parameters = postprocessEffect.Parameters;
      sketchJitter = arena.SketchJitterGet();
      if ( Settings.EnableSketch )
      {
        parameters["SketchThreshold"].SetValue ( Settings.SketchThreshold );
        parameters["SketchBrightness"].SetValue ( Settings.SketchBrightness );
        parameters["SketchJitter"].SetValue ( sketchJitter );
        parameters["SketchTexture"].SetValue ( sketchTexture );
      }

      // choose the appropriate postprocess technique
      String effect = "";
      // Only called when at least one of the two flags is set. The names must match techniques in
      // PostprocessEffect.
      if ( Settings.EnableEdgeDetect )
      {
        // use edge detection and maybe sketch
        Vector2 resolution = new Vector2 (
          sceneRenderTarget.Width, sceneRenderTarget.Height );

        Texture2D normalDepthTexture = normalDepthRenderTarget.GetTexture();

        parameters["EdgeWidth"].SetValue ( Settings.EdgeWidth );
        parameters["EdgeIntensity"].SetValue ( Settings.EdgeIntensity );
        parameters["ScreenResolution"].SetValue ( resolution );
        parameters["NormalDepthTexture"].SetValue ( normalDepthTexture );

        if ( Settings.EnableSketch )
        {
          if ( Settings.SketchInColor )
          {
            effect = "EdgeDetectColorSketch";
          }
          else
          {
            effect = "EdgeDetectMonoSketch";
          }
        }
        else
        {
          effect = "EdgeDetect";
        }
      } 
      else
      {
        // use sketch only
        if ( Settings.SketchInColor )
        {
          effect = "ColorSketch";
        }
        else
        {
          effect = "MonoSketch";
        }
      }

      // apply postprocessing
      postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[effect];

      // begin the postprocess effect
      spriteBatch.Begin ( SpriteBlendMode.None,
        SpriteSortMode.Immediate, SaveStateMode.None );
      // BlendMode None makes the filtered scene replace the back buffer instead of blending with
      // it.
      postprocessEffect.Begin();
      postprocessEffect.CurrentTechnique.Passes[0].Begin();

      // draw the scene
      spriteBatch.Draw ( sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White );
      // Immediate sorting set the batch's own shader at Begin and draws the sprite here, so the
      // pass begun above is the shader that applies.
      spriteBatch.End();
      postprocessEffect.CurrentTechnique.Passes[0].End();

      // end the custom effects
      postprocessEffect.End();
    }
  }
}
