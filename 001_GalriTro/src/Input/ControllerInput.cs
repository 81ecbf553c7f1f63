/*
 * Reads one player's input each frame into axis values and a per-action InputState table. It uses
 * a Steam controller when one is connected at this player's slot, and the keyboard otherwise. The
 * constructor resolves the slot's keybinds and both Steam action-set handles, and SetActionSet
 * picks which of them GetData activates. GetData must run once per frame, because the Pressed and
 * Released phases last exactly one call. GetButtonIndex turns an action's controller binding into
 * a code shared across pad families, and VibrateController starts rumble that GetData stops once
 * its timer elapses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Collections.Generic;
using GalriTro.Tools;
using VSTime = GalriTro.Time;

namespace GalriTro.Input
{
    public class ControllerInput
    {
        protected ControllerAnalogActionHandle_t controllerAnalogHandle;
        /// <summary>
        /// Overwritten for each action inside the GetControllerData loop, so after a poll it holds
        /// only the last action's handle.
        /// </summary>
        protected ControllerDigitalActionHandle_t controllerDigitalHandle;
        /// <summary>
        /// Re-read from the connected-controller list on every GetData call; a zero
        /// m_ControllerHandle means no controller occupies this slot.
        /// </summary>
        public ControllerHandle_t handle;
        /// <summary>
        /// Handle from the previous GetData call, compared with the new one to catch the single
        /// frame on which a controller goes away.
        /// </summary>
        private ControllerHandle_t lastHandle;

        /// <summary>
        /// Latest poll results, overwritten on every controller read and not kept between frames in
        /// any other form.
        /// </summary>
        protected ControllerAnalogActionData_t analogData;
        protected ControllerDigitalActionData_t digitalData;

        /// <summary>
        /// Written only while a controller is read, so it keeps its last value after input falls
        /// back to the keyboard.
        /// </summary>
        public ESteamInputType InputType;
        public float XAxis;
        public float YAxis;

        /// <summary>
        /// Connected is rewritten on every frame a controller is present. Disconnected is raised
        /// only on the frame the handle drops to zero, and then keeps its value until a controller
        /// is seen again.
        /// </summary>
        public bool Connected;
        public bool Disconnected;
        public string ActionSet;
        /// <summary>
        /// Last colour passed to SetColor; ResetColor leaves this field unchanged.
        /// </summary>
        public Color color;

        private readonly Keybinds bindings;
        public byte ButtonIndex;
        /// <summary>
        /// One entry per keybind action name; the controller path looks up Steam digital actions by
        /// these same names, so each name must exist in both places.
        /// </summary>
        public Dictionary<string, InputState> ButtonStates;

        private ControllerActionSetHandle_t menuHandle;
        private ControllerActionSetHandle_t gameHandle;
        /// <summary>
        /// Holds its default value until SetActionSet receives one of the two known names. While it
        /// matches neither menuHandle nor gameHandle, GetControllerData applies no dead zone.
        /// </summary>
        private ControllerActionSetHandle_t currentSetHandle;

        private readonly byte index;
        /// <summary>
        /// Started by VibrateController and polled in GetData, which cuts the rumble once the timer
        /// reports Elapsed.
        /// </summary>
        private VSTime.Timer vibrateTimer;

        /// <summary>
        /// index selects both the keybinds entry and the controller slot, so player N always pairs
        /// the Nth keybinds with the Nth connected controller.
        /// </summary>
        public ControllerInput(byte index)
        {
            this.index = index;
            bindings = Settings.KeybindsArray[index];
            ButtonStates = new Dictionary<string, InputState>();
            // Every binding starts at IsReleased, so the first frame it is held reports Pressed.
            foreach (var action in bindings.Actions)
                ButtonStates.Add(action.Key, InputState.IsReleased);
            // Steam writes up to 16 handles into this array, and slots it does not fill stay zero.
            // An index of 16 or more throws on the next line.
            var handles = new ControllerHandle_t[16];
            SteamController.GetConnectedControllers(handles);
            handle = handles[index];
            // Both set handles are fetched once here; SetActionSet only switches between these
            // cached values.
            menuHandle = SteamController.GetActionSetHandle("MenuControls");
            gameHandle = SteamController.GetActionSetHandle("InGameControls");
            vibrateTimer = new VSTime.Timer(0);
            ResetColor();
        }

        /// <summary>
        /// Names other than the two listed leave the current set unchanged. The choice takes effect
        /// on the next GetData, which activates it.
        /// </summary>
        public void SetActionSet(string actionSet)
        {
            switch (actionSet)
            {
                case "MenuControls":
                    currentSetHandle = menuHandle;
                    break;
                case "InGameControls":
                    currentSetHandle = gameHandle;
                    break;
            }
        }

        /// <summary>
        /// gameScreen is copied into whichever flag a frame writes, so with gameScreen false a
        /// frame can only clear Connected and Disconnected, never raise them.
        /// </summary>
        public void GetData(bool gameScreen)
        {
            // The handle is looked up again every frame, so a controller plugged in or removed
            // between calls is picked up at once.
            var handles = new ControllerHandle_t[16];
            SteamController.GetConnectedControllers(handles);
            handle = handles[index];
            if (handle.m_ControllerHandle != 0)
            {
                // The chosen set is activated on every frame, so it also applies to a controller
                // that has only just taken this slot.
                SteamController.ActivateActionSet(handle, currentSetHandle);
                GetControllerData();
                Connected = gameScreen;
                Disconnected = false;
            }
            else
            {
                // Without a controller the keyboard feeds the same ButtonStates and axes, so
                // callers read both sources the same way.
                GetKeyboardData();
                // True only on the first frame after a nonzero handle; on later frames zero is
                // compared with zero.
                if (handle != lastHandle)
                {
                    Disconnected = gameScreen;
                    Connected = false;
                }
            }
            lastHandle = handle;
            // Rumble is stopped here rather than by a callback. It therefore lasts until the first
            // GetData after the interval, and only ends if GetData keeps being called.
            if (vibrateTimer.Elapsed)
            {
                SteamController.TriggerVibration(handle, 0, 0);
                vibrateTimer.Stop();
            }
        }

        /// <summary>
        /// Maps the first origin Steam reports for the action in the current set to a code shared
        /// across pad families. For example, A on a generic, Steam, Xbox 360 or Xbox One pad gives
        /// 1, and either pulling or clicking a right trigger gives 19.
        /// </summary>
        public byte GetButtonIndex(string action)
        {
            // Only origins[0] is read. When the action has no origin, the array keeps the enum's
            // zero value, None, which has no case and yields 22.
            EControllerActionOrigin[] origins = new EControllerActionOrigin[8];
            _ = SteamController.GetDigitalActionOrigins(handle, currentSetHandle, SteamController.GetDigitalActionHandle(action), origins);
            switch (origins[0])
            {
                case EControllerActionOrigin.k_EControllerActionOrigin_A:
                    return 1;
                case EControllerActionOrigin.k_EControllerActionOrigin_B:
                    return 0;
                case EControllerActionOrigin.k_EControllerActionOrigin_Back:
                    return 3;
                case EControllerActionOrigin.k_EControllerActionOrigin_LeftBumper:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_Circle:
                    return 9;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_LeftBumper:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_LeftTrigger_Click:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_LeftTrigger_Pull:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_Options:
                    return 10;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_RightBumper:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_RightTrigger_Click:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_RightTrigger_Pull:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_Share:
                    return 11;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_Square:
                    return 12;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_Triangle:
                    return 13;
                case EControllerActionOrigin.k_EControllerActionOrigin_PS4_X:
                    return 5;
                case EControllerActionOrigin.k_EControllerActionOrigin_RightBumper:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_RightGrip:
                    return 8;
                case EControllerActionOrigin.k_EControllerActionOrigin_RightTrigger_Click:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_RightTrigger_Pull:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_Start:
                    return 2;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_A:
                    return 1;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_B:
                    return 0;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_Back:
                    return 3;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftBumper:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftBumper_Pressure:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftGrip_Pressure:
                    return 7;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftGrip_Upper:
                    return 7;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftGrip_Upper_Pressure:
                    return 7;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftTrigger_Click:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_LeftTrigger_Pull:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightBumper:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightBumper_Pressure:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightGrip_Pressure:
                    return 8;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightGrip_Upper:
                    return 8;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightGrip_Upper_Pressure:
                    return 8;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightTrigger_Click:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_RightTrigger_Pull:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_Start:
                    return 2;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_X:
                    return 5;
                case EControllerActionOrigin.k_EControllerActionOrigin_SteamV2_Y:
                    return 6;
                case EControllerActionOrigin.k_EControllerActionOrigin_X:
                    return 5;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_A:
                    return 1;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_B:
                    return 0;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_Back:
                    return 3;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_LeftBumper:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_LeftTrigger_Click:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_LeftTrigger_Pull:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_RightBumper:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_RightTrigger_Click:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_RightTrigger_Pull:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_Start:
                    return 2;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_X:
                    return 5;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBox360_Y:
                    return 6;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_A:
                    return 1;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_B:
                    return 0;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_LeftBumper:
                    return 14;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_LeftTrigger_Click:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_LeftTrigger_Pull:
                    return 18;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_Menu:
                    return 21;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_RightBumper:
                    return 15;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_RightTrigger_Click:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_RightTrigger_Pull:
                    return 19;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_View:
                    return 20;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_X:
                    return 5;
                case EControllerActionOrigin.k_EControllerActionOrigin_XBoxOne_Y:
                    return 6;
                case EControllerActionOrigin.k_EControllerActionOrigin_Y:
                    return 6;
                // 22 covers an unbound action and every origin without a case, such as
                // k_EControllerActionOrigin_LeftGrip, although RightGrip has a case.
                default:
                    return 22;
            }
        }

        /// <summary>
        /// Reads the Move analog action and every keybind's digital action from the current
        /// controller. It is called only from GetData, after the handle is known to be nonzero.
        /// </summary>
        private void GetControllerData()
        {
            InputType = SteamController.GetInputTypeForHandle(handle);
            controllerAnalogHandle = SteamController.GetAnalogActionHandle("Move");
            analogData = SteamController.GetAnalogActionData(handle, controllerAnalogHandle);
            if (analogData.bActive == 1)
            {
                XAxis = analogData.x;
                // y is negated so a controller pushed up gives the same sign as the keyboard's
                // menu_up, which yields -1.
                YAxis = -analogData.y;
                // Dead zones apply per axis and depend on the active set: 0.2 in game, 0.3 in
                // menus. For example, x = 0.25 survives under InGameControls but becomes 0 under
                // MenuControls. Exactly 0.2 is kept in game because the bounds are strict.
                if (currentSetHandle.m_ControllerActionSetHandle == gameHandle.m_ControllerActionSetHandle)
                {
                    if (XAxis < 0.2 && XAxis > -0.2)
                        XAxis = 0;
                    if (YAxis < 0.2 && YAxis > -0.2)
                        YAxis = 0;
                }
                else if (currentSetHandle.m_ControllerActionSetHandle == menuHandle.m_ControllerActionSetHandle)
                {
                    if (XAxis < 0.3 && XAxis > -0.3)
                        XAxis = 0;
                    if (YAxis < 0.3 && YAxis > -0.3)
                        YAxis = 0;
                }
            }
            else
            {
                // An inactive Move action reads as no movement instead of keeping last frame's
                // axes.
                XAxis = 0;
                YAxis = 0;
            }
            foreach (var action in bindings.Actions)
            {
                controllerDigitalHandle = SteamController.GetDigitalActionHandle(action.Key);
                digitalData = SteamController.GetDigitalActionData(handle, controllerDigitalHandle);
                // Inactive actions are skipped, so their ButtonStates entries freeze at whatever
                // phase they had.
                if (digitalData.bActive == 1)
                {
                    // While held, IsReleased (the enum's zero) or Released becomes Pressed for one
                    // call, then IsPressed. IsPressed and Delay are left as they are.
                    if (digitalData.bState == 1)
                    {
                        if (ButtonStates[action.Key] == 0 || ButtonStates[action.Key] == InputState.Released)
                            ButtonStates[action.Key] = InputState.Pressed;
                        else if (ButtonStates[action.Key] == InputState.Pressed)
                            ButtonStates[action.Key] = InputState.IsPressed;
                    }
                    else if (digitalData.bState == 0)
                    {
                        // When up, Pressed or IsPressed becomes Released for one call, then
                        // IsReleased. Delay skips straight to IsReleased with no Released frame.
                        if (ButtonStates[action.Key] == InputState.IsPressed || ButtonStates[action.Key] == InputState.Pressed)
                            ButtonStates[action.Key] = InputState.Released;
                        else if (ButtonStates[action.Key] == InputState.Released)
                            ButtonStates[action.Key] = InputState.IsReleased;
                        else if (ButtonStates[action.Key] == InputState.Delay)
                            ButtonStates[action.Key] = InputState.IsReleased;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same phase rules as the controller path, with each action's Value used as
        /// the key. IsKeyUp is the complement of IsKeyDown, so one branch runs for every action on
        /// every call.
        /// </summary>
        private void GetKeyboardData()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            foreach (var action in bindings.Actions)
            {
                if (keyboardState.IsKeyDown(action.Value))
                {
                    if (ButtonStates[action.Key] == 0 || ButtonStates[action.Key] == InputState.Released)
                        ButtonStates[action.Key] = InputState.Pressed;
                    else if (ButtonStates[action.Key] == InputState.Pressed)
                        ButtonStates[action.Key] = InputState.IsPressed;
                }
                else if (keyboardState.IsKeyUp(action.Value))
                {
                    if (ButtonStates[action.Key] == InputState.IsPressed || ButtonStates[action.Key] == InputState.Pressed)
                        ButtonStates[action.Key] = InputState.Released;
                    else if (ButtonStates[action.Key] == InputState.Released)
                        ButtonStates[action.Key] = InputState.IsReleased;
                    else if (ButtonStates[action.Key] == InputState.Delay)
                        ButtonStates[action.Key] = InputState.IsReleased;
                }
            }
            // Opposite keys cancel: menu_left alone gives -1, and menu_left with menu_right gives
            // 0. The four menu action names must exist in the bindings, and the results are always
            // -1, 0 or 1 with no dead zone.
            XAxis = (keyboardState.IsKeyDown(bindings.Actions["menu_left"]) ? -1 : 0) + (keyboardState.IsKeyDown(bindings.Actions["menu_right"]) ? 1 : 0);
            YAxis = (keyboardState.IsKeyDown(bindings.Actions["menu_up"]) ? -1 : 0) + (keyboardState.IsKeyDown(bindings.Actions["menu_down"]) ? 1 : 0);
        }

        /// <summary>
        /// power scales both motors from ushort.MaxValue: 1 gives 65535, and 0.5 gives 32767
        /// because the cast truncates 32767.5. With Settings.Vibration off, nothing starts, not
        /// even the timer.
        /// </summary>
        public void VibrateController(int milliseconds, float power = 1)
        { 
            if (Settings.Vibration)
            {
                vibrateTimer.Interval = milliseconds;
                vibrateTimer.Start();
                SteamController.TriggerVibration(handle, (ushort)(ushort.MaxValue * power), (ushort)(ushort.MaxValue * power));
            }
        }

        /// <summary>
        /// Sends the colour's R, G and B to the LED of the controller currently at this slot and
        /// records the colour; alpha is not sent.
        /// </summary>
        public void SetColor(Color color)
        {
            _ = SteamController.SetLEDColor(handle, color.R, color.G, color.B, (uint)ESteamControllerLEDFlag.k_ESteamControllerLEDFlag_SetColor);
            this.color = color;
        }

        /// <summary>
        /// Called by the constructor. It uses the RestoreUserDefault flag rather than SetColor, so
        /// the LED returns to the user's setting.
        /// </summary>
        public void ResetColor()
        {
            _ = SteamController.SetLEDColor(handle, 255, 255, 255, (uint)ESteamControllerLEDFlag.k_ESteamControllerLEDFlag_RestoreUserDefault);
        }
    }
}
