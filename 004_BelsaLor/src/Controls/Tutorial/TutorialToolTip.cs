/*
 * Shows a wrapped tip in a pale yellow bordered box. The first left click collapses it and calls
 * the subclass's action to clear one show flag in the shared app setting, then saves that setting
 * so the tip stays hidden on later runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Model;

namespace BelsaLor.Controls.Tutorial
{
    /// <summary>
    /// A first-run tip over the main window; a click hides it for good.
    /// </summary>
    public class TutorialToolTip : UserControl
    {
        /// <summary>
        /// Given by each subclass; it clears the flag that decides whether this particular tip is
        /// shown.
        /// </summary>
        private readonly Action<Setting> _hide;

        protected TutorialToolTip(string text, Action<Setting> hide)
        {
            _hide = hide;
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0xFF, 0xF5, 0xD6)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xE0, 0xA0, 0x00)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            };
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The tip is collapsed before the setting changes, so it disappears even if clearing
            // or saving the setting then throws.
            Visibility = Visibility.Collapsed;
            _hide(SharedData.Instance.AppSetting);
            // Without saving, the cleared flag would last only until the app closes.
            SharedData.Instance.AppSetting.Save();
        }
    }

    public class TutorialToolTipSearchBox : TutorialToolTip
    {
        /// <summary>
        /// The search box tip clears IsShowSearchBoxTutorial.
        /// </summary>
        public TutorialToolTipSearchBox() : base(Localize.s09_tip_typein_keyword, setting => setting.IsShowSearchBoxTutorial = false)
        {
        }
    }

    public class TutorialToolTipEnvironment : TutorialToolTip
    {
        /// <summary>
        /// The settings tip clears IsShowEnvironmentTutorial.
        /// </summary>
        public TutorialToolTipEnvironment() : base(Localize.s09_tip_settings, setting => setting.IsShowEnvironmentTutorial = false)
        {
        }
    }
}
