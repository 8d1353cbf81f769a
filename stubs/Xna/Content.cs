// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Content), which is not to be had. Assets
// are files under RootDirectory in the program's own folder: a level's text from name.txt, a texture
// from name.png, a sound from name.wav, a font from name.spritefont, an effect from name.fx.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager() { RootDirectory = ""; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName);
                if (typeof(T) == typeof(string))
                    path += ".txt";
                else if (typeof(T) == typeof(Texture2D))
                    path += ".png";
                else if (typeof(T) == typeof(SoundEffect))
                    path += ".wav";
                else if (typeof(T) == typeof(SpriteFont))
                    path += ".spritefont";
                else if (typeof(T) == typeof(Effect))
                    path += ".fx";
                else
                    throw new ContentLoadException("No reader for " + typeof(T).Name);
                if (!File.Exists(path))
                    throw new ContentLoadException("Error loading \"" + assetName + "\". File not found: " + path);

                // Only a string or a texture takes its file's contents here; a sound, font or
                // effect becomes an empty object once its file exists. XNA, by contrast, reads
                // every asset from compiled .xnb content.
                if (typeof(T) == typeof(string))
                    asset = File.ReadAllText(path);
                else if (typeof(T) == typeof(Texture2D))
                    asset = Texture2D.FromPng(path);
                else if (typeof(T) == typeof(SoundEffect))
                    asset = new SoundEffect();
                else if (typeof(T) == typeof(SpriteFont))
                    asset = new SpriteFont();
                else
                    asset = new Effect();
                loaded.Add(assetName, asset);
            }
            return (T)asset;
        }
    }
}
