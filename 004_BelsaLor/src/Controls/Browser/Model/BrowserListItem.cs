/*
 * View model for one row of the file browser list, built either as the parent-folder entry from a
 * title alone or from a DirectoryItemData. Only file rows get a Description: the modified date
 * formatted yyyy.MM.dd, a vertical bar, then the length as text from ByteToString.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelsaLor.Model;
using BelsaLor.Utils;

namespace BelsaLor.Controls.Browser.Model
{
    public class BrowserListItem
    {
        public ImageSource IconSource { get; private set; }
        public BrowserListItemType ItemType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DirectoryItemData ItemData { get; set; }
        
        /// <summary>
        /// Parent-folder entry: ItemData and Description stay null and ItemType keeps its default
        /// value. The template selector renders the null ItemData as a folder.
        /// </summary>
        public BrowserListItem(string title)
        {
            Title = title;
            IconSource = new BitmapImage(new System.Uri("/BelsaLor;component/Images/ic_upfolder.png", System.UriKind.Relative));
        }

        public BrowserListItem(DirectoryItemData itemData)
        {
            ItemData = itemData;
            // Volumes and directories both become Directory rows, told apart only by the drive or
            // folder image. File icons come from the file type derived from the extension. A type
            // outside these three leaves IconSource null.
            switch (itemData.ItemType)
            {
                case DirectoryDataType.Volume:
                    ItemType = BrowserListItemType.Directory;
                    IconSource = new BitmapImage(new System.Uri("/BelsaLor;component/Images/ic_drive.png", System.UriKind.Relative));
                    break;
                case DirectoryDataType.Directory:
                    ItemType = BrowserListItemType.Directory;
                    IconSource = new BitmapImage(new System.Uri("/BelsaLor;component/Images/ic_folder.png", System.UriKind.Relative));
                    break;
                case DirectoryDataType.File:
                    ItemType = BrowserListItemType.File;
                    IconSource = FileUtil.GetFileTypeIcon(FileUtil.GetFileType(itemData.Extension),false);
                    break;
            }

            Title = itemData.Name;
            Description = itemData.ItemType == DirectoryDataType.File 
                ? $"{itemData.ModifiedTime.ToString("yyyy.MM.dd")} | {AppFramework.Utils.FileUtil.ByteToString(itemData.Length)}" 
                : null;
        }		
    }
}
