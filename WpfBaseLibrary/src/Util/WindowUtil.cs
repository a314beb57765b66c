using System.Windows;

namespace WpfBaseLibrary.Util
{
    public static class WindowUtil
    {
        /// <summary>
        /// Shows the dialog centred on its owner and returns its result.
        /// </summary>
        public static bool? ShowDialog(this Window dialog, Window owner)
        {
            if (owner != null)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            return dialog.ShowDialog();
        }
    }
}
