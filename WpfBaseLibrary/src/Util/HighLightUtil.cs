using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;

namespace WpfBaseLibrary.Util
{
    public static class HighLightUtil
    {
        /// <summary>
        /// The text as runs; what stands between &lt;b&gt; and &lt;/b&gt; is bold in the brush.
        /// </summary>
        public static List<Inline> GenerateHighLightString(string text, Brush highlightBrush)
        {
            return GenerateHighLightString(text, highlightBrush, null, "<b>", "</b>");
        }

        /// <summary>
        /// The text as runs; what stands between the open and close tags is bold in the brush. The
        /// keyword is marked too where the text carries no tags.
        /// </summary>
        public static List<Inline> GenerateHighLightString(string text, Brush highlightBrush, string keyword, string open, string close)
        {
            var inlines = new List<Inline>();
            if (string.IsNullOrEmpty(text))
                return inlines;
            if (!text.Contains(open) && !string.IsNullOrEmpty(keyword))
                text = System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(keyword),
                    m => open + m.Value + close, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var position = 0;
            while (position < text.Length)
            {
                var start = text.IndexOf(open, position, System.StringComparison.Ordinal);
                var end = start < 0 ? -1 : text.IndexOf(close, start + open.Length, System.StringComparison.Ordinal);
                if (start < 0 || end < 0)
                {
                    inlines.Add(new Run(text.Substring(position)));
                    break;
                }
                if (start > position)
                    inlines.Add(new Run(text.Substring(position, start - position)));
                inlines.Add(new Run(text.Substring(start + open.Length, end - start - open.Length)) { Foreground = highlightBrush, FontWeight = System.Windows.FontWeights.Bold });
                position = end + close.Length;
            }
            return inlines;
        }
    }
}
