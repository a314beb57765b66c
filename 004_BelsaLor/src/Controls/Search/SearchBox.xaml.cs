/*
 * Provides a search text box with a popup of earlier keywords that contain the typed text, each
 * with the match highlighted. Pressing Return stores the text as a keyword and raises
 * SearchKeyWordChanged. Clicking a suggestion copies it into the box and raises the same event
 * without storing it. A flag set by a mouse handler makes the suggestion list react only to
 * clicks. A notification lets other parts of the app move focus to the box.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppFramework.Notification;
using BelsaLor.Controls.Search.Model;
using BelsaLor.Database;
using log4net;
using WpfBaseLibrary.Util;

#endregion

namespace BelsaLor.Controls.Search
{
    public partial class SearchBox : INotificationObserver
    {
		#region :: Initialize

        public delegate void SearchKeyWordChangeDelegate(object sender, SearchKeyWordArgs e);

        public event SearchKeyWordChangeDelegate SearchKeyWordChanged;

        /// <summary>
        /// Set by the mouse handler on the suggestion items and cleared after one use, so selection
        /// changes from replacing ItemsSource do not start a search.
        /// </summary>
        private bool _changeKeywordFlag;

        public string SearchKeyword { get; private set; }

        public SearchBox()
        {
			InitializeComponent();
            NotificationCenter.DefaultCenter.AddObserver(this, "command_searchbox_focus");
        }

        private void SearchBox_OnLoaded(object sender, RoutedEventArgs e)
        {
           
        }
		#endregion

        #region :: TextBox Xaml Event Handler

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
			SearchTextBox.Text = String.Empty;
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
			// TextChanged can fire while the XAML is still loading, before the named DeleteButton
			// field is assigned.
			if(DeleteButton == null)
                return;

			DeleteButton.Visibility = string.IsNullOrEmpty(SearchTextBox.Text) ? Visibility.Collapsed : Visibility.Visible;

			var collection = GetAutoCompleteItemSource(SearchTextBox.Text);
			AutoCompleteListBox.ItemsSource = collection;

			// Empty or whitespace-only text returns null, and no matches gives an empty list; both
			// cases close the popup.
			if (collection == null || !(collection.Any()))
				AutoComplete.IsOpen = false;
			else
				AutoComplete.IsOpen = true;
        }

		private void AutoCompleteListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_changeKeywordFlag)
                return;

            var selectedItem = (AutoCompleteListItem)AutoCompleteListBox.SelectedItem;
            if (selectedItem == null)
                return;

            SearchKeyword = selectedItem.Keyword;
            // Setting Text raises TextChanged, which can reopen the popup with new suggestions, so
            // the popup is closed after this line.
            SearchTextBox.Text = selectedItem.Keyword;
            AutoComplete.IsOpen = false;
            _changeKeywordFlag = false;

            DoSearchAction();            
        }
        #endregion

        #region :: Auto Complete Logic

        private IEnumerable<AutoCompleteListItem> GetAutoCompleteItemSource(string keyword)
        {
            // Whitespace-only text gets no suggestions, while Return in SearchTextBox_OnKeyDown
            // still searches for it.
            if (string.IsNullOrWhiteSpace(keyword))
                return null;

            // Asks the keyword store for matches with a limit argument of 10.
            var list = KeyWordDb.Instance.SelectLatestSearchKeyword(keyword, 10);
	        var autoCompleteItemList = new List<AutoCompleteListItem>();

            foreach (var queryKeyword in list)
            {
                // Replace is ordinal and case-sensitive. For example, typing "cat" turns "concat"
                // into "con<b>cat</b>", which HighLightUtil then turns into highlighted text with
                // the HighLightBrush resource.
                var formatedKeyword = queryKeyword.Replace(keyword, String.Format("<b>{0}</b>", keyword));
                var item = new AutoCompleteListItem
                {
                    FormatedKeyword = HighLightUtil.GenerateHighLightString(formatedKeyword, 
                        (Brush)Application.Current.Resources["HighLightBrush"]),
                    Keyword = queryKeyword,
                };

				// Edit distance from the typed text, such as 3 for "cat" against "concat" (three
				// inserted letters), so the Sort below can use it to order the items.
				item.Distance = AppFramework.Utils.StringUtil.LevenshteinDistance(keyword, item.Keyword);
				autoCompleteItemList.Add(item);
            }

	        autoCompleteItemList.Sort();

            return autoCompleteItemList;
        }

        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            _changeKeywordFlag = true;
        }

        #endregion

        #region :: Search Logic

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

			if (String.IsNullOrEmpty(SearchTextBox.Text)) 
                return;

            AutoComplete.IsOpen = false;
			// Only Return-key searches are stored as keywords; suggestion clicks and
			// SetSearchKeyWord do not add to the history.
			KeyWordDb.Instance.InsertSearchKeyword(SearchTextBox.Text);
			SearchKeyword = SearchTextBox.Text;
            
			DoSearchAction();
        }

        private void DoSearchAction()
        {
            if (SearchKeyWordChanged != null)
                SearchKeyWordChanged(this, new SearchKeyWordArgs(SearchKeyword));
        }

        public void SetSearchBoxFocus()
        {
            SearchTextBox.Focus();
            // Selecting all lets the next typed text replace the old keyword.
            SearchTextBox.SelectAll();
        }

		public void SetSearchKeyWord(string searchKeyword, bool searchAction = false)
        {
            SearchKeyword = searchKeyword;
            // Setting Text also runs the TextChanged handler, so the suggestion popup can open
            // here, even when searchAction is false.
            SearchTextBox.Text = searchKeyword;

            // view 자동 갱신
            if(searchAction)
                DoSearchAction();
        }

        public void OnNotificationReceived(string notificationName, object sender, object userData)
        {
            if(notificationName.Equals("command_searchbox_focus"))
            {
                SetSearchBoxFocus();
                return;
            }
            
        }

		#endregion
    }
}
