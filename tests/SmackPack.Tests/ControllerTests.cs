using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SmackPack.Tests
{
    public class ControllerTests
    {
        // One frame of a game step: the keys held now, refreshed, queried or not, cleared.
        static bool Frame(Keys[] held, bool query)
        {
            Keyboard.feed.pressed = held;
            Controller.Refresh(true);
            // The Down arrow answers as LeftThumbstickDown.
            bool down = query && Controller.IsButtonDown(Buttons.LeftThumbstickDown);
            bool pressed = Controller.GetPressedKeys().Contains(Keys.Down);
            Controller.Clear();
            return query ? down : pressed;
        }

        public ControllerTests()
        {
            Keyboard.feed = new KeyFeed(System.IO.TextReader.Null);
            GamePad.buttonsDown = 0;
            for (int i = 0; i < 3; i++)
                Frame(new Keys[0], false);
        }

        [Fact]
        public void HeldArrowMovesOnceAndRepeatsOnlyAfterItWasQueried()
        {
            Keys[] down = { Keys.Down };
            // A held and queried Down reads true, then false, then true on every frame after that.
            Assert.True(Frame(down, true));
            Assert.False(Frame(down, true));
            Assert.True(Frame(down, true));
            Assert.True(Frame(down, true));
            Frame(new Keys[0], false);

            // never queried: it stays pressed each frame without repeating on its own
            Assert.True(Frame(down, false));
            Assert.True(Frame(down, false));
            Frame(new Keys[0], false);

            // keys other than the arrows never repeat
            Keyboard.feed.pressed = new[] { Keys.A };
            Controller.Refresh(true);
            Assert.True(Controller.IsButtonDown(Buttons.A));
            Controller.Clear();
            Controller.Refresh(true);
            Assert.False(Controller.IsButtonDown(Buttons.A));
            Controller.Clear();
        }

        [Fact]
        public void WaitForAllReleasedIgnoresAKeyHeldAcrossAScreenChangeUntilLetGo()
        {
            Keys[] down = { Keys.Down };
            Assert.True(Frame(down, true));
            Controller.WaitForAllReleased();
            Assert.False(Frame(down, true));
            Assert.False(Frame(down, true));
            Assert.False(Frame(down, true));
            Frame(new Keys[0], false);
            Assert.True(Frame(down, true));
        }

        [Fact]
        public void ButtonsQueuePutsPadButtonsBeforeMappedKeysAndDropsUnmappedKeys()
        {
            GamePad.buttonsDown = Buttons.X;
            Keyboard.feed.pressed = new[] { Keys.Q, Keys.S, Keys.Escape };
            Controller.Refresh(true);
            // The pad's X comes first. Q and Escape map to LeftTrigger and Back, and S, which has
            // no mapping, is left out.
            Assert.Equal(new List<Buttons> { Buttons.X, Buttons.LeftTrigger, Buttons.Back }, Controller.GetPressedButtonsQueue());
            Controller.Clear();
            GamePad.buttonsDown = 0;
            Frame(new Keys[0], false);
        }
    }
}
