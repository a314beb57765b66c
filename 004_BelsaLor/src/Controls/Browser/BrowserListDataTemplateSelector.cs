/*
 * Chooses the WPF data template for each row of the browser list. The parent-folder entry (an item
 * with no ItemData) and every volume or directory get FolderDataTemplate, and files get
 * FileDataTemplate. Templates are looked up by key from the resources visible to the container, so
 * both keys must be defined in that scope.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Controls.Browser.Model;
using BelsaLor.Model;

namespace BelsaLor.Controls.Browser
{
    public class BrowserListDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            FrameworkElement el = container as FrameworkElement;

            var browserListItem = item as BrowserListItem;
            if (browserListItem == null || el == null) return null;

            //상위폴더
            if (browserListItem.ItemData == null)
                return el.FindResource("FolderDataTemplate") as DataTemplate;

            //디렉토리
            if (browserListItem.ItemData.ItemType != DirectoryDataType.File)
            {
                return el.FindResource("FolderDataTemplate") as DataTemplate;
            }
            else
            {
                return el.FindResource("FileDataTemplate") as DataTemplate;
            }
        }       
    }
}
