// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Input), which is not to be had. Player One's
// pad is connected with nothing pressed; the keyboard is fed from standard input, one line of Keys names
// at a time (see KeyFeed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
        LeftStick = 64, RightStick = 128, LeftShoulder = 256, RightShoulder = 512, BigButton = 2048,
        A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608,
        RightThumbstickUp = 16777216, RightThumbstickDown = 33554432,
        RightThumbstickRight = 67108864, RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
    }

    public enum Keys
    {
        None = 0, Back = 8, Enter = 13, Escape = 27, Space = 32,
        Left = 37, Up = 38, Right = 39, Down = 40,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163
    }

    public enum GamePadType { Unknown = 0, GamePad = 1, Guitar = 6, AlternateGuitar = 7 }

    public enum GamePadDeadZone { IndependentAxes }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
    }

    public struct GamePadState
    {
        internal Buttons down;
        public bool IsConnected { get; internal set; }
        public GamePadThumbSticks ThumbSticks { get; internal set; }
        public bool IsButtonDown(Buttons button) { return 0 != (down & button); }
        public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }
    }

    public struct GamePadCapabilities
    {
        public GamePadType GamePadType { get; internal set; }
    }

    public static class GamePad
    {
        // Nothing is held on the stand-in pad; only a test sets this.
        internal static Buttons buttonsDown;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            bool one = PlayerIndex.One == playerIndex;
            return new GamePadState { IsConnected = one, down = one ? buttonsDown : 0 };
        }
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode) { return GetState(playerIndex); }
        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            return new GamePadCapabilities { GamePadType = PlayerIndex.One == playerIndex ? GamePadType.GamePad : GamePadType.Unknown };
        }
    }

    public struct KeyboardState
    {
        readonly Keys[] pressed;
        internal KeyboardState(Keys[] pressed) { this.pressed = pressed; }
        public Keys[] GetPressedKeys() { return null == pressed ? new Keys[0] : (Keys[])pressed.Clone(); }
        public bool IsKeyUp(Keys key) { return null == pressed || Array.IndexOf(pressed, key) < 0; }
    }

    public static class Keyboard
    {
        internal static KeyFeed feed;
        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return new KeyboardState(null == feed ? null : feed.pressed);
        }
    }

    // A background thread reads the input line by line. Each line lists Keys names separated by
    // spaces; they are held down for 3 frames, then all keys are up for 5 frames, then the next line
    // is taken. A blank line is 8 idle frames. After the end of input nothing more is pressed.
    internal class KeyFeed
    {
        const int heldFrames = 3, lineFrames = 8;
        readonly Queue<string> lines = new Queue<string>();
        Keys[] keys = new Keys[0];
        int framesLeft;
        internal Keys[] pressed = new Keys[0];

        internal KeyFeed(TextReader input)
        {
            Thread reader = new Thread(() =>
            {
                string line;
                while (null != (line = input.ReadLine()))
                    lock (lines)
                        lines.Enqueue(line);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        // Called once at the start of every frame.
        internal void Advance()
        {
            if (0 == framesLeft)
            {
                string line;
                lock (lines)
                {
                    if (0 == lines.Count)
                    {
                        pressed = new Keys[0];
                        return;
                    }
                    line = lines.Dequeue();
                }
                List<Keys> parsed = new List<Keys>();
                foreach (string name in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Keys key;
                    if (Enum.TryParse(name, out key) && Enum.IsDefined(typeof(Keys), name))
                        parsed.Add(key);
                    else
                        Console.Error.WriteLine("unknown key: " + name);
                }
                keys = parsed.ToArray();
                framesLeft = lineFrames;
            }
            pressed = lineFrames - heldFrames < framesLeft ? keys : new Keys[0];
            framesLeft--;
        }
    }
}
