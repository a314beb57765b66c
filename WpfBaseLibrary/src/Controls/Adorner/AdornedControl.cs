/*
 * Overlays an element on this control through the WPF adorner layer. A change to AdornerContent or
 * IsAdornerVisible, or the control loading, runs UpdateAdorner, which drops the current
 * ContentAdorner and adds a new one only when content is set and visibility is on. ContentAdorner
 * hosts that element as its one visual child and stretches it over the adorned control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WpfBaseLibrary.Controls.Adorner
{
    /// <summary>
    /// Shows its AdornerContent over its own content while IsAdornerVisible is set.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        /// <summary>
        /// Registered as attached, so it can be set on any element, but the change callback acts
        /// only when the target is an AdornedControl.
        /// </summary>
        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.RegisterAttached(
            "AdornerContent", typeof(FrameworkElement), typeof(AdornedControl), new PropertyMetadata(null, OnAdornerChanged));

        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            "IsAdornerVisible", typeof(bool), typeof(AdornedControl), new PropertyMetadata(false, OnAdornerChanged));

        /// <summary>
        /// The adorner this control has put in the layer, or null; UpdateAdorner keeps at most one
        /// at a time.
        /// </summary>
        private ContentAdorner _adorner;

        public static FrameworkElement GetAdornerContent(DependencyObject element) => (FrameworkElement)element.GetValue(AdornerContentProperty);

        public static void SetAdornerContent(DependencyObject element, FrameworkElement value) => element.SetValue(AdornerContentProperty, value);

        public FrameworkElement AdornerContent
        {
            get => GetAdornerContent(this);
            set => SetAdornerContent(this, value);
        }

        public bool IsAdornerVisible
        {
            get => (bool)GetValue(IsAdornerVisibleProperty);
            set => SetValue(IsAdornerVisibleProperty, value);
        }

        public AdornedControl()
        {
            // Before loading there may be no adorner layer above the control, so UpdateAdorner
            // returns early; this call catches up with values set before then.
            Loaded += (sender, args) => UpdateAdorner();
        }

        private static void OnAdornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AdornedControl)?.UpdateAdorner();
        }

        private void UpdateAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;
            // The adorner is rebuilt on each change rather than updated, so both a new content
            // element and a hide start from a layer without this control's adorner.
            if (_adorner != null)
            {
                layer.Remove(_adorner);
                _adorner = null;
            }
            if (IsAdornerVisible && AdornerContent != null)
            {
                _adorner = new ContentAdorner(this, AdornerContent);
                layer.Add(_adorner);
            }
        }

        /// <summary>
        /// Lays one element over the whole adorned element.
        /// </summary>
        private class ContentAdorner : System.Windows.Documents.Adorner
        {
            private readonly FrameworkElement _child;

            public ContentAdorner(UIElement adornedElement, FrameworkElement child) : base(adornedElement)
            {
                _child = child;
                AddVisualChild(child);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _child;

            protected override Size MeasureOverride(Size constraint)
            {
                _child.Measure(constraint);
                // Reports the adorned control's rendered size as its own, so ArrangeOverride
                // receives that size and stretches the child over the whole control.
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _child.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
