using System.Windows;
using System.Windows.Controls;

namespace BelsaLor.Controls.Search
{
    /// <summary>
    /// SearchNotReadyView.xaml 상호 작용 논리
    /// </summary>
    public partial class SearchNotReadyView : UserControl
    {
        /// <summary>
        /// Has no behaviour of its own; it only shows its markup.
        /// </summary>
        public SearchNotReadyView()
        {
            InitializeComponent();
        }
    }
}
