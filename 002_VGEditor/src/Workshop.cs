/*
 * Wraps Steam Workshop (UGC) calls so the editor can list the current user's published items, load
 * installed ones or start their download, and create or update Workshop items. The constructor
 * registers the Steam call-result and callback handlers. It also creates the static UpdateResult,
 * CreateItemResult and itemContent, so an instance must exist before any static method here is
 * used. GetPublishedFiles sends a query whose result reaches OnQueryResult, which fills
 * itemContent and asks Steam to download uninstalled items; each finished download reaches
 * OnDownloadResult, which loads the archive into the matching item. SaveToWorkshop stores the
 * item's fields in static state and creates an empty item, OnCreateItemResult fills and submits
 * it, and OnUpdateResult reports the outcome and removes the loading icon that SaveToWorkshop or
 * UpdatePackage put up.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using Microsoft.Xna.Framework;

namespace VGEditor
{
    class Workshop
    {
        /// <summary>
        /// Steam hands the outcome of each asynchronous call to the handler bound here.
        /// UpdateResult and CreateItemResult are static so the static UpdatePackage and
        /// SaveToWorkshop can bind their calls, but only the constructor creates them.
        /// </summary>
        protected CallResult<SteamUGCQueryCompleted_t> UGCQueryCompleted;
        /// <summary>
        /// Unlike the call results, this callback is not tied to one call, which is why
        /// OnDownloadResult looks the item up and ignores ids it does not know.
        /// </summary>
        protected Callback<DownloadItemResult_t> DownloadResult;
        protected static CallResult<SubmitItemUpdateResult_t> UpdateResult;
        protected static CallResult<CreateItemResult_t> CreateItemResult;
        
        public List<PublishedFileId_t> publishedItemList;
        private List<PublishedFileId_t> publishedItems;
        
        /// <summary>
        /// Shared list handed out by getContent. It is created only in the constructor, so each
        /// query appends to whatever earlier queries added.
        /// </summary>
        private static List<WorkshopItem> itemContent;
        
        public Workshop()
        {
            UGCQueryCompleted = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryResult);
			DownloadResult = Callback<DownloadItemResult_t>.Create(OnDownloadResult);
            UpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnUpdateResult);
            CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            publishedItemList = new List<PublishedFileId_t>();

            itemContent = new List<WorkshopItem>();
        }
        
        /// <summary>
        /// Returns the list itself, so callers see items that the Steam handlers append or fill in
        /// later.
        /// </summary>
        public static List<WorkshopItem> getContent()
        {
            return itemContent;
        }
        
        public void GetPublishedFiles()
        {
            // Reset on every query, unlike itemContent.
            publishedItems = new List<PublishedFileId_t>();

            // Asks for the first page of items the current user has published for this app, with
            // the most recently updated first.
            UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, SteamUtils.GetAppID(), SteamUtils.GetAppID(), 1);
            SteamAPICall_t api_call = SteamUGC.SendQueryUGCRequest(queryHandle);
            // Binding the call routes its completion to OnQueryResult.
            UGCQueryCompleted.Set(api_call);
        }

        /// <summary>
        /// Runs when the query completes. Items already installed are read from disk at once. Every
        /// other item gets a placeholder carrying only its size and title, and a download is
        /// requested; its completion reaches OnDownloadResult, which fills in the textures and
        /// level data.
        /// </summary>
        private void OnQueryResult(SteamUGCQueryCompleted_t pCallback, bool failure)
        {
            for (uint i = 0; i < pCallback.m_unNumResultsReturned; i++)
            {
                SteamUGCDetails_t pDetails;
                SteamUGC.GetQueryUGCResult(pCallback.m_handle, i, out pDetails);

                publishedItems.Add(pDetails.m_nPublishedFileId);
                
                // Only the Installed bit of the state flags is tested.
                if ((SteamUGC.GetItemState(pDetails.m_nPublishedFileId) & (uint)EItemState.k_EItemStateInstalled) == (uint)EItemState.k_EItemStateInstalled)
                {
                    ulong punSizeOnDisk;
                    string pchFolder;
                    uint punTimeStamp;
                    // 1024 is the size of the buffer Steam may write the folder path into.
                    SteamUGC.GetItemInstallInfo(pDetails.m_nPublishedFileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);

                    if (!string.IsNullOrEmpty(pchFolder))
                    {
                        // Only the first file of the install folder is used. GetFiles returns full
                        // paths and Path.Combine keeps a rooted second argument, so UpdateItem
                        // opens files[0] directly.
                        string[] files = System.IO.Directory.GetFiles(pchFolder);

                        if (files.Length > 0)
                        {
                            WorkshopItem item = new WorkshopItem(pchFolder, files[0], pDetails.m_nPublishedFileId.m_PublishedFileId);
                            item.UpdateItem();
                            // The title is set after UpdateItem, which reads the archive but does
                            // not touch name.
                            item.name = pDetails.m_rgchTitle;
                            itemContent.Add(item);
                        }
                    }
                } else {
                    // An empty folder and file name mark a placeholder. OnDownloadResult later
                    // puts the archive path in folder, and combining it with the empty file name
                    // leaves that path unchanged.
                    WorkshopItem item = new WorkshopItem(string.Empty, string.Empty, pDetails.m_nPublishedFileId.m_PublishedFileId);
                    item.fileSize = (uint)pDetails.m_nFileSize;
                    item.name = pDetails.m_rgchTitle;

                    itemContent.Add(item);

                    // false means the download is requested without high priority.
                    SteamUGC.DownloadItem(pDetails.m_nPublishedFileId, false);
                }
            }

            // The handle is released only after every result has been read from it.
            SteamUGC.ReleaseQueryUGCRequest(pCallback.m_handle);
        }

        private void OnDownloadResult(DownloadItemResult_t pCallback)
        {
            // Takes the first item whose publish id matches the finished download; downloads of
            // items not in itemContent are ignored.
            WorkshopItem item = itemContent.Find((WorkshopItem i) => { return i.publishID == pCallback.m_nPublishedFileId.m_PublishedFileId; });
            if (item == null)
                return;
            ulong punSizeOnDisk;
            string pchFolder;
            uint punTimeStamp;
            SteamUGC.GetItemInstallInfo(pCallback.m_nPublishedFileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);

            if (!string.IsNullOrEmpty(pchFolder))
            {
                // A path that already ends in .bin is treated as the archive itself; otherwise the
                // first file in the reported folder is taken as the archive.
                if (pchFolder.EndsWith(".bin"))
                {
                    item.folder = pchFolder;
                    item.UpdateItem();
                }
                else
                {
                    string[] files = System.IO.Directory.GetFiles(pchFolder);

                    if (files.Length > 0)
                    {
                        pchFolder = files[0];
                        item.folder = pchFolder;
                        item.UpdateItem();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the outcome of a submitted update in a centred warning box. The legal-agreement
        /// notice is checked only when the submit succeeded.
        /// </summary>
        private void OnUpdateResult(SubmitItemUpdateResult_t pCallback, bool failure)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
                {
                    // The box is centred in scaled coordinates and made 8 wider than the text:
                    // with a 1280x720 back buffer, Scale 2 and text 200 wide, it is placed at x
                    // 320-104=216, y 180-32=148, size 208x64.
                    Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("You haven't accepted the workshops legal agreement!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("You haven't accepted the workshops legal agreement!").X + 8, 64), "You haven't accepted the workshops legal agreement!"));
                }
                else
                {
                    Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Workshop item updated!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Workshop item updated!").X + 8, 64), "Workshop item updated!"));
                }
            }
            else
            {
               Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Failed to upload workshop item!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Failed to upload workshop item!").X + 8, 64), "Failed to upload workshop item!"));
            }

            // preview.png is deleted from the working directory whatever the outcome.
            System.IO.File.Delete("preview.png");

            // Ends the wait that UpdatePackage or SaveToWorkshop started.
            Game1.LoadingIcon = null;
        }

        /// <summary>
        /// Submits new content, title and preview for an existing item, using fileName as the
        /// title. It needs a constructed Workshop for UpdateResult; OnUpdateResult reports the
        /// result and clears the loading icon set here.
        /// </summary>
        public static void UpdatePackage(PublishedFileId_t id, string fileName, string path, string previewName)
        {
            UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), id);
            SteamUGC.SetItemContent(updateHandle, path);
            SteamUGC.SetItemTitle(updateHandle, fileName);
            SteamUGC.SetItemPreview(updateHandle, previewName);

            // The empty string is the change note sent with the update.
            SteamAPICall_t api_call = SteamUGC.SubmitItemUpdate(updateHandle, string.Empty);
            UpdateResult.Set(api_call);

            Game1.LoadingIcon = new Loading(new Point(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale));
        }

        /// <summary>
        /// Second step of SaveToWorkshop. On success it fills the new item from the stored fields
        /// and submits it, leaving the loading icon for OnUpdateResult to clear.
        /// </summary>
        private void OnCreateItemResult(CreateItemResult_t pCallback, bool failure)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), pCallback.m_nPublishedFileId);
                SteamUGC.SetItemContent(updateHandle, filePath);
                SteamUGC.SetItemDescription(updateHandle, description);
                SteamUGC.SetItemPreview(updateHandle, previewPath);

                // Copies the stored array into a new list for the tags call.
                SteamUGC.SetItemTags(updateHandle, new List<string>(tags));
                SteamUGC.SetItemTitle(updateHandle, title);

                SteamAPICall_t api_call = SteamUGC.SubmitItemUpdate(updateHandle, string.Empty);
                UpdateResult.Set(api_call); 
            }
            else
            {
                // No update is submitted on failure, so the icon is cleared here instead.
                Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Failed to upload workshop item!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Failed to upload workshop item!").X + 8, 64), "Failed to upload workshop item!"));
                Game1.LoadingIcon = null;
            }
            // This is checked whatever the result, so a failed creation can show both this warning
            // and the failure box.
            if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
            {
                Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("You haven't accepted the workshops legal agreement!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("You haven't accepted the workshops legal agreement!").X + 8, 64), "You haven't accepted the workshops legal agreement!"));
            }
        }

        /// <summary>
        /// These hold the SaveToWorkshop arguments until OnCreateItemResult reads them; only one
        /// pending creation's fields are held at a time.
        /// </summary>
        private static string title;
        private static string description;
        private static string[] tags;
        private static string filePath;
        private static string previewPath;

        /// <summary>
        /// First step of publishing: asks Steam to create an empty community item. The fields are
        /// stored after the call is bound, and this order works because the result is delivered
        /// only when Steam callbacks are next dispatched.
        /// </summary>
        public static void SaveToWorkshop(string workshopTitle, string workshopDescription, string[] tags, string filePath, string previewPath)
        {
            SteamAPICall_t api_call = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            CreateItemResult.Set(api_call);

            title = workshopTitle;
            description = workshopDescription;
            Workshop.tags = tags;
            Workshop.filePath = filePath;
            Workshop.previewPath = previewPath;

            Game1.LoadingIcon = new Loading(new Point(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale));
        }
    }
}
