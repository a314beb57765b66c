using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using BelsaLor.Controls.Message.Model;

namespace BelsaLor.Controls.Message
{
    // --------------------------------------------------------
    /// <summary>
    /// The MsgBox Dialog
    /// </summary>
    // --------------------------------------------------------
    public partial class MsgBoxDlg : Window
    {
        /// <summary>
        /// Ctor.
        /// Setup for windows style buttons
        /// </summary>
        /// <param name="buttons"></param>
        public MsgBoxDlg(MessageBoxButton buttons = MessageBoxButton.OK)
        {
            // The buttons declared in XAML are removed by SetButtons, which clears the panel
            // before adding generated ones.
            InitializeComponent();
            SetButtons(buttons);
        }

        /// <summary>
        /// Ctor.
        /// Setup for button data buttons 
        /// </summary>
        /// <param name="buttons"></param>
        public MsgBoxDlg(List<MsgBoxButtonData> buttons)
        {
            InitializeComponent();
            // A null list falls back to a single OK button; an empty list is used as is and leaves
            // the dialog without buttons.
            if (buttons == null)
            {
                SetButtons(MessageBoxButton.OK);
                return;
            }
            SetButtons(buttons);
        }

        /// <summary>
        /// The text for the label message
        /// </summary>
        public string Message
        {
            get
            {
                return MainText.Text;
            }
            set
            {
                MainText.Text = value;
                MainText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The text for the label description
        /// </summary>
        public string Description
        {
            get
            {
                return DescText.Text;

            }
            set
            {
                DescText.Text = value;
                DescText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The result of this messagebox
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; set; }

        /// <summary>
        /// Setup for the buttons from a windows msgbox button enum
        /// </summary>
        /// <param name="msgBoxButton"></param>
        public void SetButtons(MessageBoxButton msgBoxButton)
        {
            //cleanup
            ButtonLayout.Children.Clear();
            //get the list of data
            var data = MsgBox.GetButtonDataList(msgBoxButton);
            //add the buttons with generate button function 
            for (int i = 0; i < data.Count; i++)
            {
                // Every button except the last gets a right margin, so with three buttons the
                // first two are spaced 10 apart and the last sits flush on the right edge.
                ButtonLayout.Children.Add(GenarteButton(data[i], data.Count - 1 != i));
            }
        }

        /// <summary>
        /// Setup the button for a custom button data list
        /// </summary>
        /// <param name="buttons"></param>
        public void SetButtons(List<MsgBoxButtonData> buttons)
        {
            //cleanup
            ButtonLayout.Children.Clear();
            //add the buttons with generate button function
            for (int i = 0; i < buttons.Count; i++)
            {
                ButtonLayout.Children.Add(GenarteButton(buttons[i], buttons.Count - 1 != i));
            }
        }

        /// <summary>
        /// Generates a button with the given data object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Button GenarteButton(MsgBoxButtonData data, bool rightMargin = false)
        {
            //create a new button
            var button = new Button
            {
                Style = GetButtonStyle(data.Color), //get the right style
                Content = data.Text,
                Tag = data.ClickResult,
                FontSize = 12,
                Height = 30,
                Margin = rightMargin ? new Thickness(0, 0, 10, 0) : new Thickness(0)
            };
            //add clickcallback
            button.Click += (sender, args) =>
            {
                //set last message box result
                MessageBoxResult = (MessageBoxResult)button.Tag;
                //set dialogresult
                DialogResult = true;
            };
            return button;
        }

        /// <summary>
        /// Gets the button style from the current resource list
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private Style GetButtonStyle(MsgBoxButtonColor color)
        {
            // The styles are looked up through the resource tree at runtime, and FindResource
            // throws if a key is missing; an unknown color gives a null style, so the button keeps
            // its default look.
            switch (color)
            {
                case MsgBoxButtonColor.Gray:
                    return (Style)FindResource("GrayButtonStyle");
                case MsgBoxButtonColor.Orange:
                    return (Style)FindResource("OrangeButtonStyle");
            }
            return null;
        }

    }
}
