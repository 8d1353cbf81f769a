using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using SmackPack.RockEngine;

namespace SmackPack.Tests
{
    /// <summary>
    /// Small levels of a test's own, written to a temporary file and opened as the engine opens
    /// content: the header lines, then the grid rows (each given without its leading apostrophe).
    /// </summary>
    static class Levels
    {
        public static Arena Open(string[] header, params string[] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), "level-" + Guid.NewGuid());
            File.WriteAllText(path + ".txt", "scale 1\npostprocess 0\n" + string.Join("\n", header) + "\n-\n'" + string.Join("\n'", rows) + "\n");
            ContentManager content = new Microsoft.Xna.Framework.Game().Content;
            return new Arena(content, new GameState(path, false));
        }

        public static Arena Open(params string[] rows) { return Open(new string[0], rows); }

        public static void Steps(Arena arena, int count)
        {
            for (int i = 0; i < count; i++)
                arena.Step(false, false);
        }

        /// <summary>
        /// The grid as rows of characters: '.' for an empty cell, else the block's text, or a letter
        /// by colour (o orange, | and = the rigid oranges, a green, # gray, R a pusher or pump, E tomato,
        /// p red, d aquamarine, G rock, : sand).
        /// </summary>
        public static string Show(Arena arena)
        {
            string text = "";
            for (int y = 0; y < arena.dimensions.Y; y++)
            {
                for (int x = 0; x < arena.dimensions.X; x++)
                {
                    Block block = arena.blocks[x, y];
                    text += null == block ? '.' : Letter(block);
                }
                text += "\n";
            }
            return text;
        }

        static char Letter(Block block)
        {
            if (null != block.text && 1 == block.text.Length)
                return block.text[0];
            var c = block.color;
            if (c == Microsoft.Xna.Framework.Graphics.Color.Orange) return block.rigidH ? '|' : block.rigidV ? '=' : 'o';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Green) return 'a';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Gray) return '#';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Azure) return 'R';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Tomato) return 'E';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Red) return 'p';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Aquamarine) return 'd';
            if (c == Microsoft.Xna.Framework.Graphics.Color.MediumSlateBlue) return 'G';
            if (c == Microsoft.Xna.Framework.Graphics.Color.Peru) return ':';
            return '?';
        }
    }
}
