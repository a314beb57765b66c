/*
 * Exports data from the running or a newly started Outlook session through its COM interop model
 * into plain text files. Listing methods walk every store's folder tree depth-first and write one
 * line per folder or per mail item. The per-mail methods reopen a mail by store and entry ID, then
 * write a metadata file, an HTML body file and attachment files into a target folder, named by a
 * caller-supplied index. Each public method first calls Init again if `_app` is null. The
 * namespace opened by Init is then shared by all of them.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AppFramework.Utils;
using Exception = System.Exception;
using Store = Microsoft.Office.Interop.Outlook.Store;

namespace OutlookConn
{
    public class OutlookApi
    {
        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only by Init. It is either the running Outlook instance or one this class created.
        /// </summary>
        private Application _app;
        /// <summary>
        /// The "MAPI" namespace of `_app`, which holds the stores and resolves folder, item and
        /// store IDs.
        /// </summary>
        private NameSpace _outlookNs;
        /// <summary>
        /// True only when Init found no running OUTLOOK process and created the application itself.
        /// </summary>
        public bool IsNewOutlookProcess { get; private set; }

        public OutlookApi()
        {
            Init();
        }

        private void Init()
        {
            // If any process named OUTLOOK is running, the code attaches to it through the running
            // object table instead of launching a second instance.
            var process = Process.GetProcessesByName("OUTLOOK");

            if (process.Any())
            {
                _app = Marshal.GetActiveObject("Outlook.Application") as Application;
                IsNewOutlookProcess = false;
            }
            else
            {
                _app = new Application();
                IsNewOutlookProcess = true;
            }

            // The later lookups (Stores, GetFolderFromID, GetItemFromID, GetStoreFromID) all go
            // through this namespace, so it must be set before any export runs.
            _outlookNs = _app.GetNamespace("MAPI");

            Logger.Info("Initialize outlook session");
        }

        public void ExportFolderList(string saveFolderPath, string saveFileName)
        {
            Logger.Info($"{saveFolderPath}\\{saveFileName}");

            if (_app == null)
            {
                Init();
            }

            var folderList = new List<string>();

            foreach (Store store in _outlookNs.Stores)
            {
                // The root folder itself is not listed. Only its descendants are written.
                var rootFolders = store.GetRootFolder().Folders;
                GetSubFolderList(store, rootFolders, folderList);
            }

            WriteStringList(saveFolderPath, saveFileName, folderList);
        }

        /// <summary>
        /// Appends one line per folder, depth-first with each parent before its children. Each line
        /// holds the EntryID, a fixed separator token and the folder's item count. If a folder
        /// throws, the error is logged and that folder's subtree is skipped. The loop then goes on
        /// with its siblings.
        /// </summary>
        private void GetSubFolderList(Store store, Folders folders, List<string> folderList)
        {
            foreach (Folder folder in folders)
            {
                try
                {
                    Logger.Info($"{folder.EntryID} / {folder.Items.Count}");

                    folderList.Add(string.Format("{0}[[0308]]{1}", folder.EntryID, folder.Items.Count));

                    if (folder.Folders != null && folder.Folders.Count > 0)
                    {
                        GetSubFolderList(store, folder.Folders, folderList);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
                finally
                {
                    // Releases the folder's COM reference on every path, including after an
                    // exception.
                    Marshal.ReleaseComObject(folder);
                }
            }
        }

        public void ExportMailList(string saveFolderPath, string saveFileName)
        {
            Logger.Info($"{saveFolderPath}\\{saveFileName}");

            if (_app == null)
            {
                Init();
            }

            var mailList = new List<string>();

            foreach (Store store in _outlookNs.Stores)
            {
                CollectSubFolders(store, mailList);
            }
            WriteStringList(saveFolderPath, saveFileName, mailList);
        }

        /// <summary>
        /// Pages through one folder's items. The first `offset` items are skipped and then up to
        /// `limit` items are taken. Outlook item indexes start at 1, so the loop begins at offset +
        /// 1. For example, offset 10 and limit 5 writes items 11 to 15. Each line is
        /// "StoreID#EntryID".
        /// </summary>
        public void ExportMailList(string saveFolderPath, string saveFileName, string folderId, long offset, long limit)
        {
            Logger.Info($"{saveFolderPath}\\{saveFileName}");
            Logger.Info($"Folder ID : {folderId}, Offset : {offset}, Limit : {limit}");

            if (_app == null)
            {
                Init();
            }

            var folder = _outlookNs.GetFolderFromID(folderId);
            var mailList = new List<string>();
            var exportCount = 0;

            for (var i = offset + 1; i < folder.Items.Count + 1; i++)
            {
                var item = folder.Items[i];
                if (i >= offset)
                {
                    mailList.Add(string.Format("{0}#{1}", folder.StoreID, item.EntryID));
                    exportCount++;

                    // The check comes after the increment, so the loop stops as soon as `limit`
                    // lines have been added.
                    if (exportCount == limit)
                    {
                        break;
                    }
                }
            }

            WriteStringList(saveFolderPath, saveFileName, mailList);
        }

        /// <summary>
        /// Lists every mail in one store as "StoreID#EntryID" lines. Errors anywhere in the store's
        /// tree are logged here so the remaining stores still run. The root, its folder collection
        /// and the store are released when it finishes.
        /// </summary>
        private void CollectSubFolders(Store store, List<string> mailList)
        {
            var root = store.GetRootFolder();
            var folders = root.Folders;

            Logger.Info("Store ID : " + store.StoreID);
            Logger.Info("RootFolder : " + root.FullFolderPath);
            try
            {
                CollectSubFolders(store, folders, mailList);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                Marshal.ReleaseComObject(root);
                Marshal.ReleaseComObject(folders);
                Marshal.ReleaseComObject(store);
            }
        }

        /// <summary>
        /// Recursive walk over a folder collection. Only items that are MailItem are listed, so
        /// other item types in a folder are skipped. An exception in one folder is logged, and that
        /// folder's remaining items and subfolders are skipped.
        /// </summary>
        private void CollectSubFolders(Store store, Folders folders, List<string> mailList)
        {
            foreach (Folder folder in folders)
            {
                try
                {
                    Logger.Info("FolderName : " + folder.Name);

                    foreach (var item in folder.Items)
                    {
                        if (item is MailItem)
                        {
                            var mailItem = item as MailItem;
                            mailList.Add(string.Format("{0}#{1}", store.StoreID, mailItem.EntryID));
                        }
                        // Each item's COM reference is released right after it is checked, whether
                        // or not it was a mail.
                        Marshal.ReleaseComObject(item);
                    }

                    if (folder.Folders != null && folder.Folders.Count > 0)
                    {
                        CollectSubFolders(store, folder.Folders, mailList);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(folder);
                }
            }
        }

        /// <summary>
        /// Reads lines of the form "index#storeId#mailId". For each one it writes the metadata
        /// file, then the body and all attachments. Reading stops at end of file or at the first
        /// blank or whitespace-only line. A malformed line or a failed export is logged, and the
        /// next line is handled.
        /// </summary>
        public void ExportMailMetaDataForList(string listFilePath, string saveFolderPath)
        {
            Logger.Info($"List file path : {listFilePath}, Save folder path : {saveFolderPath}");

            if (_app == null)
            {
                Init();
            }

            using (var reader = new StreamReader(listFilePath))
            {
                string line = null;
                while (!string.IsNullOrWhiteSpace(line = reader.ReadLine()))
                {
                    try
                    {
                        var splits = line.Split('#');
                        var index = Convert.ToInt32(splits[0]);
                        var storeId = splits[1];
                        var mailId = splits[2];
                        ExportMailMetaData(saveFolderPath, index, storeId, mailId);
                        ExportMailBody(saveFolderPath, index, storeId, mailId, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the mail by entry and store ID and builds its metadata. It then writes the
        /// metadata to a file named by `index` alone, with no extension.
        /// </summary>
        public void ExportMailMetaData(string saveFolderPath, int index, string storeId, string mailId)
        {
            Logger.Info($"{saveFolderPath}, storeId : {storeId}, mailId : {mailId}");

            if (_app == null)
            {
                Init();
            }

            MailItem mailItem = _outlookNs.GetItemFromID(mailId, storeId);
            // Stays "/" if the store or folder path cannot be resolved. The metadata is still
            // written in that case.
            var mailPath = "/";
            try
            {
                var store = _outlookNs.GetStoreFromID(storeId);
                var parentFolder = mailItem.Parent;
                // Gives "/StoreDisplayName/Root/Inbox/Sub" for a mail in a nested folder.
                mailPath = string.Format("/{0}/{1}", store.DisplayName, GetFolderPath(parentFolder));
            }
            catch 
            {
                // ignored
            }
            
            var metaData = new OutlookMetaData
            {
                Title = mailItem.Subject,
                Title2 = mailItem.Subject,
                MailId = mailItem.EntryID,
                BoxId = "",
                CreateTime = mailItem.ReceivedTime,
                AccessTime = mailItem.ReceivedTime,
                ModifyTime = mailItem.ReceivedTime,
                Sender = mailItem.SenderEmailAddress,
                Receiver = GetRecipients(mailItem.Recipients),
                Cc = mailItem.CC,
                MailPath = mailPath,
                AttachedFiles = GetAttachFileNames(mailItem)
            };

            WriteMailMetaData(saveFolderPath, Convert.ToString(index), metaData);
        }

        /// <summary>
        /// Builds a '/'-joined folder path by walking Parent links up until the parent is no longer
        /// a Folder. For example, Inbox under a root named "Mailbox" gives "Mailbox/Inbox".
        /// </summary>
        private string GetFolderPath(Folder folder)
        {
            var parentFolder = folder.Parent as Folder;
            if (parentFolder != null)
            {
                return string.Format("{0}/{1}", GetFolderPath(parentFolder), folder.Name);
            }
            else
            {
                return folder.Name;
            }
        }

        /// <summary>
        /// Joins each attachment as "Index.fileName", with '?' between entries. For example, two
        /// attachments give "1.a.pdf?2.b.png". It returns "" when there is no mail or no
        /// attachments.
        /// </summary>
        private string GetAttachFileNames(MailItem mailItem)
        {
            if (mailItem == null || mailItem.Attachments == null || mailItem.Attachments.Count == 0)
            {
                return "";
            }

            var names = "";
            foreach (Attachment attach in mailItem.Attachments)
            {
                if( string.IsNullOrEmpty(names))
                {
                    names = string.Format("{0}.{1}", attach.Index, GetAttachmentFileName(attach.FileName));
                }
                else
                {
                    names += string.Format("?{0}.{1}", attach.Index, GetAttachmentFileName(attach.FileName));
                }
            }
            return names;
        }


        /// <summary>
        /// The body file is "index.txt" and holds the HTML body. Attachments are saved only when
        /// `exportAttachments` is true.
        /// </summary>
        public void ExportMailBody(string saveFolderPath, int index, string storeId, string mailId, bool exportAttachments = false)
        {
            Logger.Info($"{saveFolderPath}, storeId : {storeId}, mailId : {mailId}");

            if (_app == null)
            {
                Init();
            }

            MailItem mailItem = _outlookNs.GetItemFromID(mailId, storeId);
            WriteMailBody(saveFolderPath, index, mailItem.HTMLBody);

            if (exportAttachments)
            {
                ExportAttachFiles(mailItem, saveFolderPath, index);
            }
        }

        /// <summary>
        /// Saves a single attachment. The path uses the same "index.attachIndex.fileName" pattern
        /// as ExportAttachFiles, so either method produces the same file for a given attachment.
        /// </summary>
        public void ExportAttachmentFile(string saveFolderPath, int index, string storeId, string mailId, int attachFileIndex)
        {
            Logger.Info($"{saveFolderPath}, storeId : {storeId}, mailId : {mailId}, attachFileIndex : {attachFileIndex}");

            if (_app == null)
            {
                Init();
            }

            MailItem mailItem = _outlookNs.GetItemFromID(mailId, storeId);
            var attach = mailItem.Attachments[attachFileIndex];
            string outputFilePath = string.Format("{0}\\{1}.{2}.{3}", saveFolderPath, index, attachFileIndex, GetAttachmentFileName(attach.FileName));
            attach.SaveAsFile(outputFilePath);
        }

        /// <summary>
        /// Keeps only the part after the last '\\', '/' or ':'. For example, "C:\\tmp\\x.doc" gives
        /// "x.doc". With no separator, LastIndexOfAny returns -1, so start is 0 and the whole name
        /// is kept. Null or empty input is returned unchanged.
        /// </summary>
        private static string GetAttachmentFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            var start = fileName.LastIndexOfAny(new[] { '\\', '/', ':' }) + 1;
            return fileName.Substring(start);
        }
        private void ExportAttachFiles(MailItem mailItem, string saveFolderPath, int index)
        {
            Logger.Info($"{saveFolderPath}, mailId : {mailItem.EntryID}");

            foreach (Attachment attach in mailItem.Attachments)
            {
                int attachmentIndex = attach.Index;
                string fileName = GetAttachmentFileName(attach.FileName);
                string outputFilePath = string.Format("{0}\\{1}.{2}.{3}", saveFolderPath, index, attachmentIndex, fileName);
                attach.SaveAsFile(outputFilePath);
            }
        }

        /// <summary>
        /// Creates the target folder if needed, then writes one line per entry. Any existing file
        /// of that name is replaced.
        /// </summary>
        private void WriteStringList(string saveFolderPath, string saveFileName, IEnumerable<string> stringList)
        {
            FolderUtil.CreateFolderIfNotExist(saveFolderPath);

            string outputFilePath = string.Format("{0}\\{1}", saveFolderPath, saveFileName);
            File.WriteAllLines(outputFilePath, stringList);
        }

        /// <summary>
        /// Writes twelve newline-separated fields in this order: title, create, modify and access
        /// times, mail ID, box ID, second title, sender, receivers, CC, path, attachments. Newlines
        /// are removed from the string fields so each stays on its own line and the field positions
        /// hold. The attachment field is written as is.
        /// </summary>
        private void WriteMailMetaData(string saveFolderPath, string saveFileName, OutlookMetaData outlookMetaData)
        {
            string body = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}\n{10}\n{11}",
                                        !string.IsNullOrEmpty(outlookMetaData.Title) ? outlookMetaData.Title.Replace("\n", "") : "",
                                        DateUtil.DateTimeToLong(outlookMetaData.CreateTime),
                                        DateUtil.DateTimeToLong(outlookMetaData.ModifyTime),
                                        DateUtil.DateTimeToLong(outlookMetaData.AccessTime),
                                        !string.IsNullOrEmpty(outlookMetaData.MailId) ? outlookMetaData.MailId.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.BoxId) ? outlookMetaData.BoxId.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.Title2) ? outlookMetaData.Title2.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.Sender) ? outlookMetaData.Sender.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.Receiver) ? outlookMetaData.Receiver.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.Cc) ? outlookMetaData.Cc.Replace("\n", "") : "",
                                        !string.IsNullOrEmpty(outlookMetaData.MailPath) ? outlookMetaData.MailPath.Replace("\n", "") : "",
                                        outlookMetaData.AttachedFiles);

            string outputFilePath = string.Format("{0}\\{1}", saveFolderPath, saveFileName);            
            File.WriteAllText(outputFilePath, body);
        }

        /// <summary>
        /// The folder is not created here. It must already exist, for example from an earlier list
        /// export.
        /// </summary>
        private void WriteMailBody(string saveFolderPath, int index, string body)
        {
            string outputFilePath = string.Format("{0}\\{1}.txt", saveFolderPath, index);
            File.WriteAllText(outputFilePath, body);
        }

        /// <summary>
        /// Comma-joins each recipient's Address. It returns "" when there are no recipients.
        /// </summary>
        private static string GetRecipients(Recipients recipients)
        {
            var r = "";
            foreach (Recipient item in recipients)
            {
                if (string.IsNullOrEmpty(r))
                {
                    r = item.Address;
                }
                else
                {
                    r = r + "," + item.Address;
                }
            }
            return r;
        }
    }
}
