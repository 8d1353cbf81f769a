// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Graphics), which is not to be had. Nothing
// is drawn: render targets, effects, Clear and textures do nothing, and SpriteBatch.DrawString only
// collects the frame's texts, which Game.Run prints after the frame's Draw.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (R << 24) | (G << 16) | (B << 8) | A; }

        public static Color AntiqueWhite => new Color(250, 235, 215);
        public static Color Aquamarine => new Color(127, 255, 212);
        public static Color Azure => new Color(240, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Brown => new Color(165, 42, 42);
        public static Color CornflowerBlue => new Color(100, 149, 237);
        public static Color DarkBlue => new Color(0, 0, 139);
        public static Color DarkGreen => new Color(0, 100, 0);
        public static Color DarkOrange => new Color(255, 140, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Green => new Color(0, 128, 0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color LightGreen => new Color(144, 238, 144);
        public static Color MediumSlateBlue => new Color(123, 104, 238);
        public static Color Orange => new Color(255, 165, 0);
        public static Color Peru => new Color(205, 133, 63);
        public static Color Purple => new Color(128, 0, 128);
        public static Color Red => new Color(255, 0, 0);
        public static Color Salmon => new Color(250, 128, 114);
        public static Color Tomato => new Color(255, 99, 71);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);
        public static Color Violet => new Color(238, 130, 238);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
    }

    public enum SpriteBlendMode { None }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }
    public enum SurfaceFormat { Color }
    public enum MultiSampleType { None }

    public struct Viewport
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public Rectangle TitleSafeArea => new Rectangle(0, 0, Width, Height);
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height };
            PresentationParameters = new PresentationParameters { BackBufferWidth = width, BackBufferHeight = height };
        }
        public Viewport Viewport { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { }
        public void Clear(Color color) { }
    }

    public abstract class Texture { }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        // Width and height are the big-endian words at bytes 16 and 20 of a PNG (its IHDR chunk).
        internal static Texture2D FromPng(string path)
        {
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(path))
                stream.Read(header, 0, header.Length);
            return new Texture2D(header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19],
                                 header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23]);
        }
    }

    public class RenderTarget2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Width = width;
            Height = height;
        }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Texture2D GetTexture() { return new Texture2D(Width, Height); }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }
        /// <summary>
        /// Gives 16 pixels per character by 32 for any font and text, newlines included; XNA
        /// measures the font's own glyph widths, spacing and line breaks.
        /// </summary>
        public Vector2 MeasureString(string text) { return new Vector2(16 * text.Length, 32); }
    }

    public class SpriteBatch
    {
        // The distinct texts drawn in the current frame, in the order first drawn.
        internal static readonly List<string> texts = new List<string>();

        /// <summary>
        /// The device argument is ignored; XNA throws ArgumentNullException for a null device.
        /// </summary>
        public SpriteBatch(GraphicsDevice graphicsDevice) { }
        /// <summary>
        /// No Begin/End pairing is checked here; XNA's SpriteBatch throws InvalidOperationException
        /// when Draw or DrawString comes without Begin, or when Begin comes twice.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (!texts.Contains(text))
                texts.Add(text);
        }
    }

    public class Effect
    {
        internal Effect() { }
        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique { get; set; } = new EffectTechnique();
        public void Begin() { }
        public void End() { }
    }

    public class EffectParameterCollection
    {
        /// <summary>
        /// Any name gives a new parameter here, so SetValue on a misspelled name does nothing,
        /// while XNA's collection returns null for a name the effect lacks.
        /// </summary>
        public EffectParameter this[string name] => new EffectParameter();
    }

    public class EffectParameter
    {
        public void SetValue(float value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(Texture value) { }
    }

    public class EffectTechniqueCollection
    {
        /// <summary>
        /// Likewise any technique name is accepted here; XNA returns null for an unknown one.
        /// </summary>
        public EffectTechnique this[string name] => new EffectTechnique();
    }

    public class EffectTechnique
    {
        public EffectPassCollection Passes { get; } = new EffectPassCollection();
    }

    public class EffectPassCollection
    {
        public EffectPass this[int index] => new EffectPass();
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }
}
