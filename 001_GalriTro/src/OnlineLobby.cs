/*
 * Shows the Steam lobby screen: every member sees the lobby name and the members' avatars in
 * bordered slots, and the lobby leader also gets a two-row menu for privacy and player limit, plus
 * name editing. Callbacks registered in the constructor react to Steam events, and a lobby data
 * update whose "playerSelect" value is true moves every client to the menu screen. HandleInput
 * lets the leader change settings, open Steam's gamepad text box, or enter a keyboard mode that
 * builds the name in temporaryLobbyName until Enter or Escape. Draw renders in scaled and unscaled
 * passes, and avatar textures come from a cache that Dispose frees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GalriTro.Input;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;
using Steamworks;
using GalriTro.Tools;
using Microsoft.Xna.Framework.Input;

namespace GalriTro
{
	class OnlineLobby : IGameScreen, IDisposable
	{
		private readonly IGameScreenManager screenManager;
		
		/// <summary>
		/// The callback handles are kept in fields so they stay registered until Dispose.
		/// inputDismissed exists only for the leader, so its disposal is null-conditional.
		/// </summary>
		protected Callback<GamepadTextInputDismissed_t> inputDismissed;
		protected Callback<LobbyDataUpdate_t> lobbyUpdate;
		protected Callback<LobbyChatUpdate_t> lobbyChatUpdate;

		/// <summary>
		/// Selected row of the leader menu: 0 is privacy and 1 is player limit. Up and down wrap
		/// between the two, and the arrows are drawn at a y offset of selectedItem * 16.
		/// </summary>
		private int selectedItem;
		private bool editingName;
		/// <summary>
		/// Arrow nudge offsets. A left press sets index 0 to -1 and a right press sets index 1 to
		/// 1. Update decays them toward zero, and Draw scales them by 4 pixels, so the arrow jumps
		/// outward and settles.
		/// </summary>
		private float[] glide;

		/// <summary>
		/// Milliseconds gathered while editing. Every 500 ms it flips visibel, which makes the name
		/// blink between two opacities.
		/// </summary>
		private int blinkTimer;
		private bool visibel;

		/// <summary>
		/// Name being typed in keyboard edit mode. When it is non-empty, Draw shows it instead of
		/// the lobby name; it is null outside editing.
		/// </summary>
		private string temporaryLobbyName;
		/// <summary>
		/// Key-repeat clock in ms. speedUp cuts the repeat delay from 360 ms to 72 ms once a held
		/// key has repeated once.
		/// </summary>
		private float timer;
		private KeyboardState lastKeyboardState;
		/// <summary>
		/// Keys held on the previous edit frame. It starts as one Keys.None entry, so the first
		/// comparison treats every key as new.
		/// </summary>
		private Keys[] lastKeys;
		private bool speedUp;

		public OnlineLobby(IGameScreenManager screenManager, bool isLeader)
		{
			this.screenManager = screenManager;
			visibel = true;
			lastKeys = new Keys[1];
			lobbyUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyUpdated);
			lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
			glide = new float[2];

			// Only the leader listens for gamepad text results and manages the lobby. With no
			// valid lobby ID it creates a private lobby with 8 slots; otherwise it writes "False"
			// to "playerSelect", so a stale true flag cannot move members on.
			if (isLeader)
			{
				inputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnInputDismissed);

				if (!SteamLobby.ID.IsValid())
					SteamLobby.Create(ELobbyType.k_ELobbyTypePrivate, 8);
				else
					SteamMatchmaking.SetLobbyData(SteamLobby.ID, "playerSelect", false.ToString());
			}

			selectedItem = 0;
		}

		/// <summary>
		/// On any membership change, the leader resets the arrow offsets and re-creates the gamepad
		/// text callback. The old one is disposed first, so only one registration remains.
		/// </summary>
		private void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
		{
			if (SteamLobby.IsLeader)
			{
				glide = new float[2];
				inputDismissed?.Dispose();
				inputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnInputDismissed);
			}
		}

		/// <summary>
		/// Missing or empty "playerSelect" data counts as false. bool.Parse reads the
		/// "True"/"False" text written by bool.ToString, and a true value switches to MenuScreen.
		/// </summary>
		private void OnLobbyUpdated(LobbyDataUpdate_t pCallback)
		{
			if (pCallback.m_bSuccess == 1)
			{
				string playerSelectData = SteamMatchmaking.GetLobbyData(new CSteamID(pCallback.m_ulSteamIDLobby), "playerSelect");

				bool playerSelect = false;
				if (!string.IsNullOrEmpty(playerSelectData))
					playerSelect = bool.Parse(playerSelectData);

				if (playerSelect)
                    		{
                    			screenManager.ChangeScreen(new MenuScreen(screenManager, string.Empty, string.Empty, ""));
                    		}
			}
		}

		/// <summary>
		/// A submitted gamepad entry becomes the lobby name, after each character missing from the
		/// sprite font is replaced with '£'. Cancelled or empty input leaves the name unchanged.
		/// </summary>
		private void OnInputDismissed(GamepadTextInputDismissed_t pCallback)
		{
			if (pCallback.m_bSubmitted == true)
			{
				SteamUtils.GetEnteredGamepadTextInput(out string inputText, pCallback.m_unSubmittedText);
				if (!string.IsNullOrEmpty(inputText))
				{
					for (int i = 0; i < inputText.Length; i++)
					{
						if (Game1.SpriteFont.Characters.IndexOf(inputText[i]) == -1)
							inputText = inputText.Replace(inputText[i], '£');
					}
					SteamLobby.LobbyName = inputText;
				}
			}
		}

		/// <summary>
		/// Steps the player limit within 2..8 and wraps at the ends: increasing from 8 gives 2,
		/// decreasing from 2 gives 8, and 5 increased gives 6.
		/// </summary>
		private void SetLobbyLimit(bool increase)
		{
			if (increase)
			{
				if (SteamLobby.PlayerLimit == 8)
					SteamLobby.SetPlayerLimit(2);
				else
					SteamLobby.SetPlayerLimit(SteamLobby.PlayerLimit + 1);
			}
			else
			{
				if (SteamLobby.PlayerLimit == 2)
					SteamLobby.SetPlayerLimit(8);
				else
					SteamLobby.SetPlayerLimit(SteamLobby.PlayerLimit - 1);
			}
		}

		public void Initialize(Microsoft.Xna.Framework.Content.ContentManager contentManager)
		{
		}

		public void Pause()
		{
			IsPaused = true;
		}

		public void Resume()
		{
			IsPaused = false;
		}

		public bool IsPaused { get; private set; }

		/// <summary>
		/// Leader-only blink and glide decay come first. Each frame glide[i] shrinks by glide[i] *
		/// 0.1 * Delta, so with Delta 1 a -1 becomes -0.9, then -0.81. Particles are emitted and
		/// updated for every user.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if (SteamLobby.IsLeader)
			{
				if (editingName)
				{
					blinkTimer += gameTime.ElapsedGameTime.Milliseconds;
					if (blinkTimer >= 500)
					{
						visibel = !visibel;
						blinkTimer -= 500;
					}
				}
				for (int i = 0; i < glide.Length; i++)
				{
					if (glide[i] != 0)
						glide[i] -= (float)(glide[i] * 0.1f * Game1.Delta);
				}
			}

			// The particle start color quarters red and green and keeps blue: MainColor
			// (200,100,40) gives (50,25,40).
			ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y), new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B), Game1.MainColor, 0.05f, 2500, 0f, 5, 360, 0.05f, 0.25f, 1f, 2500, 1f, 0, 0.05f, "Particle", GalriTro.Tools.Particle.ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1f);

			ParticleSystem.Update(gameTime);
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			// The glow is drawn unscaled at the origin. The second batch applies the
			// Settings.Scale matrix, so every position based on ScreenSize below is in unscaled
			// units.
			spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, null);

			Sprite glow = SpriteManager.GetSprite("MenuGlow");
			spriteBatch.Draw(glow.Texture, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.9f);

			spriteBatch.End();

		    spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));
                    
                    ParticleSystem.Draw(spriteBatch, false);
                    
                    // The privacy and limit rows are centred at y -148 and -132 from the middle.
                    // These match the arrow rows at -148 + selectedItem * 16.
                    if (SteamLobby.IsLeader)
                    {
                    	spriteBatch.DrawString(Game1.SpriteFont, SteamLobby.PrivacySetting, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 148), Color.White, 0, Game1.SpriteFont.MeasureString(SteamLobby.PrivacySetting) / 2, 1, SpriteEffects.None, 1);

			var playerLimitText = "Max Players " + SteamLobby.PlayerLimit;
			spriteBatch.DrawString(Game1.SpriteFont, playerLimitText, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 132), Color.White, 0, Game1.SpriteFont.MeasureString(playerLimitText) / 2, 1, SpriteEffects.None, 1);

				Sprite sprite = SpriteManager.GetSprite("MenuButton");

				Vector2 hintButtonPos = new Vector2(Game1.ScreenSize.X - 16, Game1.ScreenSize.Y - 16);
				// The hint icon defaults to frame 0 of MenuButton. With input 0 connected, it uses
				// the Controls sheet frame for "menu_random". Its origin is the sprite's
				// bottom-right corner, so it sits 16 px from the screen corner.
				int buttonIndex = 0;
				if (Game1.Input[0].Connected)
				{
					sprite = SpriteManager.GetSprite("Controls");
					buttonIndex = Game1.Input[0].GetButtonIndex("menu_random");
				}

				spriteBatch.Draw(sprite.Texture, hintButtonPos, new Rectangle(buttonIndex * sprite.Width, 0, sprite.Width, sprite.Height), Color.White * 0.5f, 0f, new Vector2(sprite.Width, sprite.Height), 1, SpriteEffects.None, 1);
				spriteBatch.DrawString(Game1.SpriteFont, $"Edit Name", hintButtonPos - new Vector2(sprite.Width + 3, sprite.Height / 2), Color.White * 0.5f, 0, new Vector2(Game1.SpriteFont.MeasureString($"Edit Name").X, Game1.SpriteFont.MeasureString($"Edit Name").Y / 2), 1, SpriteEffects.None, 1);

				Sprite arrow = SpriteManager.GetSprite("ColorArrow");
				// Arrows sit 64 px either side of centre. Math.Min and Math.Max keep only outward
				// motion: the left arrow can only move left and the right arrow only right.
				spriteBatch.Draw(arrow.Texture, new Vector2((Game1.ScreenSize.X / 2) - 64 + Math.Min(glide[0] * 4, 0), (Game1.ScreenSize.Y / 2) - 148 + (selectedItem * 16)), null, Color.White, 0, arrow.Origin, 1, SpriteEffects.FlipHorizontally, 0.95f);

				spriteBatch.Draw(arrow.Texture, new Vector2((Game1.ScreenSize.X / 2) + 64 + Math.Max(glide[1] * 4f, 0) - 1, (Game1.ScreenSize.Y / 2) - 148 + (selectedItem * 16)), null, Color.White, 0, arrow.Origin, 1, SpriteEffects.None, 0.95f);

				spriteBatch.DrawString(Game1.SpriteFont, "Press [Select] to continue", new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y - 24), Color.White * 0.5f, 0, Game1.SpriteFont.MeasureString("Press [Select] to continue") / 2, 1, SpriteEffects.None, 1);
			}
			
			string name = SteamLobby.LobbyName;
			if (!string.IsNullOrEmpty(temporaryLobbyName))
				name = temporaryLobbyName;

			// Opacity: visibel false gives 0.75, visibel true while editing gives 0.25, otherwise
			// 1. While editing, the name therefore alternates 0.25/0.75 every 500 ms.
			spriteBatch.DrawString(Game1.SpriteFont, name, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 164), Color.White * (visibel ? editingName ? 0.25f : 1 : 0.75f), 0, Game1.SpriteFont.MeasureString(name) / 2, 1, SpriteEffects.None, 1);

			Sprite border = SpriteManager.GetSprite("LobbyBorder");
			// Members fill a grid 4 columns wide with 112 px spacing, starting 168 px left of
			// centre. Member 5, for example, is column 1, row 1: x = centre - 56, y = centre + 56.
			// Avatars are drawn in this pass only when the scale is at most 2.
			for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID); i++)
			{
				CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.ID, i);

				if (member.m_SteamID != 0)
				{
					if (Settings.Scale <= 2)
					{
						Texture2D avatar = GetImageAsTexture2D(SteamFriends.GetMediumFriendAvatar(member));
						if (avatar != null)
							spriteBatch.Draw(avatar, new Vector2(Game1.ScreenSize.X / 2 - 168 + ((i % 4) * 112), Game1.ScreenSize.Y / 2 - 56 + 112 * (float)Math.Floor(i / 4f)), null, Color.White, 0f, new Vector2(32, 32), 1, SpriteEffects.None, 1f);
					}

					// Border frame: 0 for another member, 1 for the local user, plus 2 for the
					// owner, so 3 is the local owner. The owner also gets a different tint.
					int index = 0;
					Color color = new Color(234, 61, 93);
					if (SteamUser.GetSteamID() == member)
						index = 1;
					if (member == SteamMatchmaking.GetLobbyOwner(SteamLobby.ID))
					{
						color = new Color(234, 87, 93);
						index += 2;
					}

					spriteBatch.Draw(border.Texture, new Vector2(Game1.ScreenSize.X / 2 - 168 + ((i % 4) * 112), Game1.ScreenSize.Y / 2 - 56 + 112 * (float)Math.Floor(i / 4f)), new Rectangle(border.Width * index, 0, border.Width, border.Height), color, 0f, border.Origin, 1, SpriteEffects.None, 0.9f);
				}
			}

			spriteBatch.End();

			// Above scale 2, large avatars get their own unscaled pass. Grid positions are
			// multiplied by Scale and centred on the display mode size, and drawn at 1 + (Scale -
			// 3) / 3, so Scale 3 draws at 1 and Scale 6 at 2.
			if (Settings.Scale > 2)
			{
				spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, null);

				Vector2 windowsSize = new Vector2(Game1.Graphics.GraphicsDevice.DisplayMode.Width, Game1.Graphics.GraphicsDevice.DisplayMode.Height);
				for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID); i++)
				{
					CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.ID, i);

					if (member.m_SteamID != 0)
					{
						Texture2D texture = GetImageAsTexture2D(SteamFriends.GetLargeFriendAvatar(member));

						if (texture != null)
						{
							spriteBatch.Draw(texture, new Vector2(windowsSize.X / 2 - (168 * Settings.Scale) + ((i % 4) * (112 * Settings.Scale)), windowsSize.Y / 2 - (56 * Settings.Scale) + (112 * Settings.Scale) * (float)Math.Floor(i / 4f)), null, Color.White, 0f, new Vector2(texture.Width / 2, texture.Height / 2), 1 + ((Settings.Scale - 3) / 3), SpriteEffects.None, 1f);
						}
					}
				}

				spriteBatch.End();
			}
		}

		/// <summary>
		/// Each input device is polled in turn. For the leader outside edit mode, "menu_custom"
		/// opens Steam's single-line text box, capped at 20 characters and pre-filled with the
		/// current name; the result arrives in OnInputDismissed.
		/// </summary>
		public void HandleInput(GameTime gameTime)
		{
			if (SteamLobby.IsLeader)
			{
				if (!editingName)
				{
					for (int i = 0; i < Game1.Input.Length; i++)
					{
						if (Game1.Input[i].ButtonStates["menu_custom"] == InputState.Pressed)
							SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, "Lobby name", 20, SteamLobby.LobbyName);

						if (Game1.Input[i].ButtonStates["menu_up"] == InputState.Pressed)
						{
							if (selectedItem > 0)
								selectedItem--;
							else
								selectedItem = 1;
						}
							
						if (Game1.Input[i].ButtonStates["menu_down"] == InputState.Pressed)
						{
							if (selectedItem < 1)
								selectedItem++;
							else
								selectedItem = 0;
						}

						if (!editingName)
						{
							// The BaseInput action flag is honoured only on the last device pass,
							// so it acts once per frame. It is cleared so the next screen does not
							// see it.
							if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Pressed || Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1)
							{
								screenManager.ChangeScreen(new ModeSelectScreen(screenManager));
								Game1.BaseInput.ActionButtonPressed = false;
							}
						}

						// Left and right change the setting on the selected row and kick the
						// matching arrow's glide.
						if (Game1.Input[i].ButtonStates["menu_left"] == InputState.Pressed)
						{
							if (selectedItem == 1)
								SetLobbyLimit(false);
							else if (selectedItem == 0)
								SteamLobby.SetPrivacyType(false);

							glide[0] = -1;
						}

						if (Game1.Input[i].ButtonStates["menu_right"] == InputState.Pressed)
						{
							if (selectedItem == 1)
								SetLobbyLimit(true);
							else if (selectedItem == 0)
								SteamLobby.SetPrivacyType(true);

							glide[1] = 1;
						}
					}
				}
				else
				{
					// Keyboard edit mode handles a new key at once and resets the repeat clock. A
					// held key repeats once timer passes 360 ms, then every 72 ms (360 * 0.2).
					// None and Tab are ignored.
					KeyboardState currentKeyboardState = Keyboard.GetState();
					Keys[] currentKeys = currentKeyboardState.GetPressedKeys();
					foreach (var currentKey in currentKeys)
					{
						if (currentKey == Keys.None)
							continue;
						
						if (currentKey == Keys.Tab)
							continue;

						if (lastKeys.Contains(currentKey))
						{
							if (timer > 360 * (speedUp ? 0.2f : 1))
							{
								HandleKey(gameTime, currentKey);
								timer = 0;
								speedUp = true;
							}

							timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
						}
						else if (!lastKeys.Contains(currentKey))
						{
							HandleKey(gameTime, currentKey);
							timer = 0;
							speedUp = false;
						}
					}
					
					// Stored so the next frame can tell fresh presses from held keys.
					lastKeyboardState = currentKeyboardState;
					lastKeys = currentKeys;

					// Enter commits a non-empty name, replacing characters missing from the font
					// with '£'. Enter and Escape both leave edit mode and clear the BaseInput
					// flags, so the same key press does not also select or go back.
					if (Keyboard.GetState().IsKeyDown(Keys.Enter))
					{
						if (!string.IsNullOrEmpty(temporaryLobbyName))
						{
							for (int i = 0; i < temporaryLobbyName.Length; i++)
							{
								if (Game1.SpriteFont.Characters.IndexOf(temporaryLobbyName[i]) == -1)
									temporaryLobbyName = temporaryLobbyName.Replace(temporaryLobbyName[i], '£');
							}
							SteamLobby.LobbyName = temporaryLobbyName;
						}
						
						temporaryLobbyName = null;
						editingName = false;
						visibel = true;

						Game1.BaseInput.ActionButtonPressed = false;
						Game1.BaseInput.BackButtonPressed = false;
					}

					if (Keyboard.GetState().IsKeyDown(Keys.Escape))
					{
						temporaryLobbyName = null;
						editingName = false;
						visibel = true;
						
						Game1.BaseInput.ActionButtonPressed = false;
						Game1.BaseInput.BackButtonPressed = false;
					}
				}

				// C enters edit mode and snapshots the keys already held. Without the snapshot, C
				// itself would be typed as a new press on the next frame. The typed name starts
				// from the current lobby name.
				if (Keyboard.GetState().IsKeyDown(Keys.C))
				{
					if (!editingName)
					{
						lastKeyboardState = Keyboard.GetState();
						lastKeys = lastKeyboardState.GetPressedKeys();
						temporaryLobbyName = SteamLobby.LobbyName;
						editingName = true;
						
						Game1.BaseInput.ActionButtonPressed = false;
						Game1.BaseInput.BackButtonPressed = false;
					}
				}
			}

			// Outside editing, any user's cancel, or the BaseInput back flag on the last device
			// pass, leaves the lobby. It then returns to a fully opaque main menu.
			if (!editingName)
			{
				for (int i = 0; i < Game1.Input.Length; i++)
				{
					if (Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || Game1.BaseInput.BackButtonPressed && i == Game1.Input.Length - 1)
					{
						SteamLobby.Leave();
						MainMenuScreen mainMenu = new MainMenuScreen(screenManager, false);
						mainMenu.alpha = 1;
						screenManager.ChangeScreen(mainMenu);
						Game1.BaseInput.BackButtonPressed = false;
					}
				}
			}
		}

		/// <summary>
		/// Turns a key into text through its enum name. Shift, or right Alt, or left Alt with left
		/// Control, remaps digit keys to symbols. Space appends, Back and Delete remove the last
		/// character, and names stop at 20 characters.
		/// </summary>
		private void HandleKey(GameTime gameTime, Keys currentKey)
		{
			string c = currentKey.ToString();

			if (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift))
			{
				switch (c)
				{
					case "D1":
						c = "!";
						break;

					case "D2":
						c = "\"";
						break;

					case "D3":
						c = "#";
						break;

					case "D5":
						c = "%";
						break;

					case "D6":
						c = "&";
						break;

					case "D7":
						c = "/";
						break;

					case "D8":
						c = "(";
						break;

					case "D9":
						c = ")";
						break;

					case "D0":
						c = "=";
						break;
				}
			}
			else if (Keyboard.GetState().IsKeyDown(Keys.LeftAlt) && Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightAlt))
			{
				switch (c)
				{
					case "D2":
						c = "@";
						break;

					case "D4":
						c = "$";
						break;

					case "D7":
						c = "{";
						break;

					case "D8":
						c = "[";
						break;

					case "D9":
						c = "]";
						break;

					case "D0":
						c = "}";
						break;
				}
			}

			// Strips enum prefixes: "NumPad5" becomes "5" and "D5" becomes "5". Only
			// single-character results are appended, lowercased unless Shift or Caps Lock is
			// active.
			if (c.Contains("NumPad"))
				c = c.Remove(0, 6);
			else if (c.Contains("D") && c.Length > 1)
				c = c.Remove(0, 1);
			if (currentKey == Keys.Space && temporaryLobbyName.Length < 20)
				temporaryLobbyName += " ";
			else if ((currentKey == Keys.Back || currentKey == Keys.Delete) && temporaryLobbyName.Length > 0)
				temporaryLobbyName = temporaryLobbyName.Remove(temporaryLobbyName.Length - 1);
			else if (c.Length == 1 && temporaryLobbyName.Length < 20)
			{
				if (!Keyboard.GetState().IsKeyDown(Keys.LeftShift) && !Keyboard.GetState().IsKeyDown(Keys.RightShift) && !Keyboard.GetState().CapsLock)
					temporaryLobbyName += c.ToLower();
				else
					temporaryLobbyName += c;
			}

			timer = (float)gameTime.TotalGameTime.TotalMilliseconds;
		}
		
		/// <summary>
		/// Avatar textures keyed by Steam image handle. This class owns them and disposes them in
		/// Dispose.
		/// </summary>
		private readonly Dictionary<int, Texture2D> avatars = new Dictionary<int, Texture2D>();

		/// <summary>
		/// Queries the image size, then reads width * height * 4 RGBA bytes into a Color texture; a
		/// 64x64 avatar needs 16384 bytes. On failure it returns null and caches nothing, so the
		/// next call retries.
		/// </summary>
		public Texture2D GetImageAsTexture2D(int iImage)
		{
			if (avatars.TryGetValue(iImage, out Texture2D ret))
				return ret;

			bool success;
			uint width, height;

			success = SteamUtils.GetImageSize(iImage, out width, out height);
			if (success)
			{
				byte[] image = new byte[width * height * 4];

				success = SteamUtils.GetImageRGBA(iImage, image, (int)(width * height * 4));

				if (success)
				{
					ret = new Texture2D(Game1.Graphics.GraphicsDevice, (int)width, (int)height, false, SurfaceFormat.Color);
					ret.SetData(image);
					avatars[iImage] = ret;
				}
			}

			return ret;
		}

#region IDisposable Support
		/// <summary>
		/// Unregisters the Steam callbacks and frees every cached avatar texture.
		/// </summary>
		public void Dispose()
		{
			lobbyChatUpdate.Dispose();
			lobbyUpdate.Dispose();
			inputDismissed?.Dispose();

			foreach (Texture2D avatar in avatars.Values)
				avatar.Dispose();
		}
#endregion
	}
}
