// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: SteamUser (own id), SteamFriends (persona names from <shared>/users, avatars) and SteamUtils
// (app id, avatar images: plain single-colour squares of 64x64 and 184x184; no Big Picture, no gamepad keyboard).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EGamepadTextInputMode
    {
        k_EGamepadTextInputModeNormal = 0,
    }

    public enum EGamepadTextInputLineMode
    {
        k_EGamepadTextInputLineModeSingleLine = 0,
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(Standin.MyId);
    }

    public static class SteamFriends
    {
        private static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();

        /// <summary>The name a process recorded in the shared folder; "" when unknown.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            ulong id = steamIDFriend.m_SteamID;
            if (id == Standin.MyId)
                return Standin.Name ?? "";
            if (names.TryGetValue(id, out string name))
                return name;
            name = Standin.User(id)?.Name;
            if (name == null)
                return "";
            names[id] = name;
            return name;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) => SteamUtils.Avatar(steamIDFriend, 64);
        public static int GetLargeFriendAvatar(CSteamID steamIDFriend) => SteamUtils.Avatar(steamIDFriend, 184);
    }

    public static class SteamUtils
    {
        private static readonly List<(int size, byte r, byte g, byte b)> images = new List<(int, byte, byte, byte)>();
        private static readonly Dictionary<(ulong, int, string), int> avatars = new Dictionary<(ulong, int, string), int>();

        /// <summary>An image handle (1-based) for the user's avatar: one colour, from the persona name (or the id).</summary>
        internal static int Avatar(CSteamID user, int size)
        {
            string name = SteamFriends.GetFriendPersonaName(user);
            if (avatars.TryGetValue((user.m_SteamID, size, name), out int handle))
                return handle;
            uint hash = 2166136261;
            foreach (char c in name.Length > 0 ? name : user.m_SteamID.ToString())
                hash = (hash ^ c) * 16777619;
            images.Add((size, (byte)(64 + hash % 192), (byte)(64 + (hash >> 8) % 192), (byte)(64 + (hash >> 16) % 192)));
            handle = images.Count;
            avatars[(user.m_SteamID, size, name)] = handle;
            return handle;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = pnHeight = 0;
            if (iImage < 1 || iImage > images.Count)
                return false;
            pnWidth = pnHeight = (uint)images[iImage - 1].size;
            return true;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            if (iImage < 1 || iImage > images.Count || pubDest == null)
                return false;
            var image = images[iImage - 1];
            int length = image.size * image.size * 4;
            if (nDestBufferSize < length || pubDest.Length < length)
                return false;
            for (int i = 0; i < length; i += 4)
            {
                pubDest[i] = image.r;
                pubDest[i + 1] = image.g;
                pubDest[i + 2] = image.b;
                pubDest[i + 3] = 255;
            }
            return true;
        }

        /// <summary>From steam_appid.txt in the working directory, as with Steam; 0 without one.</summary>
        public static AppId_t GetAppID() => new AppId_t(Standin.AppId);

        public static bool IsSteamInBigPictureMode() => false;

        /// <summary>False: there is no gamepad keyboard here (GamepadTextInputDismissed_t never comes).</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) => false;

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = "";
            return false;
        }
    }
}
