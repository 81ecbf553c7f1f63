// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: Steam Input (SteamController). No controller is a device here: nothing is connected, every
// handle is empty and every reading is empty; players use the keyboard (ControllerInput's keyboard path).
using System;

namespace Steamworks
{
    public struct ControllerHandle_t : IEquatable<ControllerHandle_t>
    {
        public ulong m_ControllerHandle;

        public static bool operator ==(ControllerHandle_t a, ControllerHandle_t b) => a.m_ControllerHandle == b.m_ControllerHandle;
        public static bool operator !=(ControllerHandle_t a, ControllerHandle_t b) => a.m_ControllerHandle != b.m_ControllerHandle;
        public bool Equals(ControllerHandle_t other) => m_ControllerHandle == other.m_ControllerHandle;
        public override bool Equals(object obj) => obj is ControllerHandle_t other && Equals(other);
        public override int GetHashCode() => m_ControllerHandle.GetHashCode();
    }

    public struct ControllerActionSetHandle_t
    {
        public ulong m_ControllerActionSetHandle;
    }

    public struct ControllerAnalogActionHandle_t
    {
    }

    public struct ControllerDigitalActionHandle_t
    {
    }

    public struct ControllerAnalogActionData_t
    {
        public byte bActive;
        public float x;
        public float y;
    }

    public struct ControllerDigitalActionData_t
    {
        public byte bState;
        public byte bActive;
    }

    /// <summary>The code names no member: GetInputTypeForHandle gives the default (0), "unknown".</summary>
    public enum ESteamInputType
    {
    }

    public enum ESteamControllerLEDFlag
    {
        k_ESteamControllerLEDFlag_SetColor = 0,
        k_ESteamControllerLEDFlag_RestoreUserDefault = 1,
    }

    /// <summary>Where a button sits on a pad. 0 is "no origin" (what an empty reading gives); each member has its own value.</summary>
    public enum EControllerActionOrigin
    {
        /// <summary>
        /// Values here follow name order, unlike Steamworks, where X is 3 rather than Back. A
        /// stored number therefore names a different button there.
        /// </summary>
        k_EControllerActionOrigin_A = 1,
        k_EControllerActionOrigin_B = 2,
        k_EControllerActionOrigin_Back = 3,
        k_EControllerActionOrigin_LeftBumper = 4,
        k_EControllerActionOrigin_PS4_Circle = 5,
        k_EControllerActionOrigin_PS4_LeftBumper = 6,
        k_EControllerActionOrigin_PS4_LeftTrigger_Click = 7,
        k_EControllerActionOrigin_PS4_LeftTrigger_Pull = 8,
        k_EControllerActionOrigin_PS4_Options = 9,
        k_EControllerActionOrigin_PS4_RightBumper = 10,
        k_EControllerActionOrigin_PS4_RightTrigger_Click = 11,
        k_EControllerActionOrigin_PS4_RightTrigger_Pull = 12,
        k_EControllerActionOrigin_PS4_Share = 13,
        k_EControllerActionOrigin_PS4_Square = 14,
        k_EControllerActionOrigin_PS4_Triangle = 15,
        k_EControllerActionOrigin_PS4_X = 16,
        k_EControllerActionOrigin_RightBumper = 17,
        k_EControllerActionOrigin_RightGrip = 18,
        k_EControllerActionOrigin_RightTrigger_Click = 19,
        k_EControllerActionOrigin_RightTrigger_Pull = 20,
        k_EControllerActionOrigin_Start = 21,
        k_EControllerActionOrigin_SteamV2_A = 22,
        k_EControllerActionOrigin_SteamV2_B = 23,
        k_EControllerActionOrigin_SteamV2_Back = 24,
        k_EControllerActionOrigin_SteamV2_LeftBumper = 25,
        k_EControllerActionOrigin_SteamV2_LeftBumper_Pressure = 26,
        k_EControllerActionOrigin_SteamV2_LeftGrip_Pressure = 27,
        k_EControllerActionOrigin_SteamV2_LeftGrip_Upper = 28,
        k_EControllerActionOrigin_SteamV2_LeftGrip_Upper_Pressure = 29,
        k_EControllerActionOrigin_SteamV2_LeftTrigger_Click = 30,
        k_EControllerActionOrigin_SteamV2_LeftTrigger_Pull = 31,
        k_EControllerActionOrigin_SteamV2_RightBumper = 32,
        k_EControllerActionOrigin_SteamV2_RightBumper_Pressure = 33,
        k_EControllerActionOrigin_SteamV2_RightGrip_Pressure = 34,
        k_EControllerActionOrigin_SteamV2_RightGrip_Upper = 35,
        k_EControllerActionOrigin_SteamV2_RightGrip_Upper_Pressure = 36,
        k_EControllerActionOrigin_SteamV2_RightTrigger_Click = 37,
        k_EControllerActionOrigin_SteamV2_RightTrigger_Pull = 38,
        k_EControllerActionOrigin_SteamV2_Start = 39,
        k_EControllerActionOrigin_SteamV2_X = 40,
        k_EControllerActionOrigin_SteamV2_Y = 41,
        k_EControllerActionOrigin_X = 42,
        k_EControllerActionOrigin_XBox360_A = 43,
        k_EControllerActionOrigin_XBox360_B = 44,
        k_EControllerActionOrigin_XBox360_Back = 45,
        k_EControllerActionOrigin_XBox360_LeftBumper = 46,
        k_EControllerActionOrigin_XBox360_LeftTrigger_Click = 47,
        k_EControllerActionOrigin_XBox360_LeftTrigger_Pull = 48,
        k_EControllerActionOrigin_XBox360_RightBumper = 49,
        k_EControllerActionOrigin_XBox360_RightTrigger_Click = 50,
        k_EControllerActionOrigin_XBox360_RightTrigger_Pull = 51,
        k_EControllerActionOrigin_XBox360_Start = 52,
        k_EControllerActionOrigin_XBox360_X = 53,
        k_EControllerActionOrigin_XBox360_Y = 54,
        k_EControllerActionOrigin_XBoxOne_A = 55,
        k_EControllerActionOrigin_XBoxOne_B = 56,
        k_EControllerActionOrigin_XBoxOne_LeftBumper = 57,
        k_EControllerActionOrigin_XBoxOne_LeftTrigger_Click = 58,
        k_EControllerActionOrigin_XBoxOne_LeftTrigger_Pull = 59,
        k_EControllerActionOrigin_XBoxOne_Menu = 60,
        k_EControllerActionOrigin_XBoxOne_RightBumper = 61,
        k_EControllerActionOrigin_XBoxOne_RightTrigger_Click = 62,
        k_EControllerActionOrigin_XBoxOne_RightTrigger_Pull = 63,
        k_EControllerActionOrigin_XBoxOne_View = 64,
        k_EControllerActionOrigin_XBoxOne_X = 65,
        k_EControllerActionOrigin_XBoxOne_Y = 66,
        k_EControllerActionOrigin_Y = 67,
    }

