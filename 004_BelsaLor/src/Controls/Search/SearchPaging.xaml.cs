/*
 * Drives a WPF pager of ten numbered page buttons with first, previous-block, next-block and last
 * controls. Callers set TotalCount and CountPerPage, and each setter reruns CalculatePage.
 * CalculatePage derives the page count, keeps the zero-based current page in range, and relabels,
 * restyles, shows or collapses the ten buttons for the block holding the current page. Every
 * navigation method and click handler moves through the CurrentPage setter, which redraws the
 * buttons and then raises PageChange. The constructor fills the button list before any property
 * can be set, and CalculatePage relies on that.
 */
namespace BelsaLor.Controls.Search
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using BelsaLor.Controls.Search.Model;

    /// <summary>
    /// SearchPaging.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SearchPaging
    {
        #region Constant and Definition

        /// <summary>
        /// Both the number of page buttons and the size of a block, so the pager shows pages in
        /// groups of ten.
        /// </summary>
        private const int PagePerBlock = 10;

        #endregion

        #region Fields

        /// <summary>
        /// Signature of PageChange, which only the CurrentPage setter raises.
        /// </summary>
        public delegate void PageChangeDelegate(object sender, PageChangeArgs e);

        /// <summary>
        /// P1 to P10 in order; index i shows page start + i + 1 of the current block.
        /// </summary>
        private List<Button> _pageButtons;

        private int _countPerPage = 10;
        /// <summary>
        /// Zero-based, so the button labelled 1 stands for page 0.
        /// </summary>
        private int _currentPage;
        private int _totalCount;
        private int _totalPage;

        #endregion Fields eof

        #region Public Events

        public event PageChangeDelegate PageChange;

        #endregion Public Events eof

        #region Public Properties

        /// <summary>
        /// Does not raise PageChange, even when the recalculation resets the current page to 0.
        /// </summary>
        public int TotalCount
        {
            get { return this._totalCount; }
            set
            {
                this._totalCount = value;
                this.CalculatePage();
            }
        }

        public int CountPerPage
        {
            get { return this._countPerPage; }
            set
            {
                this._countPerPage = value;
                this.CalculatePage();
            }
        }

        /// <summary>
        /// Same-value assignments return early, so no redraw and no event. The event carries the
        /// requested value and is raised after CalculatePage has redrawn the buttons.
        /// </summary>
        public int CurrentPage
        {
            get { return this._currentPage; }
            set
            {
                if (value == this._currentPage)
                {
                    return;
                }
                this._currentPage = value;
                this.CalculatePage();
                if (this.PageChange != null)
                {
                    this.PageChange(this, new PageChangeArgs(value));
                }
            }
        }

        #endregion Public Properties eof

        #region Constructors and Destructors

        public SearchPaging()
        {
            this.InitializeComponent();
            this.InitPageButtons();
        }

        #endregion Constructors and Destructors eof

        #region Methods

        private void InitPageButtons()
        {
            _pageButtons = new List<Button>
                           {
                               this.P1,
                               this.P2,
                               this.P3,
                               this.P4,
                               this.P5,
                               this.P6,
                               this.P7,
                               this.P8,
                               this.P9,
                               this.P10
                           };
        }

        private void CalculatePage(bool isInit = false)
        {
            // Example: 235 results at 10 per page gives Ceiling(23.5) = 24 pages; 0 results gives
            // 0 pages.
            this._totalPage = (int)Math.Ceiling(this._totalCount / (double)this._countPerPage);

            // An out-of-range page falls back to the first page, and so does every page when the
            // page count is 0.
            if (this._currentPage >= this._totalPage || isInit)
            {
                this._currentPage = 0;
            }

            // Start of the current block. Example: page 13 gives Floor(1.3) * 10 = 10, so the
            // buttons show pages 11 to 20.
            var start = (int)Math.Floor(this._currentPage / 10.0) * PagePerBlock;
            var end = start + System.Math.Min(PagePerBlock, this._totalPage);
            // In the last block end is clamped. Example: page 21 of 24 gives start 20 and end 30,
            // which is cut to 24.
            if (end > this._totalPage)
            {
                end = this._totalPage;
            }

            // Buttons past the last page are hidden. In the 24-page example, buttons at indexes 4
            // to 9 collapse.
            if ((end - start) < PagePerBlock)
            {
                var paddingNumber = end - start;
                for (var i = paddingNumber; i < PagePerBlock; i++)
                {
                    _pageButtons[i].Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            for (var i = 0; i < (end - start); i++)
            {
                // Content is the label the user sees. Tag holds the same one-based number, which
                // Page_OnClick reads back.
                _pageButtons[i].Content = i + start + 1;
                _pageButtons[i].Tag = i + start + 1;
                _pageButtons[i].Visibility = System.Windows.Visibility.Visible;
                // The button at the current page gets CurrentPageButtonStyle. Example: page 13
                // highlights index 3, labelled 14.
                if (this._currentPage == i + start)
                {
                    _pageButtons[i].Style = (Style)FindResource("CurrentPageButtonStyle");
                }
                else
                {
                    _pageButtons[i].Style = (Style)FindResource("NormalPageButtonStyle");
                }
            }
        }

        public void NextPage()
        {
            // Stops on the last page. With 0 pages the test is 1 > -1, so nothing happens.
            if (this._currentPage + 1 > (this._totalPage - 1))
            {
                return;
            }
            this.CurrentPage = this._currentPage + 1;
        }

        public void NextBlock()
        {
            var blockNum = _currentPage / PagePerBlock;
            // Jumps to the first page of the next block. Example: from page 13 of 24 this moves to
            // page 20; with exactly 20 pages it returns.
            var nextStartPage = (blockNum + 1) * PagePerBlock;
            if (nextStartPage >= this._totalPage)
            {
                return;
            }
            this.CurrentPage = nextStartPage;
        }

        public void LastPage()
        {
            // With zero pages this stays on page 0.
            this.CurrentPage = Math.Max(this._totalPage - 1, 0);
        }

        public void PrevPage()
        {
            if (this._currentPage == 0)
            {
                return;
            }
            this.CurrentPage = this._currentPage - 1;
        }

        public void PrevBlock()
        {
            var blockNum = this._currentPage / PagePerBlock;
            // From page 13 this moves to page 0. From any page in the first block the target is
            // negative and nothing happens.
            var prevStartPage = (blockNum - 1) * PagePerBlock;
            if (prevStartPage < 0)
            {
                return;
            }
            this.CurrentPage = prevStartPage;
        }

        public void FirstPage()
        {
            this.CurrentPage = 0;
        }

        public void Initialize()
        {
            // Only the fields are reset. The buttons and _totalPage stay as they were until the
            // next TotalCount or CountPerPage assignment.
            this._currentPage = 0;
            this._totalCount = 0;
        }

        #endregion Methods eof

        #region Event Handler

        private void FirstPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.FirstPage();
        }

        private void PrevBlockButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.PrevBlock();
        }

        private void NextBlockButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.NextBlock();
        }

        private void LastPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.LastPage();
        }

        private void Page_OnClick(object sender, RoutedEventArgs e)
        {
            var p = (Button)sender;
            // Tag holds the one-based page number, so subtracting 1 gives the zero-based index for
            // CurrentPage.
            var page = Convert.ToInt32(p.Tag);
            this.CurrentPage = page - 1;
        }

        #endregion Event Handler eof
    }
}
