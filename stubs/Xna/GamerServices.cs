// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.GamerServices), which is not to be had: the
// sign-in, marketplace and guide services. Player One is signed in as a local profile named after the
// user's login; the marketplace answers unpaid (trial mode unless a test sets SimulateTrialMode) and buys
// nothing; the storage selector picks the one stand-in device and a message box answers with its focus
// button, both at once.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode { AtMenu }
    public enum MessageBoxIcon { None }

    public class GamerServicesNotAvailableException : Exception { }
    public class GuideAlreadyVisibleException : Exception { }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Initialize()
        {
            SignedInGamer.OnSignedIn(this, Gamer.SignedInGamers[PlayerIndex.One]);
        }
    }

    public class SignedInGamerCollection
    {
        static readonly SignedInGamer playerOne = new SignedInGamer(Environment.UserName, PlayerIndex.One);
        public SignedInGamer this[PlayerIndex index] => PlayerIndex.One == index ? playerOne : null;
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPresence Presence { get; } = new GamerPresence();
        public static event EventHandler<SignedInEventArgs> SignedIn;
#pragma warning disable 67 // nobody signs out of the stand-in
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore 67

        internal static void OnSignedIn(object sender, SignedInGamer gamer)
        {
            if (null != SignedIn)
                SignedIn(sender, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    // Completed at once; AsyncState carries the caller's state and the answer is kept beside it.
    class GuideResult : IAsyncResult
    {
        internal object answer;
        public object AsyncState { get; internal set; }
        public WaitHandle AsyncWaitHandle => new ManualResetEvent(true);
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;
    }

    public static class Guide
    {
        static readonly StorageDevice device = new StorageDevice();

        /// <summary>
        /// Always false here; in XNA it is true while the Guide is showing, and Begin calls made
        /// then throw GuideAlreadyVisibleException.
        /// </summary>
        public static bool IsVisible => false;
        /// <summary>
        /// Starts true here, whereas XNA's SimulateTrialMode starts false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode => SimulateTrialMode;

        public static void ShowMarketplace(PlayerIndex player) { }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, int sizeInBytes, int directoryCount, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(sizeInBytes, directoryCount, callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(int sizeInBytes, int directoryCount, AsyncCallback callback, object state)
        {
            return Answer(device, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).answer;
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return Answer(focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).answer;
        }

        static IAsyncResult Answer(object answer, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult { answer = answer, AsyncState = state };
            // The callback runs on the caller's thread before Begin returns, whereas XNA calls it
            // later, once the player has answered.
            if (null != callback)
                callback(result);
            return result;
        }
    }
}
