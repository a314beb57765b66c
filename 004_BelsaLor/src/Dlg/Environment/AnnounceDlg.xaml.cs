/*
 * Shows the list of announcements for the WinX86 platform in the current language when the dialog
 * loads. The fetch runs on a background thread, and the result is bound to the list box on the UI
 * thread. Clicking a title opens that announcement's URL.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaLor.Analytics;
using BelsaLor.Api.Was;
using BelsaLor.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Utils;
using WpfBaseLibrary.Util;

namespace BelsaLor.Dlg.Environment
{
    public partial class AnnounceDlg
    {
        public AnnounceDlg()
        {
            InitializeComponent();
        }

        private void AnnounceDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitAnnounce();
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_notice");
        }

        private void InitAnnounce()
        {
            Observable.Start<List<AnnounceData>>(() =>
            {
                // The language is read from SharedData each time the dialog loads.
                var v = WasApi.Instance.GetAnnounceList(AnnouncePlatform.WinX86, SharedData.Instance.Lang, 0, 1000);
                return v.AnnounceList;
            }).ObserveOn(this).Subscribe(
                 result =>
                    {
                        // The returned list becomes the list box's items.
                        AnnounceListBox.ItemsSource = result;
                    },
                 exception =>
                    {
                        // Reached instead of the success callback when the fetch throws.
                        AnnounceListBox.Items.Clear();
                    });
        }

        private void Title_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the event comes from a TextBlock.
            var text = sender as TextBlock;
            if (text == null)
                return;

            // The TextBlock's DataContext is the AnnounceData item its row is bound to.
            var data = text.DataContext as AnnounceData;

            WebUtil.OpenUrl(data.Url);
        }
    }
}
