#region Using Statements
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace SmackPack
{
	/// <summary>
	/// Event arguments for storage device requests.
	/// </summary>
	public class StorageDeviceEventArgs : EventArgs
	{
		// Gets or sets a value indicating if the device selector will need to be displayed
		public StorageDeviceSelectorEventResponse EventResponse { get; set; }
	}

	/// <summary>
	/// Event arguments for storage device selector prompt.
	/// </summary>
	public class StorageDevicePromptEventArgs : EventArgs
	{
		// Gets or sets a value indicating whether the user desires device selection.
		public bool PromptForDevice { get; set; }
	}

	/// <summary>
	/// Manages user access to a storage device.
	/// </summary>
	public class StorageDeviceManager : GameComponent
	{
		/// <summary>
		/// Shown when no device was ever selected; the Disconnect texts are for a device that was
		/// connected on the previous frame.
		/// </summary>
		private const string ReselectStorageDeviceText = "No storage device was selected. Would you like to re-select the storage device?";
		private const string DisconnectReselectDeviceText = "An active storage device has been disconnected. Would you like to select a new storage device?";

		private const string ForceReselectDeviceText = "No storage device was selected. A storage device is required to continue. Select Ok to choose a storage device.";
		private const string ForceDisconnectReselectText = "An active storage device has been disconnected. A storage device is required to continue. Select Ok to choose a storage device.";

		public enum Status
		{
			NotSignedIn,		// the user must sign in
			Disconnected,		// the device is disconnected
			Connected			// the device is connected
		}

		private readonly StorageDeviceEventArgs eventArgs = new StorageDeviceEventArgs();
		private readonly StorageDevicePromptEventArgs promptEventArgs = new StorageDevicePromptEventArgs();

		private bool wasDeviceConnected = false;
		private bool showDeviceSelector = false;
		private bool promptToReSelectDevice = false;
		private bool promptToForceReselect = false;
		private bool promptForDisconnect = false;
		private bool promptForDisconnectForced = false;

        private static string StorageDeviceName = "SmackPack";
        /// <summary>
        /// One manager per PlayerIndex, indexed by its int value. Create must run before the static
        /// helpers, or they dereference a null slot.
        /// </summary>
        private static StorageDeviceManager[] dm = new StorageDeviceManager[4];

        /*
         * Static methods for default usage
         */

        //to be called once at initialization, so that players
        //can later be prompted to select a storage device on creation
        public static void Create(Game game, string storageDeviceName)
        {
            StorageDeviceName = storageDeviceName;
            for (int i = 0; i < 4; ++i)
            {
                PlayerIndex pi = (PlayerIndex)i;
                // Built with an explicit player, so Player always has a value for these managers
                // and the per-player selector is used.
                dm[i] = new StorageDeviceManager(game, pi);
                dm[i].PlayerToPrompt = pi;
                game.Components.Add(dm[i]);
            }
            HOF.HOFs.Start();
        }
        //get status public accessor methods for displaying user messages
		public static string GetStorageDeviceStatus()
		{
            // Passes false so reading the status for a message never queues a selector.
            switch (StorageDeviceManager.CheckStorageDeviceStatus(false))
			{
				case StorageDeviceManager.Status.NotSignedIn:
					return "sign in first to be able to store high scores";
				case StorageDeviceManager.Status.Disconnected:
                    return "could not access storage device\nhigh scores will not be stored";
                default:
                    // Connected gives an empty message.
                    return "";
            }
		}
        //checks the status of the storage device, allowing 
        //subsequent player selection and access
        public static Status CheckStorageDeviceStatus(bool connect)
        {
            Status ret = Status.NotSignedIn;
            // With no active player, or no gamer signed in at that index, the result is
            // NotSignedIn.
            PlayerIndex? pi = Controller.ActivePlayerGet();
            if (!pi.HasValue)
            {
                return ret;
            }
            SignedInGamer sg = Gamer.SignedInGamers[pi.Value];
            if (sg == null)
            {
                return ret;
            }
            //sort out the manager with the active player
            StorageDeviceManager d = dm[(int)pi.Value];
            StorageDevice sd = d.Device;
            //get status of device
            if (sd == null || !sd.IsConnected)
            {
                ret = Status.Disconnected;
                if (connect)
                {
                    // This only raises a flag. The selector opens on a later Update, so this call
                    // still reports Disconnected.
                    d.PromptForDevice();
                }
            }
            else
            {
                ret = Status.Connected;
            }
            return ret;
        }
		//opens the set storage device, setting the filename to be used for file access.
		//returns the path of the device
        public static string StorageDeviceOpen(string filename, ref object o)
        {
            // Stays null when there is no active player, no connected device, or OpenContainer
            // throws. In those cases o is left untouched, so check the path before using o or
            // calling StorageDeviceClose.
            string path = null;
            PlayerIndex? pi = Controller.ActivePlayerGet();
            if (!pi.HasValue)
            {
                return path;
            }
            //sort out the manager with the active player
            StorageDeviceManager d = dm[(int)pi.Value];
            StorageDevice sd = d.Device;
            try
            {
                //check if we are connected to the desired device
                if (sd != null && sd.IsConnected)
                {
                    //set the container and path for use
                    StorageContainer container = sd.OpenContainer(StorageDeviceName);
                    path = Path.Combine(container.Path, filename);
                    // The container is handed out open. The caller owns it and must pass it to
                    // StorageDeviceClose to dispose it.
                    o = container;
                }
            }
            catch
            {
            }
            return path;
        }
        //closes the storage device after access
        public static void StorageDeviceClose(object o)
        {
            // Anything other than a StorageContainer throws here. A null passes the cast and then
            // fails on Dispose.
            StorageContainer container = (StorageContainer)o;
            container.Dispose();
        }

		// Gets the storage device assigned.
		public StorageDevice Device { get; private set; }

		// Gets the player associated with this storage device.
		public PlayerIndex? Player { get; private set; }

		// Gets or sets the player to display the guide for.
		public PlayerIndex PlayerToPrompt { get; set; }

		// Gets or sets a value indicating the required amount of free space on the storage device
		// expressed in bytes.
		public int RequiredBytes { get; private set; }

		// Constructor ignoring signed in status.
		public StorageDeviceManager(Game game)
			: this(game, null, 0)
		{ }

		// Constructor assuming per player device selection.
		public StorageDeviceManager(Game game, PlayerIndex player)
			: this(game, player, 0)
		{ }

		// Constructor ignoring signed in status and specifying required bytes.
		public StorageDeviceManager(Game game, int requiredBytes)
			: this(game, null, requiredBytes)
		{ }
		
		// Constructor assuming per player device selection and
		// specifying the required bytes.
		public StorageDeviceManager(Game game, PlayerIndex player, int requiredBytes)
			: this(game, (PlayerIndex?)player, requiredBytes)
		{ }

		// Shared constructor.
		private StorageDeviceManager(Game game, PlayerIndex? player, int requiredBytes)
			: base(game)
		{
			Player = player;
			RequiredBytes = requiredBytes;
            // Default prompt player; Create overwrites it per slot.
            PlayerToPrompt = PlayerIndex.One;
        }

		// Called to prompt the user for device selection.
		public void PromptForDevice()
		{
			// Deferred to Update, which opens the selector only while the guide is hidden.
			showDeviceSelector = true;
		}


		// Monitors the state of the storage device and prompts for selection
		// of a new storage device if one becomes disconnected or if no storage
		// device was ever selected.
		public override void Update(GameTime gameTime)
		{
			// detect device disconnect
			if ((Device != null) && (!Device.IsConnected) && (wasDeviceConnected))
			{
				// Fires only on the connected-to-disconnected transition, because
				// wasDeviceConnected is refreshed at the end of every Update. The handler also
				// nulls Device, so it cannot repeat.
				FireDeviceDisconnectedEvent();
			}

			// At most one guide call per frame, in priority order: selector, reselect, disconnect,
			// forced reselect, forced disconnect. Prompt flags are cleared only in the callbacks,
			// so a prompt that throws is retried next frame.
			try
			{
				// make sure user isn't busy with the guide
				if (Guide.IsVisible == false)
				{
					// show device selector when device is requested
					if (showDeviceSelector)
					{
						// optionally display device list for user
						showDeviceSelector = false;

						// select per player device
						if (Player.HasValue)
						{
							// The flag was cleared before this call, so if it throws the selector
							// request is dropped, not retried.
							Guide.BeginShowStorageDeviceSelector(Player.Value, RequiredBytes, 0, deviceSelectorCallback, null);
						}
						else
						{
							Guide.BeginShowStorageDeviceSelector(RequiredBytes, 0, deviceSelectorCallback, null);
						}
					}
					// prompt user to reselect device if we have no device
					else if (promptToReSelectDevice)
					{
						// ask end user if device selection is required
						Guide.BeginShowMessageBox(
							(Player.HasValue ? Player.Value : PlayerToPrompt),
							"Reselect Storage Device?",
							StorageDeviceManager.ReselectStorageDeviceText,
							new string[] { "Yes. Select new device.", "No. Continue without device." },
							0,
							MessageBoxIcon.None,
							reselectPromptCallback,
							null);
					}

					// prompt user to reselect device if we had an active device
					// and it became disconnected
					else if (promptForDisconnect)
					{
						// ask end user if device selection is required
						Guide.BeginShowMessageBox(
							(Player.HasValue ? Player.Value : PlayerToPrompt),
							"Storage Device Disconnected",
							StorageDeviceManager.DisconnectReselectDeviceText,
							new string[] { "Yes. Select new device.", "No. Continue without device." },
							0,
							MessageBoxIcon.None,
							reselectPromptCallback,
							null);
					}
					
					else if(promptToForceReselect) {
						Guide.BeginShowMessageBox(
							(Player.HasValue ? Player.Value : PlayerToPrompt),
							"Reselect Storage Device",
							StorageDeviceManager.ForceReselectDeviceText,
							new string[] {"Ok"},
							0,
							MessageBoxIcon.None,
							forcePromptCallback,
							null);
					}

					else if(promptForDisconnectForced) {
						Guide.BeginShowMessageBox(
							(Player.HasValue ? Player.Value : PlayerToPrompt),
							"Storage Device Disconnected",
							StorageDeviceManager.ForceDisconnectReselectText,
							new string[] {"Ok"},
							0,
							MessageBoxIcon.None,
							forcePromptCallback,
							null);
					}
				}
			}
			catch (GamerServicesNotAvailableException ex)
			{
				Console.WriteLine(ex.Message);
			}
			catch (GuideAlreadyVisibleException ex)
			{
				Console.WriteLine(ex.Message);
			}

			// determine if we need to update our settings as to
			// the user selecting the guide
			wasDeviceConnected = ((Device != null) && (Device.IsConnected));
		}

		/// <summary>
		/// The box has only "Ok", so any dismissal leads to the selector. Runs asynchronously,
		/// hence the flags are cleared before ending the call.
		/// </summary>
		private void forcePromptCallback(IAsyncResult ar)
		{
			promptToForceReselect = false;
			promptForDisconnectForced = false;
			// allow the user to select a storage device
			Guide.EndShowMessageBox(ar);
			showDeviceSelector = true;
		}
		
		private void reselectPromptCallback(IAsyncResult ar)
		{
			promptForDisconnect = false;
			promptToReSelectDevice = false;
			int? result = Guide.EndShowMessageBox(ar);
			// Index 0 is the "Yes" button. A cancelled box returns null and leaves the selector
			// closed.
			showDeviceSelector = ((result.HasValue) && (result.Value == 0));
			promptEventArgs.PromptForDevice = showDeviceSelector;
		}

		private void deviceSelectorCallback(IAsyncResult ar)
		{
			// Null here means the user cancelled the selector.
			Device = Guide.EndShowStorageDeviceSelector(ar);

			if (Device != null)
			{
				HOF.HOFs.Start();     //success: (re)start HOF
			}
			else
			{
                eventArgs.EventResponse = StorageDeviceSelectorEventResponse.Prompt;
                // nothing to do but to wait for further user interaction
				eventArgs.EventResponse = StorageDeviceSelectorEventResponse.None;
				// The None response clears the pending prompts and the selector request, so
				// cancelling does not reopen the prompt loop.
				HandleEventArgResults();
			}
		}

		// Fires the device disconnected event to prompt the end user
		// to re-select a device.
		private void FireDeviceDisconnectedEvent()
		{
            eventArgs.EventResponse = StorageDeviceSelectorEventResponse.Prompt;
            PlayerIndex? activePlayer = Controller.ActivePlayerGet();
            // Only the manager of the currently active player asks again. The other managers just
            // drop their device silently.
            if (activePlayer == Player)
			{
				// fire device disconnect event
                eventArgs.EventResponse = StorageDeviceSelectorEventResponse.Prompt;
				HOF.HOFs.Start();     //try again: (re)start HOF
            }
            else
            {
                eventArgs.EventResponse = StorageDeviceSelectorEventResponse.None;
            }
			HandleEventArgResults();
		}

		/// <summary>
		/// Always clears Device first. For a Prompt or Force response, wasDeviceConnected picks the
		/// disconnect text over the never-selected text.
		/// </summary>
		private void HandleEventArgResults()
		{
			// clear device until we have something to work with
			Device = null;

			switch (eventArgs.EventResponse)
			{
				// prompt the user for reselection of device
				case StorageDeviceSelectorEventResponse.Prompt:
					if (wasDeviceConnected)
					{
						promptForDisconnect = true;
					}
					else
					{
						promptToReSelectDevice = true;
					}
					break;

				case StorageDeviceSelectorEventResponse.Force:
					if(wasDeviceConnected)
					{
						promptForDisconnectForced = true;
					}
					else
					{
						promptToForceReselect = true;
					}
					break;

				// handle final case which is either they don't want to assign
				// a new device at this time or they don't have a device to
				// assign.
				default:
					promptForDisconnect = false;
					promptForDisconnectForced = false;
					promptToForceReselect = false;
					showDeviceSelector = false;
					break;
			}
		}
	}

}
