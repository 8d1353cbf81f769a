/*
 * Turns the state of four gamepads and their keyboards into per-player lists of new presses that
 * game code reads and consumes. Refresh polls each player, adds new button and key presses to the
 * current lists and, on a final refresh, presses held directions again so they repeat. Clear rolls
 * the current lists into the previous ones, so a press no query consumed stays readable for one
 * more cycle. Queries mark what they find as used and record which player it came from; Activate
 * then binds later queries to that player.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace SmackPack
{
	static class Controller
	{
		/// <summary>
		/// Every button Refresh tests on a gamepad, in the order new presses are appended to a
		/// player's list.
		/// </summary>
		static Buttons[] AllButtons = new Buttons[]
		{
			Buttons.A, Buttons.B, Buttons.Back, Buttons.BigButton,
			Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadUp,
			Buttons.LeftShoulder, Buttons.LeftStick, Buttons.LeftThumbstickDown,
			Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, Buttons.LeftThumbstickUp,
			Buttons.LeftTrigger, Buttons.RightShoulder, Buttons.RightStick,
			Buttons.RightThumbstickDown, Buttons.RightThumbstickLeft,
			Buttons.RightThumbstickRight, Buttons.RightThumbstickUp,
			Buttons.RightTrigger, Buttons.Start, Buttons.X, Buttons.Y
		};

		/// <summary>
		/// Direction inputs that may repeat while held; only these three lists are blocked by
		/// WaitForAllReleased.
		/// </summary>
		static List<Buttons> repetitionButtonsThumbstick = new List<Buttons>()
		{ Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight,
			Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown };

		static List<Buttons> repetitionButtonsDPad = new List<Buttons>()
		{ Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadUp, Buttons.DPadDown };

		static List<Keys> repetitionKeys = new List<Keys>()
		{ Keys.Left, Keys.Right, Keys.Up, Keys.Down };

		/// <summary>
		/// Used only when GetPressedButtonsQueue translates keys; IsButtonDown and the TrickButtons
		/// overload use their own switches, so editing this table does not change them.
		/// </summary>
		static Dictionary<Keys, Buttons> Key2Button = new Dictionary<Keys, Buttons>()
		{
			{ Keys.Escape, Buttons.Back },
			{ Keys.B, Buttons.B },
			{ Keys.Y, Buttons.Y },
			{ Keys.A, Buttons.A },
			{ Keys.X, Buttons.X },
			{ Keys.LeftShift, Buttons.LeftTrigger },
			{ Keys.LeftControl, Buttons.LeftShoulder },
			{ Keys.RightShift, Buttons.RightTrigger },
			{ Keys.RightControl, Buttons.RightShoulder },
			{ Keys.Left, Buttons.LeftThumbstickLeft },
			{ Keys.Right, Buttons.LeftThumbstickRight },
			{ Keys.Up, Buttons.LeftThumbstickUp },
			{ Keys.Down, Buttons.LeftThumbstickDown },
			{ Keys.W, Buttons.X },
			{ Keys.E, Buttons.B },
			{ Keys.S, Buttons.LeftTrigger },
			{ Keys.D, Buttons.RightTrigger }
		};

		/// <summary>
		/// Set by each Refresh: true only when no polled pad has a button down and no key is down.
		/// </summary>
		static bool allReleased = false;
		static bool anyPressed = false;
		static String gamerTag = "";
		/// <summary>
		/// While null, every query merges all four players; latestPlayer is the last player whose
		/// press a query found, and Activate promotes it.
		/// </summary>
		static PlayerIndex? activePlayer = null;
		static PlayerIndex? latestPlayer = null;

		/// <summary>
		/// Also false for a guitar-type pad, because Refresh ignores those.
		/// </summary>
		static bool[] gamepadConnected = new bool[4];

		/// <summary>
		/// Each array below holds one list per player, indexed 0 to 3. This one holds presses first
		/// seen since the last Clear.
		/// </summary>
		static List<Buttons>[] pressedButtons = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Presses that a query found this cycle; Clear keeps these out of pressedButtonsPrev.
		/// </summary>
		static List<Buttons>[] usedButtons = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Presses from the previous cycle that no query consumed, still reported as pressed.
		/// </summary>
		static List<Buttons>[] pressedButtonsPrev = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Presses consumed in the previous cycle; a held direction found here pauses one cycle
		/// before it starts repeating.
		/// </summary>
		static List<Buttons>[] usedButtonsPrev = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Presses that were taken into account and are still down; a held entry is not reported as
		/// new again unless it repeats.
		/// </summary>
		static List<Buttons>[] heldButtons = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Directions held when WaitForAllReleased ran; they are ignored until released.
		/// </summary>
		static List<Buttons>[] firstReleaseButtons = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		/// <summary>
		/// Directions that repeated this cycle; Clear moves them to repeatingButtonsPrev so they
		/// repeat again next cycle.
		/// </summary>
		static List<Buttons>[] repeatingButtons = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};
		static List<Buttons>[] repeatingButtonsPrev = new List<Buttons>[]
		{
			new List<Buttons>(), new List<Buttons>(), new List<Buttons>(), new List<Buttons>()
		};

		/// <summary>
		/// The key arrays mirror the button arrays one for one.
		/// </summary>
		static List<Keys>[] pressedKeys = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] usedKeys = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] pressedKeysPrev = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] usedKeysPrev = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] heldKeys = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] firstReleaseKeys = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] repeatingKeys = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};
		static List<Keys>[] repeatingKeysPrev = new List<Keys>[]
		{
			new List<Keys>(), new List<Keys>(), new List<Keys>(), new List<Keys>()
		};

		/// <summary>
		/// Left-stick thresholds per axis: at X = -0.5 LeftThumbstickLeft counts as down but does
		/// not repeat; at X = -0.7 it also repeats.
		/// </summary>
		public static float deadZoneActivity = 0.4f;
		public static float deadZoneRepetition = 0.6f;

		/// <summary>
		/// Signing in or out re-reads the gamertag if this is the active player, then re-checks
		/// storage.
		/// </summary>
		public static void OnSignedIn(PlayerIndex pi)
		{
			CheckStorageDeviceStatus(pi);
		}

		public static void OnSignedOut(PlayerIndex pi)
		{
			CheckStorageDeviceStatus(pi);
		}

		public static PlayerIndex? ActivePlayerGet()
		{
			return activePlayer;
		}

		/// <summary>
		/// Binds queries to whichever player's input a query last found; if no query found any, the
		/// active player stays unset.
		/// </summary>
		public static void Activate()
		{
			activePlayer = latestPlayer;

			if (activePlayer.HasValue)
				CheckStorageDeviceStatus(activePlayer.Value);
		}

		/// <summary>
		/// Only the active player's presence and gamertag are updated; any exception is swallowed,
		/// leaving gamerTag unchanged. The storage check runs in every case.
		/// </summary>
		private static void CheckStorageDeviceStatus(PlayerIndex pi)
		{
			if (pi == activePlayer && activePlayer.HasValue)
			{
				try
				{
					SignedInGamer sig = Gamer.SignedInGamers[activePlayer.Value];
					sig.Presence.PresenceMode = GamerPresenceMode.AtMenu;
					gamerTag = sig.Gamertag;
				}
				catch { }
			}

			StorageDeviceManager.CheckStorageDeviceStatus(true);
		}

		/// <summary>
		/// Returns queries to merging all four players.
		/// </summary>
		public static void Deactivate()
		{
			if (activePlayer.HasValue)
			{
				activePlayer = null;
				gamerTag = "";
			}
		}

		public static String GamerTagGet()
		{
			return gamerTag;
		}

		/// <summary>
		/// Snapshots each player's held directions into the first-release lists; Refresh skips
		/// those until they read as up, so a direction still held across a screen change does not
		/// act there.
		/// </summary>
		public static void WaitForAllReleased()
		{
			for (int playerIndex = 0; playerIndex < 4; playerIndex++)
			{
				firstReleaseKeys[playerIndex].Clear();
				foreach (Keys key in repetitionKeys)
				{
					if (heldKeys[playerIndex].Contains(key))
						firstReleaseKeys[playerIndex].Add(key);
				}

				firstReleaseButtons[playerIndex].Clear();
				foreach (Buttons button in repetitionButtonsThumbstick)
				{
					if (heldButtons[playerIndex].Contains(button))
						firstReleaseButtons[playerIndex].Add(button);
				}

				foreach (Buttons button in repetitionButtonsDPad)
				{
					if (heldButtons[playerIndex].Contains(button))
						firstReleaseButtons[playerIndex].Add(button);
				}
			}
		}

		/// <summary>
		/// Polls all four players. A direction that stays held is pressed again only when
		/// finalRefresh is true, which makes held directions repeat once per final refresh.
		/// </summary>
		public static void Refresh(bool finalRefresh)
		{
			allReleased = true;
			// A press is new only to the Refresh that first sees it, and in a frame the game step's
			// Refresh comes before the frame's own, so AnyPressed holds from one step to the next.
			if (finalRefresh)
				anyPressed = false;

			for (int playerIndex = 0; playerIndex < 4; playerIndex++)
			{
				PlayerIndex player = (PlayerIndex)playerIndex;
				GamePadState? gamepadState = null;
				Vector2 leftThumbstick = Vector2.Zero;
				KeyboardState? keyboardState = null;

				// A player's keyboard is read only when a non-guitar pad is connected at that
				// index, so such players' keys are never seen.
				GamePadState gs = GamePad.GetState(player);
				if (gs.IsConnected)
				{
					GamePadCapabilities gc = GamePad.GetCapabilities(player);

					if (gc.GamePadType != GamePadType.Guitar &&
						GamePad.GetCapabilities(player).GamePadType 
						!= GamePadType.AlternateGuitar)
					{
						gamepadState = GamePad.GetState(player);

						// The stick is read with independent-axis dead zones so a diagonal push
						// can register on each axis separately.
						GamePadState gsDeadZone =
							GamePad.GetState(player, GamePadDeadZone.IndependentAxes);
						leftThumbstick = gsDeadZone.ThumbSticks.Left;

						keyboardState = Keyboard.GetState(player);
					}
				}

				if (gamepadState == null)
					gamepadConnected[playerIndex] = false;
				else
					gamepadConnected[playerIndex] = gamepadState.Value.IsConnected;

				if (gamepadState != null)
				{
					foreach (Buttons button in AllButtons)
					{
						// Left-stick directions are judged against the two thresholds instead of
						// the pad's own button state.
						bool buttonThumbstick =
							button == Buttons.LeftThumbstickLeft ||
							button == Buttons.LeftThumbstickRight ||
							button == Buttons.LeftThumbstickUp ||
							button == Buttons.LeftThumbstickDown;

						bool isButtonDown = false;
						bool isButtonDownRepeating = false;

						if (buttonThumbstick)
						{
							switch(button)
							{
								case Buttons.LeftThumbstickLeft:
									isButtonDown = leftThumbstick.X < -deadZoneActivity;
									isButtonDownRepeating =
										leftThumbstick.X < -deadZoneRepetition;
									break;
								case Buttons.LeftThumbstickRight:
									isButtonDown = leftThumbstick.X > deadZoneActivity;
									isButtonDownRepeating =
										leftThumbstick.X > deadZoneRepetition;
									break;
								case Buttons.LeftThumbstickUp:
									isButtonDown = leftThumbstick.Y > deadZoneActivity;
									isButtonDownRepeating =
										leftThumbstick.Y > deadZoneRepetition;
									break;
								case Buttons.LeftThumbstickDown:
									isButtonDown = leftThumbstick.Y < -deadZoneActivity;
									isButtonDownRepeating =
										leftThumbstick.Y < -deadZoneRepetition;
									break;
							}
						}
						else
							isButtonDown = gamepadState.Value.IsButtonDown(button);

						if (isButtonDown)
						{
							allReleased = false;
							bool takeIntoAccount = false;

							// A press is new only when it is neither blocked nor already held.
							if (!firstReleaseButtons[playerIndex].Contains(button) &&
								!heldButtons[playerIndex].Contains(button))
							{
								takeIntoAccount = true;
							}
							else if (!firstReleaseButtons[playerIndex].Contains(button))
							{
								// && binds tighter than ||, so a stick direction takes part only
								// past deadZoneRepetition, while a D-pad direction always does.
								bool inRepetitionList =
									isButtonDownRepeating &&
									repetitionButtonsThumbstick.Contains(button) ||
									repetitionButtonsDPad.Contains(button);

								if (finalRefresh && inRepetitionList)
								{
									// It repeated last cycle, so it fires again and keeps
									// repeating.
									if (repeatingButtonsPrev[playerIndex].Contains(button))
									{
										repeatingButtons[playerIndex].Add(button);
										takeIntoAccount = true;
									}
									else if (usedButtonsPrev[playerIndex].Contains(button))
									{
										// It was consumed last cycle, so it waits out this one
										// marked as repeating and fires on the next.
										repeatingButtons[playerIndex].Add(button);
									}
									else
									{
										// Held but never consumed: it is reported again so it is
										// not lost.
										takeIntoAccount = true;
									}
								}
							}

							if (takeIntoAccount)
							{
								// anyPressed is raised only for an entry not already in this
								// cycle's list.
								if (!pressedButtons[playerIndex].Contains(button))
								{
									anyPressed = true;
									pressedButtons[playerIndex].Add(button);
								}

								if (!heldButtons[playerIndex].Contains(button))
									heldButtons[playerIndex].Add(button);
							}
						}
					}

					// A held entry is kept while the pad does not report it up; for stick
					// directions that is the pad's own reading, not deadZoneActivity, so a held
					// direction is dropped only when the pad itself says it is up.
					List<Buttons> currentHeldButtons = new List<Buttons>();
					foreach (Buttons button in heldButtons[playerIndex])
					{
						if (!gamepadState.Value.IsButtonUp(button))
							currentHeldButtons.Add(button);
					}
					heldButtons[playerIndex] = currentHeldButtons;

					// Dropping released entries is what unblocks a direction after
					// WaitForAllReleased.
					List<Buttons> currentFirstReleaseButtons = new List<Buttons>();
					foreach (Buttons button in firstReleaseButtons[playerIndex])
					{
						if (!gamepadState.Value.IsButtonUp(button))
							currentFirstReleaseButtons.Add(button);
					}
					firstReleaseButtons[playerIndex] = currentFirstReleaseButtons;

					// Of the presses also pending from last cycle, the last one found is moved to
					// the end of this cycle's list; only one entry is moved.
					Buttons? placeFirstInQueue = null;
					foreach (Buttons button in pressedButtons[playerIndex])
					{
						if (pressedButtonsPrev[playerIndex].Contains(button))
							placeFirstInQueue = button;
					}
					if (placeFirstInQueue != null)
					{
						pressedButtons[playerIndex].Remove(placeFirstInQueue.Value);
						pressedButtons[playerIndex].Add(placeFirstInQueue.Value);
					}
				}
				if (keyboardState != null)
				{
					KeyboardState ks = keyboardState.Value;

					// Every key down counts, even keys with no button mapping.
					Keys[] pressedKeyboardKeys = ks.GetPressedKeys();
					foreach (Keys key in pressedKeyboardKeys)
					{
						allReleased = false;
						bool takeIntoAccount = false;

						if (!firstReleaseKeys[playerIndex].Contains(key) &&
							!heldKeys[playerIndex].Contains(key))
						{
							takeIntoAccount = true;
						}
						else if (!firstReleaseKeys[playerIndex].Contains(key))
						{
							// Keys have no dead zone, so each arrow key may repeat.
							bool inRepetitionList = repetitionKeys.Contains(key);

							if (finalRefresh && inRepetitionList)
							{
								if (repeatingKeysPrev[playerIndex].Contains(key))
								{
									repeatingKeys[playerIndex].Add(key);
									takeIntoAccount = true;
								}
								else if (usedKeysPrev[playerIndex].Contains(key))
								{
									repeatingKeys[playerIndex].Add(key);
								}
								else
								{
									takeIntoAccount = true;
								}
							}
						}

						// Same rules as for buttons: a new key raises anyPressed, and a key taken
						// into account is added to the held list.
						if (takeIntoAccount)
						{
							if (!pressedKeys[playerIndex].Contains(key))
							{
								anyPressed = true;
								pressedKeys[playerIndex].Add(key);
							}

							if (!heldKeys[playerIndex].Contains(key))
								heldKeys[playerIndex].Add(key);
						}
					}

					// Released keys leave the held and blocked lists exactly as buttons do.
					List<Keys> currentHeldKeys = new List<Keys>();
					foreach (Keys key in heldKeys[playerIndex])
					{
						if (!ks.IsKeyUp(key))
							currentHeldKeys.Add(key);
					}
					heldKeys[playerIndex] = currentHeldKeys;

					List<Keys> currentFirstReleaseKeys = new List<Keys>();
					foreach (Keys key in firstReleaseKeys[playerIndex])
					{
						if (!ks.IsKeyUp(key))
							currentFirstReleaseKeys.Add(key);
					}
					firstReleaseKeys[playerIndex] = currentFirstReleaseKeys;

					// Same reordering as for buttons.
					Keys? placeFirstInQueue = null;
					foreach (Keys key in pressedKeys[playerIndex])
					{
						if (pressedKeysPrev[playerIndex].Contains(key))
							placeFirstInQueue = key;
					}
					if (placeFirstInQueue != null)
					{
						pressedKeys[playerIndex].Remove(placeFirstInQueue.Value);
						pressedKeys[playerIndex].Add(placeFirstInQueue.Value);
					}
				}
			}
		}

		/// <summary>
		/// Ends a cycle for each player: consumed presses go to the used-previous list, the rest
		/// stay pending one more cycle, and the current lists start empty.
		/// </summary>
		public static void Clear()
		{
			for (int playerIndex = 0; playerIndex < 4; playerIndex++)
			{
				pressedButtonsPrev[playerIndex].Clear();
				usedButtonsPrev[playerIndex].Clear();
				foreach (Buttons button in pressedButtons[playerIndex])
				{
					if (usedButtons[playerIndex].Contains(button))
					{
						usedButtons[playerIndex].Remove(button);
						usedButtonsPrev[playerIndex].Add(button);
					}
					else
						pressedButtonsPrev[playerIndex].Add(button);
				}
				pressedButtons[playerIndex].Clear();
				usedButtons[playerIndex].Clear();

				// The list is handed over, not copied, and a fresh list replaces it.
				repeatingButtonsPrev[playerIndex] = repeatingButtons[playerIndex];
				repeatingButtons[playerIndex] = new List<Buttons>();

				pressedKeysPrev[playerIndex].Clear();
				usedKeysPrev[playerIndex].Clear();
				foreach (Keys key in pressedKeys[playerIndex])
				{
					if (usedKeys[playerIndex].Contains(key))
					{
						usedKeys[playerIndex].Remove(key);
						usedKeysPrev[playerIndex].Add(key);
					}
					else
						pressedKeysPrev[playerIndex].Add(key);
				}
				pressedKeys[playerIndex].Clear();
				usedKeys[playerIndex].Clear();

				repeatingKeysPrev[playerIndex] = repeatingKeys[playerIndex];
				repeatingKeys[playerIndex] = new List<Keys>();
			}
		}

		/// <summary>
		/// A press counts whether new this cycle or still pending from the last. Finding it marks
		/// it used, so Clear will not keep it pending, and records the player.
		/// </summary>
		private static bool IsButtonPressed(PlayerIndex player, Buttons button)
		{
			bool isPressed =
				pressedButtons[(int)player].Contains(button) ||
				pressedButtonsPrev[(int)player].Contains(button);

			if (isPressed)
			{
				usedButtons[(int)player].Add(button);
				latestPlayer = player;
			}

			return isPressed;
		}

		/// <summary>
		/// Without an active player all four are queried with | so none is skipped; every player
		/// holding the button is marked used, and latestPlayer ends as the highest such index.
		/// </summary>
		private static bool IsButtonPressed(Buttons button)
		{
			if (!activePlayer.HasValue)
			{
				bool isPressed = false;
				for (int i = 0; i < 4; i++)
					isPressed |= IsButtonPressed((PlayerIndex)i, button);

				return isPressed;
			}
			
			return IsButtonPressed(activePlayer.Value, button);
		}

		private static bool IsKeyPressed(PlayerIndex player, Keys key)
		{
			bool isPressed =
				pressedKeys[(int)player].Contains(key) ||
				pressedKeysPrev[(int)player].Contains(key);

			if (isPressed)
			{
				usedKeys[(int)player].Add(key);
				latestPlayer = player;
			}

			return isPressed;
		}

		private static bool IsKeyPressed(Keys key)
		{
			if (!activePlayer.HasValue)
			{
				bool isPressed = false;
				for (int i = 0; i < 4; i++)
					isPressed |= IsKeyPressed((PlayerIndex)i, key);

				return isPressed;
			}
			
			return IsKeyPressed(activePlayer.Value, key);
		}

		/// <summary>
		/// Returns only this cycle's new keys and marks nothing used. Each player's list is
		/// inserted at the front, so player 3's keys come first.
		/// </summary>
		public static List<Keys> GetPressedKeys()
		{
			List<Keys> pressedKeysNow = new List<Keys>();

			if (!activePlayer.HasValue)
			{
				for (int i = 0; i < 4; i++)
					pressedKeysNow.InsertRange(0, pressedKeys[i]);
			}
			else
				pressedKeysNow.InsertRange(0, pressedKeys[(int)activePlayer.Value]);

			return pressedKeysNow;
		}

		/// <summary>
		/// Pending keys come before this cycle's keys.
		/// </summary>
		private static List<Keys> GetPressedKeysQueue(int playerIndex)
		{
			List<Keys> pressedKeysQueue = new List<Keys>();
			pressedKeysQueue.InsertRange(0, pressedKeys[playerIndex]);
			pressedKeysQueue.InsertRange(0, pressedKeysPrev[playerIndex]);

			return pressedKeysQueue;
		}

		/// <summary>
		/// As with GetPressedKeys, higher player indices end up first.
		/// </summary>
		private static List<Keys> GetPressedKeysQueue()
		{
			List<Keys> pressedKeysQueueNow = new List<Keys>();

			if (!activePlayer.HasValue)
			{
				for (int playerIndex = 0; playerIndex < 4; playerIndex++)
					pressedKeysQueueNow.InsertRange(0, GetPressedKeysQueue(playerIndex));
			}
			else
				pressedKeysQueueNow.InsertRange(0, GetPressedKeysQueue((int)activePlayer.Value));

			return pressedKeysQueueNow;
		}

		private static List<Buttons> GetPressedButtonsQueue(int playerIndex)
		{
			List<Buttons> pressedButtonsQueue = new List<Buttons>();
			pressedButtonsQueue.InsertRange(0, pressedButtons[playerIndex]);
			pressedButtonsQueue.InsertRange(0, pressedButtonsPrev[playerIndex]);

			return pressedButtonsQueue;
		}

		/// <summary>
		/// Lists buttons, then keys translated through Key2Button, each pending before new, without
		/// marking anything used; entries read only here stay pending into the next cycle.
		/// </summary>
		public static List<Buttons> GetPressedButtonsQueue()
		{
			List<Buttons> pressedButtonsQueueNow = new List<Buttons>();

			if (!activePlayer.HasValue)
			{
				for (int playerIndex = 0; playerIndex < 4; playerIndex++)
					pressedButtonsQueueNow.InsertRange(
						0, GetPressedButtonsQueue(playerIndex));
			}
			else
				pressedButtonsQueueNow.InsertRange(
						0, GetPressedButtonsQueue((int)activePlayer.Value));

			List<Keys> pressedKeysNow = GetPressedKeysQueue();
			foreach(Keys key in pressedKeysNow)
			{
				// A key with no mapping throws on lookup and is skipped.
				try { pressedButtonsQueueNow.Add(Key2Button[key]); }
				catch { }
			}

			return pressedButtonsQueueNow;
		}

		/// <summary>
		/// Reports connected while no player is active.
		/// </summary>
		public static bool IsConnected()
		{
			bool connected = true;

			if (!activePlayer.HasValue)
				connected = true;
			else
				connected = gamepadConnected[(int)activePlayer.Value];

			return connected;
		}

		public static bool AllReleased()
		{
			return allReleased;
		}

		/// <summary>
		/// Stays raised across refreshes until the next final refresh clears it.
		/// </summary>
		public static bool AnyPressed()
		{
			return anyPressed;
		}

		/// <summary>
		/// Combines the button with its keyboard key. Because || stops early, the key is neither
		/// checked nor marked used when the button already counts. Each arrow key serves both a
		/// stick direction and the matching D-pad direction.
		/// </summary>
		public static bool IsButtonDown(Buttons button)
		{
			bool isButtonPressed = false;
			switch (button)
			{
				case Buttons.Back:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Escape);
					break;
				case Buttons.B:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.B);
					break;
				case Buttons.Y:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Y);
					break;
				case Buttons.A:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.A);
					break;
				case Buttons.X:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.X);
					break;
				case Buttons.LeftTrigger:
					isButtonPressed =
						IsButtonPressed(button) || IsKeyPressed(Keys.LeftShift);
					break;
				case Buttons.LeftShoulder:
					isButtonPressed =
						IsButtonPressed(button) || IsKeyPressed(Keys.LeftControl);
					break;
				case Buttons.RightTrigger:
					isButtonPressed =
						IsButtonPressed(button) || IsKeyPressed(Keys.RightShift);
					break;
				case Buttons.RightShoulder:
					isButtonPressed =
						IsButtonPressed(button) || IsKeyPressed(Keys.RightControl);
					break;

				case Buttons.LeftThumbstickLeft:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Left);
					break;
				case Buttons.LeftThumbstickRight:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Right);
					break;
				case Buttons.LeftThumbstickUp:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Up);
					break;
				case Buttons.LeftThumbstickDown:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Down);
					break;

				case Buttons.DPadLeft:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Left);
					break;
				case Buttons.DPadRight:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Right);
					break;
				case Buttons.DPadUp:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Up);
					break;
				case Buttons.DPadDown:
					isButtonPressed = IsButtonPressed(button) || IsKeyPressed(Keys.Down);
					break;

				default:
					isButtonPressed = IsButtonPressed(button);
					break;
			}
			return isButtonPressed;
		}

		public enum TrickButtons
		{
			RotateLeft,
			RotateRight,
			RollLeft,
			RollRight
		}

		/// <summary>
		/// Trick actions use their own keys; key X serves RollLeft here and Buttons.X in the other
		/// overload.
		/// </summary>
		public static bool IsButtonDown(TrickButtons button)
		{
			bool isButtonPressed = false;
			switch (button)
			{
				case TrickButtons.RotateLeft:
					isButtonPressed = IsButtonPressed(Buttons.X) || IsKeyPressed(Keys.S);
					break;
				case TrickButtons.RotateRight:
					isButtonPressed = IsButtonPressed(Buttons.B) || IsKeyPressed(Keys.D);
					break;
				case TrickButtons.RollLeft:
					isButtonPressed =
						IsButtonPressed(Buttons.LeftTrigger) ||
						IsButtonPressed(Buttons.LeftShoulder) || IsKeyPressed(Keys.X);
					break;
				case TrickButtons.RollRight:
					isButtonPressed =
						IsButtonPressed(Buttons.RightTrigger) ||
						IsButtonPressed(Buttons.RightShoulder) || IsKeyPressed(Keys.C);
					break;
			}
			return isButtonPressed;
		}

		public static bool IsTrialMode()
		{
			return Guide.IsTrialMode;
		}

		/// <summary>
		/// Returns an empty string on success. Without a latest player, reading .Value throws, and
		/// that failure or any other from the guide yields the message.
		/// </summary>
		public static String ShowMarketplace()
		{
			String message = "";

			try { Guide.ShowMarketplace(latestPlayer.Value); }
			catch { message = "A signed in gamer profile is required to buy."; }

			return message;
		}
	}
}
