/*
 * Loads the current user's subscribed Steam Workshop items into the shared static itemContent
 * list. GetSubscribedFiles sends a subscribed-items query whose result arrives in OnQueryResult.
 * That handler records each item and either reads its install location at once or starts a
 * download. OnDownloadResult later fills in the location when a download finishes.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using System.IO;
using GalriTro;

namespace GalriTro
{
    public class Workshop
    {
        public List<PublishedFileId_t> publishedItemList;

        private List<PublishedFileId_t> publishedItems;

        protected CallResult<SteamUGCQueryCompleted_t> UGCQueryCompleted = null;
        protected Callback<DownloadItemResult_t> DownloadResult = null;
        /// <summary>
        /// Static, so every Workshop shares one list, and each construction replaces it with an
        /// empty one.
        /// </summary>
        public static List<WorkshopItem> itemContent;

        public Workshop()
        {
            UGCQueryCompleted = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryResult);
            DownloadResult = Callback<DownloadItemResult_t>.Create(OnDownloadResult);

            publishedItemList = new List<PublishedFileId_t>();
            itemContent = new List<WorkshopItem>();
        }

        public void GetSubscribedFiles()
        {
            publishedItems = new List<PublishedFileId_t>();

            // Requests page 1 of the user's subscribed items for this app, most recently updated
            // first. Later pages are not requested.
            UGCQueryHandle_t query = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Subscribed, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, SteamUtils.GetAppID(), SteamUtils.GetAppID(), 1);

            SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(query);
            // Binds the call to OnQueryResult. publishedItems was reset just before, so the result
            // fills a fresh list.
            UGCQueryCompleted.Set(call);
        }

        private void OnQueryResult(SteamUGCQueryCompleted_t pCallback, bool failure)
        {
            for (uint i = 0; i < pCallback.m_unNumResultsReturned; i++)
            {
                SteamUGCDetails_t details;
                SteamUGC.GetQueryUGCResult(pCallback.m_handle, i, out details);

                publishedItems.Add(details.m_nPublishedFileId);

                // Check for mod download
                if ((SteamUGC.GetItemState(details.m_nPublishedFileId) & 4) == 4)
                {
                    SteamUGC.GetItemInstallInfo(details.m_nPublishedFileId, out _, out string path, 1024, out _);

                    if (!string.IsNullOrEmpty(path))
                    {
                        // A path ending in .bin is passed whole as the item's location. Otherwise
                        // the folder's first file is passed as the second argument, and a folder
                        // with no files adds no item.
                        if (path.EndsWith(".bin"))
                        {
                            WorkshopItem item = new WorkshopItem(path, string.Empty, details.m_nPublishedFileId.m_PublishedFileId);
                            item.UpdateItem();
                            item.name = details.m_rgchTitle;
                            itemContent.Add(item);
                        }
                        else
                        {
                            string[] files = Directory.GetFiles(path);
                            if (files.Length > 0)
                            {
                                WorkshopItem item = new WorkshopItem(path, files[0], details.m_nPublishedFileId.m_PublishedFileId);
                                item.UpdateItem();
                                item.name = details.m_rgchTitle;
                                itemContent.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    // Unpack details
                    WorkshopItem item = new WorkshopItem(string.Empty, string.Empty, details.m_nPublishedFileId.m_PublishedFileId);
                    // This placeholder holds only size and title until the download result
                    // supplies a path.
                    item.fileSize = (uint)details.m_nFileSize;
                    item.name = details.m_rgchTitle;
                    itemContent.Add(item);
                    SteamUGC.DownloadItem(details.m_nPublishedFileId, false);
                }
            }
            // The query handle is released only after every result has been read from it.
            SteamUGC.ReleaseQueryUGCRequest(pCallback.m_handle);
        }

        /// <summary>
        /// Runs for any finished download. An item not yet in the list gets a nameless entry so its
        /// path is still recorded.
        /// </summary>
        private void OnDownloadResult(DownloadItemResult_t pCallback)
        {
            WorkshopItem item = itemContent.Find(entry => entry.publishID == pCallback.m_nPublishedFileId.m_PublishedFileId);
            if (item == null)
            {
                item = new WorkshopItem(string.Empty, string.Empty, pCallback.m_nPublishedFileId.m_PublishedFileId);
                item.name = string.Empty;
                itemContent.Add(item);
            }
            SteamUGC.GetItemInstallInfo(pCallback.m_nPublishedFileId, out _, out string path, 1024, out _);

            if (!string.IsNullOrEmpty(path))
            {
                if (path.EndsWith(".bin"))
                {
                    item.folder = path;
                    item.UpdateItem();
                }
                else
                {
                    // Unlike the query path, here the folder's first file itself becomes
                    // item.folder.
                    string[] files = Directory.GetFiles(path);
                    if (files.Length > 0)
                    {
                        path = files[0];
                        item.folder = path;

                        item.UpdateItem();
                    }
                }
            }
        }
    }
}
