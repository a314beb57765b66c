using System;

namespace WpfBaseLibrary.Controls.ViewPager.Model
{
    public delegate void BackStackDelegate(object sender, EventArgs e);

    /// <summary>
    /// A view in a stack of views that asks to go back to the one under it.
    /// </summary>
    public interface IStackViewEvent
    {
        event BackStackDelegate BackStack;
    }
}
