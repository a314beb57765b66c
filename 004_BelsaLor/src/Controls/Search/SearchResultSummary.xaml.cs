/*
 * Shows a one-line search summary: a localized sentence built from the device name and result
 * count, highlighted with the control's HighLightBrush. SetSummary stores both values and rebuilds
 * the text, while SetEmptySummary clears the displayed text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BelsaLor.Localization;
using WpfBaseLibrary.Util;

namespace BelsaLor.Controls.Search {
    /// <summary>
    /// SearchResultSummary.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SearchResultSummary : UserControl {
        private string _deviceName;
        private int _searchResultCount;

        #region constructor
        public SearchResultSummary() {
            this.InitializeComponent();
        }
        #endregion

        #region public void SetSummary(string deviceName, int searchResultCount)
        /// <summary>
        /// Both fields are kept so GetSummary can rebuild the text from them, and each call
        /// replaces both values.
        /// </summary>
        public void SetSummary(string deviceName, int searchResultCount) {
            this._deviceName = deviceName;
            this._searchResultCount = searchResultCount;

            SummaryTextBlock.RichText = GetSummary();
        }

        public void SetEmptySummary() {
            // Only the displayed text is cleared; the stored name and count keep their previous
            // values.
            SummaryTextBlock.RichText = new List<Inline>();
        }
        #endregion

        #region GetSummary()
        private List<Inline> GetSummary() {
            var formatString = string.Format(Localize.s13_text_search_result, this._deviceName, this._searchResultCount);

            // FindResource throws if HighLightBrush cannot be resolved from this control's
            // resource lookup.
            return HighLightUtil.GenerateHighLightString(formatString, (Brush) FindResource("HighLightBrush"));
        }
        #endregion
    }
}
