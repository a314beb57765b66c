/*
 * Builds a tree item with a check box. The constructor puts a CheckBox and a ContentPresenter side
 * by side in the base header and binds the box to IsChecked, and the new Header property feeds the
 * presenter. CheckBoxTreeView is a TreeView with no members of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfBaseLibrary.Controls.Tree
{
    public class CheckBoxTreeView : TreeView
    {
    }

    /// <summary>
    /// A tree item with a three-state check box before its header. Setting IsChecked raises Checked
    /// for true and Unchecked for false or null, on this item only.
    /// </summary>
    public class CheckBoxTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Binds two-way by default, so a binding on IsChecked in markup writes clicks on the box
        /// back to its source.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(CheckBoxTreeViewItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        private readonly CheckBox _checkBox = new CheckBox { IsThreeState = false, VerticalAlignment = VerticalAlignment.Center };
        private readonly ContentPresenter _headerPresenter = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

        public CheckBoxTreeViewItem()
        {
            // Ties the box's ToggleButton.IsChecked to this item's IsChecked, so a click and a set
            // of IsChecked each update the other.
            _checkBox.SetBinding(ToggleButtonIsChecked, new System.Windows.Data.Binding("IsChecked") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_checkBox);
            panel.Children.Add(_headerPresenter);
            base.Header = panel;
        }

        private static DependencyProperty ToggleButtonIsChecked => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Hides TreeViewItem.Header rather than overriding it: setting Header through a
        /// TreeViewItem reference or HeaderProperty replaces the panel, check box included.
        /// </summary>
        public new object Header
        {
            get => _headerPresenter.Content;
            set => _headerPresenter.Content = value;
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (CheckBoxTreeViewItem)d;
            var args = new RoutedEventArgs(e.NewValue as bool? == true ? CheckBox.CheckedEvent : CheckBox.UncheckedEvent, item);
            if ((bool?)e.NewValue == true)
                item.Checked?.Invoke(item, args);
            else
                item.Unchecked?.Invoke(item, args);
        }
    }
}
