/*
 * Makes a TextBlock's inlines bindable: each new RichText value clears the block's Inlines and
 * adds those of the list, so a null value leaves the block empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WpfBaseLibrary.Controls
{
    /// <summary>
    /// A TextBlock whose text is a list of inlines, so that it can be bound.
    /// </summary>
    public class RichTextBlock : TextBlock
    {
        public static readonly DependencyProperty RichTextProperty = DependencyProperty.Register(
            "RichText", typeof(List<Inline>), typeof(RichTextBlock), new PropertyMetadata(null, OnRichTextChanged));

        public List<Inline> RichText
        {
            get => (List<Inline>)GetValue(RichTextProperty);
            set => SetValue(RichTextProperty, value);
        }

        /// <summary>
        /// Runs only when a different list instance is set; items added to or removed from the same
        /// list leave the value unchanged and the block as it was.
        /// </summary>
        private static void OnRichTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (RichTextBlock)d;
            block.Inlines.Clear();
            if (e.NewValue is List<Inline> inlines)
                block.Inlines.AddRange(inlines);
        }
    }
}
