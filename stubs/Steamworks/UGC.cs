// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: the workshop (SteamUGC). One folder an item under <shared>/workshop/<item id>/:
//   item.json           id, owner (persona name), title, description, tags, preview, content folder, size, time;
//   preview<.ext>       the preview file;  content-<n>/  the content, a copy of what SetItemContent named.
// Every item on this machine counts as subscribed and, once it has content, as installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public enum EUserUGCList
    {
        k_EUserUGCList_Published = 0,
        k_EUserUGCList_Subscribed = 6,
    }

    public enum EUGCMatchingUGCType
    {
        k_EUGCMatchingUGCType_Items = 0,
    }

    public enum EUserUGCListSortOrder
    {
        k_EUserUGCListSortOrder_LastUpdatedDesc = 1,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    public enum EItemState
    {
        k_EItemStateInstalled = 4,
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
    }

    public struct UGCQueryHandle_t
    {
        internal ulong value;
        internal UGCQueryHandle_t(ulong value) { this.value = value; }
    }

    public struct UGCUpdateHandle_t
    {
        internal ulong value;
        public UGCUpdateHandle_t(ulong value) { this.value = value; }
    }

    /// <summary>
    /// Only the id, title and file size are carried here; Steamworks.NET's struct also holds the
    /// description, tags, owner, result code and further fields, none of which code built on this
    /// stub can read.
    /// </summary>
    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
        public int m_nFileSize;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public uint m_unNumResultsReturned;
    }

    public struct DownloadItemResult_t
    {
        public PublishedFileId_t m_nPublishedFileId;
    }

    public static class SteamUGC
    {
        private const uint Subscribed = 1;
        private const int PerPage = 50;

        internal class ItemFile
        {
            public ulong Id { get; set; }
            public string Owner { get; set; } = "";
            public string Title { get; set; } = "";
            public string Description { get; set; } = "";
            public List<string> Tags { get; set; } = new List<string>();
            public string Preview { get; set; } = "";
            public string Content { get; set; } = "";
            public long Size { get; set; }
            public long Updated { get; set; }
        }

        private class Update
        {
            public ulong Item;
            public string Title, Description, Preview, Content;
            public List<string> Tags;
        }

        private static ulong lastHandle;
        private static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        private static readonly Dictionary<ulong, (AccountID_t account, EUserUGCList list, uint page)> queries = new Dictionary<ulong, (AccountID_t, EUserUGCList, uint)>();
        private static readonly Dictionary<ulong, List<ItemFile>> results = new Dictionary<ulong, List<ItemFile>>();

        private static string ItemDir(ulong id) => Path.Combine(Standin.Dir("workshop"), id.ToString());
        private static string ItemPath(ulong id) => Path.Combine(ItemDir(id), "item.json");
        private static ItemFile Item(ulong id) => id == 0 ? null : Standin.ReadJson<ItemFile>(ItemPath(id), out _);

        private static string ContentDir(ItemFile item) =>
            string.IsNullOrEmpty(item.Content) ? null : Path.Combine(ItemDir(item.Id), item.Content);

        private static bool Installed(ItemFile item)
        {
            string dir = ContentDir(item);
            try
            {
                return dir != null && Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The app id and file type are ignored, and the result never sets the legal-agreement
        /// flag, which Steam sets when the user has not accepted the workshop agreement.
        /// </summary>
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            ulong id;
            do
                id = (ulong)Random.Shared.NextInt64(1_000_000_000, 10_000_000_000);
            while (Directory.Exists(ItemDir(id)));
            try
            {
                Directory.CreateDirectory(ItemDir(id));
                Standin.WriteJson(ItemPath(id), new ItemFile { Id = id, Owner = Standin.Name, Updated = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return Standin.Post(new CreateItemResult_t { m_eResult = EResult.k_EResultInvalidParam });
            }
            return Standin.Post(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(id) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            ulong handle = ++lastHandle;
            updates[handle] = new Update { Item = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(handle);
        }

        private static bool Change(UGCUpdateHandle_t handle, Action<Update> change)
        {
            if (!updates.TryGetValue(handle.value, out var update))
                return false;
            change(update);
            return true;
        }

        /// <summary>
        /// No length limit is checked here, unlike Steam, which returns false for a title longer
        /// than its maximum.
        /// </summary>
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Change(handle, u => u.Title = pchTitle ?? "");
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Change(handle, u => u.Description = pchDescription ?? "");
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => Change(updateHandle, u => u.Tags = pTags?.ToList() ?? new List<string>());
        /// <summary>
        /// Steam takes a content folder; this stub also accepts a single file, which Apply copies
        /// into the item's content folder.
        /// </summary>
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Change(handle, u => u.Content = pszContentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Change(handle, u => u.Preview = pszPreviewFile);

        /// <summary>Copies the content (a file or a folder) and the preview into the item, then raises the result.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            // The change note is ignored here, while Steam keeps it with the item's change
            // history; the copy is also done before the result is posted, not uploaded in the
            // background.
            EResult result = EResult.k_EResultInvalidParam;
            if (updates.Remove(handle.value, out var update))
            {
                try
                {
                    if (Apply(update))
                        result = EResult.k_EResultOK;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Console.Error.WriteLine("Steam stand-in: workshop update failed: " + e.Message);
                }
            }
            return Standin.Post(new SubmitItemUpdateResult_t { m_eResult = result });
        }

        private static bool Apply(Update update)
        {
            var item = Item(update.Item);
            if (item == null || item.Owner != Standin.Name)
                return false;
            if (update.Content != null && !File.Exists(update.Content) && !Directory.Exists(update.Content))
                return false;
            if (update.Preview != null && !File.Exists(update.Preview))
                return false;
            string dir = ItemDir(item.Id);
            string oldContent = ContentDir(item);
            string oldPreview = string.IsNullOrEmpty(item.Preview) ? null : Path.Combine(dir, item.Preview);
            long stamp = DateTime.UtcNow.Ticks;

            if (update.Content != null)
            {
                item.Content = "content-" + stamp;
                string target = Path.Combine(dir, item.Content);
                Copy(update.Content, target);
                item.Size = new DirectoryInfo(target).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            if (update.Preview != null)
            {
                item.Preview = "preview-" + stamp + Path.GetExtension(update.Preview);
                File.Copy(update.Preview, Path.Combine(dir, item.Preview), true);
            }
            if (update.Title != null) item.Title = update.Title;
            if (update.Description != null) item.Description = update.Description;
            if (update.Tags != null) item.Tags = update.Tags;
            item.Updated = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Standin.WriteJson(ItemPath(item.Id), item);

            // Readers now see the new files; the old ones go.
            if (update.Content != null && oldContent != null)
                Standin.DeleteDirectory(oldContent);
            if (update.Preview != null && oldPreview != null)
            {
                try { File.Delete(oldPreview); } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
            return true;
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            if (File.Exists(source))
            {
                File.Copy(source, Path.Combine(target, Path.GetFileName(source)), true);
                return;
            }
            foreach (string path in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(target, Path.GetRelativePath(source, path));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(path, to, true);
            }
        }

        /// <summary>
        /// Matching type, sort order and app ids are ignored: results always come newest update
        /// first, and any list other than Published gives every item on this machine, while Steam
        /// honours the list and sort order asked for.
        /// </summary>
        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            ulong handle = ++lastHandle;
            queries[handle] = (unAccountID, eListType, unPage);
            return new UGCQueryHandle_t(handle);
        }

        /// <summary>Published: the items of the account's persona name; Subscribed: every item here. Newest first.</summary>
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            if (!queries.TryGetValue(handle.value, out var query))
                return Standin.Post(new SteamUGCQueryCompleted_t { m_handle = handle });
            var items = new List<ItemFile>();
            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(Standin.Dir("workshop"));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                dirs = new string[0];
            }
            foreach (string dir in dirs)
            {
                if (ulong.TryParse(Path.GetFileName(dir), out ulong id) && Item(id) is ItemFile item)
                    items.Add(item);
            }
            if (query.list == EUserUGCList.k_EUserUGCList_Published)
            {
                string owner = OwnerName(query.account);
                items = items.Where(i => owner != null && i.Owner == owner).ToList();
            }
            int page = (int)Math.Max(query.page, 1) - 1;
            var list = items.OrderByDescending(i => i.Updated).ThenByDescending(i => i.Id).Skip(page * PerPage).Take(PerPage).ToList();
            results[handle.value] = list;
            return Standin.Post(new SteamUGCQueryCompleted_t { m_handle = handle, m_unNumResultsReturned = (uint)list.Count });
        }

        private static string OwnerName(AccountID_t account)
        {
            ulong user = CSteamID.UserBase + account.value;
            return user == Standin.MyId ? Standin.Name : Standin.User(user)?.Name;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = new SteamUGCDetails_t { m_rgchTitle = "" };
            if (!results.TryGetValue(handle.value, out var list) || index >= list.Count)
                return false;
            var item = list[(int)index];
            pDetails.m_nPublishedFileId = new PublishedFileId_t(item.Id);
            pDetails.m_rgchTitle = item.Title ?? "";
            pDetails.m_nFileSize = (int)Math.Min(item.Size, int.MaxValue);
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            results.Remove(handle.value);
            return queries.Remove(handle.value);
        }

        /// <summary>Steam's flags: 1 subscribed (every item here), 4 installed (it has content).</summary>
        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            var item = Item(nPublishedFileID.m_PublishedFileId);
            if (item == null)
                return 0;
            return Subscribed | (Installed(item) ? (uint)EItemState.k_EItemStateInstalled : 0);
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = "";
            punTimeStamp = 0;
            var item = Item(nPublishedFileID.m_PublishedFileId);
            if (item == null || !Installed(item))
                return false;
            punSizeOnDisk = (ulong)item.Size;
            pchFolder = ContentDir(item);
            punTimeStamp = (uint)item.Updated;
            return true;
        }

        /// <summary>Items are on this machine already: raises DownloadItemResult_t for a known item.</summary>
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            if (Item(nPublishedFileID.m_PublishedFileId) == null)
                return false;
            // bHighPriority is ignored and the result is posted at once; this stub's
            // DownloadItemResult_t carries only the item id, without the app id and result code
            // that Steam fills in.
            Standin.Post(new DownloadItemResult_t { m_nPublishedFileId = nPublishedFileID });
            return true;
        }
    }
}
