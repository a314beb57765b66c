using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace WpfBaseLibrary.Controls.ViewPager
{
    /// <summary>
    /// Shows one view of its list at a time.
    /// </summary>
    public class ViewPager : ContentControl
    {
        private List<UserControl> _viewList = new List<UserControl>();

        public event EventHandler PageChanged;

        public List<UserControl> ViewList
        {
            get => _viewList;
            set
            {
                _viewList = value ?? new List<UserControl>();
                MoveTo(0);
            }
        }

        public int CurrentIndex { get; private set; } = -1;

        public int Count => _viewList.Count;

        /// <summary>
        /// Shows the view at that index; an index out of the list is ignored.
        /// </summary>
        public void MoveTo(int index)
        {
            if (index < 0 || index >= _viewList.Count)
                return;
            CurrentIndex = index;
            Content = _viewList[index];
            PageChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MoveNext() => MoveTo(CurrentIndex + 1);

        public void MovePrevious() => MoveTo(CurrentIndex - 1);
    }
}
