/*
 * Handler signature for the Cancel event of IIndicator.
 */
namespace BelsaLor.Controls.Loading {
    public delegate void CancelDelegate(object sender, System.EventArgs e);
}
