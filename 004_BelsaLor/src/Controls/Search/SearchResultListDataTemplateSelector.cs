/*
 * Picks one of four data templates for each search result item from two tests: whether it carries
 * a mail extension and whether its base data type is "image". Templates are looked up by key from
 * the container's resources, where FindResource throws if a key can't be found.
 */
using System.Windows;
using System.Windows.Controls;

using BelsaLor.Controls.Search.Model;

namespace BelsaLor.Controls.Search
{
    // ---------------------------------------------
    /// <summary>
    /// DataTemplateSelector for the SearchResultListCtrl
    /// </summary>
    // ---------------------------------------------
    public class SearchResultListDataTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var listItem = item as SearchResultListItem;
            if (listItem == null || element == null)
                return null;

            // The mail test comes first, so an image item with a mail extension gets the mail
            // image template.
            if (listItem.MailExtension != null)
            {
                // This string comparison is ordinal and case-sensitive, so only the exact
                // lowercase "image" matches.
                if (listItem.BaseData.Type.Equals("image"))
                {
                    return element.FindResource("SearchResultListItemMailImageExtensionTemplate") as DataTemplate;
                }
                return element.FindResource("SearchResultListItemMailExtensionTemplate") as DataTemplate;
            }

            if (listItem.BaseData.Type.Equals("image"))
            {
                return element.FindResource("SearchResultListItemImageTemplate") as DataTemplate;
            }
            return element.FindResource("SearchResultListItemTemplate") as DataTemplate;
        }
    }
}