    public static class SteamController
    {
        /// <summary>
        /// Always true here, while Steamworks reports whether Steam Input could start.
        /// </summary>
        public static bool Init() => true;
        public static bool Shutdown() => true;

        /// <summary>
        /// Clears the buffer and reports zero controllers on every call, where Steamworks fills in
        /// one handle per connected pad.
        /// </summary>
        public static int GetConnectedControllers(ControllerHandle_t[] handlesOut)
        {
            if (handlesOut != null)
                Array.Clear(handlesOut);
            return 0;
        }

        /// <summary>
        /// Every name gives the zero handle here, where Steamworks looks the name up in the game's
        /// input configuration.
        /// </summary>
        public static ControllerActionSetHandle_t GetActionSetHandle(string pszActionSetName) => default;
        public static void ActivateActionSet(ControllerHandle_t controllerHandle, ControllerActionSetHandle_t actionSetHandle) { }
        public static ControllerDigitalActionHandle_t GetDigitalActionHandle(string pszActionName) => default;
        public static ControllerAnalogActionHandle_t GetAnalogActionHandle(string pszActionName) => default;
        /// <summary>
        /// Readings are all zero: bState and bActive are 0 and sticks rest at 0,0, so no action is
        /// ever active or pressed.
        /// </summary>
        public static ControllerDigitalActionData_t GetDigitalActionData(ControllerHandle_t controllerHandle, ControllerDigitalActionHandle_t digitalActionHandle) => default;
        public static ControllerAnalogActionData_t GetAnalogActionData(ControllerHandle_t controllerHandle, ControllerAnalogActionHandle_t analogActionHandle) => default;

        public static int GetDigitalActionOrigins(ControllerHandle_t controllerHandle, ControllerActionSetHandle_t actionSetHandle, ControllerDigitalActionHandle_t digitalActionHandle, EControllerActionOrigin[] originsOut)
        {
            if (originsOut != null)
                Array.Clear(originsOut);
            return 0;
        }

        public static ESteamInputType GetInputTypeForHandle(ControllerHandle_t controllerHandle) => default;
        /// <summary>
        /// Does nothing here, where Steamworks would rumble the pad.
        /// </summary>
        public static void TriggerVibration(ControllerHandle_t controllerHandle, ushort usLeftSpeed, ushort usRightSpeed) { }

        /// <summary>False: there is no pad whose light could be set.</summary>
        public static bool SetLEDColor(ControllerHandle_t controllerHandle, byte nColorR, byte nColorG, byte nColorB, uint nFlags) => false;

        /// <summary>False: there is no Steam overlay to show a binding panel in.</summary>
        public static bool ShowBindingPanel(ControllerHandle_t controllerHandle) => false;
    }
}
