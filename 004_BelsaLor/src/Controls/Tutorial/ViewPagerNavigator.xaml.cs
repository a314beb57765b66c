/*
 * Shows the pager's page as "current / total" and enables the previous and next buttons only where
 * a page exists in that direction. SetViewPager must run before any click, and it refreshes the
 * view on every page change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WpfBaseLibrary.Controls.ViewPager;

namespace BelsaLor.Controls.Tutorial
{
    /// <summary>
    /// Previous and next buttons and the page number of a ViewPager.
    /// </summary>
    public partial class ViewPagerNavigator : UserControl
    {
        private ViewPager _viewPager;

        public ViewPagerNavigator()
        {
            InitializeComponent();
        }

        public void SetViewPager(ViewPager viewPager)
        {
            _viewPager = viewPager;
            // Each call adds another handler, so calling this again also subscribes to the new
            // pager.
            _viewPager.PageChanged += (sender, args) => Update();
            Update();
        }

        private void Update()
        {
            // Example: index 0 of 3 pages shows "1 / 3", with previous disabled and next enabled.
            PageText.Text = string.Format("{0} / {1}", _viewPager.CurrentIndex + 1, _viewPager.Count);
            PrevButton.IsEnabled = _viewPager.CurrentIndex > 0;
            NextButton.IsEnabled = _viewPager.CurrentIndex < _viewPager.Count - 1;
        }

        private void PrevButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewPager.MovePrevious();
        }

        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewPager.MoveNext();
        }
    }
}
