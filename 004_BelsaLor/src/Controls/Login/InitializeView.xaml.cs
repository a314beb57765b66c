/*
 * Control that shows a status text given by its caller. SetMessage writes it into the Message
 * element, which exists only after InitializeComponent has run in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelsaLor.Controls.Login
{
    /// <summary>
    /// InitializeView.xaml 상호 작용 논리
    /// </summary>
    public partial class InitializeView : UserControl
    {
        public InitializeView()
        {
            InitializeComponent();
        }

        public void SetMessage(string msg)
        {
            this.Message.Text = msg;
        }

        private void InitializeView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
