/*
 * Shows the stored search keywords as a list and rebuilds it from the keyword database on load,
 * after a single delete and after a confirmed delete-all. Each row's DataContext is a
 * LatestListItem, which the delete and click handlers read to find their keyword. Clicking a
 * keyword's text raises LatestSearchKeywordClick with that keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Search.Model;
using BelsaLor.Database;
using BelsaLor.Localization;

namespace BelsaLor.Controls.Search
{
    /// <summary>
    /// SearchLatest.xaml 상호 작용 논리
    /// </summary>
    public partial class SearchLatest : UserControl
    {
        public delegate void LatestSearchKeywordClickDelegate(object sender, LatestSearchKeywordArgs e);

        public event LatestSearchKeywordClickDelegate LatestSearchKeywordClick;

        public SearchLatest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads every saved keyword, using int.MaxValue as the limit, wraps each one in a
        /// LatestListItem and rebinds the list. When the list is empty, header and footer use
        /// Hidden, so they still take up layout space.
        /// </summary>
        private void InitLatestListItems()
        {
            try
            {
                List<string> latest = KeyWordDb.Instance.SelectLatestSearchKeyword(int.MaxValue);
                var items =
                    latest.Select((keyword) => new LatestListItem {Keyword = keyword}).ToList();

                this.Header.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                this.Footer.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Hidden;

                this.LatestListBox.ItemsSource = items;
            }
            catch (Exception e)
            {
                // A failure is only written to the console, so the previous list and visibility
                // stay as they were.
                Console.WriteLine(e.Message);
            }
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button)) return;
            var btn = sender as Button;

            // The row's item tells which keyword to delete; a button without one does nothing.
            var di = btn.DataContext as LatestListItem;
            if (di == null) return;

            KeyWordDb.Instance.DeleteSearchKeyword(di.Keyword);
            // Reloading after the delete keeps the shown list in step with the database.
            InitLatestListItems();
        }

        private void Footer_OnClick(object sender, RoutedEventArgs e)
        {
            // 최근 키워드를 전부 지우시겠습니까?

            MessageBoxResult mr = MsgBox.Show(Localize.s10_dialog_title_delete_all_keywords,
                                              Localize.s10_dialog_text_delete_all, MessageBoxButton.OKCancel);
            // Any result other than OK cancels the deletion.
            if (mr != MessageBoxResult.OK) return;

            KeyWordDb.Instance.DeleteAllSearchKeywords();
            InitLatestListItems();
        }

        private void SearchLatest_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitLatestListItems();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(sender is TextBlock)) return;
            var tb = sender as TextBlock;

            var di = tb.DataContext as LatestListItem;
            // Nothing is raised when no one subscribes or when the clicked text has no list item
            // behind it.
            if (this.LatestSearchKeywordClick == null || di == null) return;
            this.LatestSearchKeywordClick(this, new LatestSearchKeywordArgs(di.Keyword));
        }
    }
}
