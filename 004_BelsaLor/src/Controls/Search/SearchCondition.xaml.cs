/*
 * A WPF search filter that tracks three conditions: a multi-select file-type combo, a sort combo
 * and a date-range combo. It turns them into the Range, Sort, StartDate and EndDate strings and
 * raises SearchConditionChanged when one of them changes. File-type choices come from a
 * per-DeviceKind list built once at construction, and SetFileTypeConditionChange swaps that list
 * in and resets sort and date. While that reset runs, _eventFlag is false, so the selection
 * handlers still update the properties but no event fires. For the file-type combo, a snapshot
 * taken when the drop-down opens is compared when it closes, so only a real change of checks is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Controls.Search.Model;
using BelsaLor.Enums;
using BelsaLor.Localization;
using log4net;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using UserControl = System.Windows.Controls.UserControl;

namespace BelsaLor.Controls.Search
{
    public partial class SearchCondition : UserControl
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handlers receive this control and an argument built from the current Range, Sort,
        /// StartDate and EndDate values.
        /// </summary>
        public delegate void SearchConditionChangedDelegate(object sender, SearchConditionArgs e);
        public event SearchConditionChangedDelegate SearchConditionChanged;

        public string StartDate { get; private set; }
        public string EndDate { get; private set; }
        /// <summary>
        /// Pipe-joined Range keys of the checked file types, e.g. "image|video", or "all" when
        /// every item is checked.
        /// </summary>
        public string Range { get; private set; }
        /// <summary>
        /// Lower-cased Name of the selected sort ComboBoxItem.
        /// </summary>
        public string Sort { get; private set; }

        /// <summary>
        /// Check-state string taken when the file-type drop-down opens; null until it first opens.
        /// </summary>
        private string _memoryConditionFileType = null;
        /// <summary>
        /// Gate read by OnSearchConditionChange; false only while SetFileTypeConditionChange is
        /// resetting the combos.
        /// </summary>
        private bool _eventFlag;

        /// <summary>
        /// One item list per device kind, built once; the same item objects are reused every time
        /// that kind is selected again.
        /// </summary>
        private Dictionary<DeviceKind, List<SearchConditionComboItem>> _fileTypeDictionary;

        public SearchCondition()
        {
            InitializeComponent();
            // Builds the device lists and shows the Windows list with sort and date at their first
            // entries.
            InitDefaultSelection();
            // SetFileTypeConditionChange has already set this back to true, so this line only
            // restates the final state.
            _eventFlag = true;
        }

        #region ComboBox 기본 함수
        private void InitDefaultSelection()
        {
            InitConditionFileTypeItems();
            SetFileTypeConditionChange(DeviceKind.Windows);
        }

        private void InitDefaultOrder()
        {
            ConditionSort.SelectedIndex = 0;
        }

        private void InitDefaultData()
        {
            ConditionDate.SelectedIndex = 0;
        }

        private void InitConditionFileTypeItems()
        {
            // Each entry passes the types to exclude: Note for Windows and Mac, Mail for Evernote,
            // and both Mail and Note for the other kinds.
            _fileTypeDictionary = new Dictionary<DeviceKind, List<SearchConditionComboItem>>
                {
                    {DeviceKind.Windows, GetConditionFileTypeWithout(SearchConditionFileType.Note)},
                    {DeviceKind.Mac, GetConditionFileTypeWithout(SearchConditionFileType.Note)},
                    {DeviceKind.Dropbox, GetConditionFileTypeWithout(SearchConditionFileType.Mail | SearchConditionFileType.Note)},
                    {DeviceKind.GoogleDrive, GetConditionFileTypeWithout(SearchConditionFileType.Mail | SearchConditionFileType.Note)},
                    {DeviceKind.Evernote, GetConditionFileTypeWithout(SearchConditionFileType.Mail)},
                    {DeviceKind.Imap, GetConditionFileTypeWithout(SearchConditionFileType.Mail | SearchConditionFileType.Note)},
                    {DeviceKind.Android, GetConditionFileTypeWithout(SearchConditionFileType.Mail | SearchConditionFileType.Note)},
                    {DeviceKind.Iphone, GetConditionFileTypeWithout(SearchConditionFileType.Mail | SearchConditionFileType.Note)}
                };
        }

        /// <summary>
        /// Builds one checked item per flag set in type, in a fixed order: image, video, document,
        /// music, code, zip, mail, note, etc.
        /// </summary>
        private List<SearchConditionComboItem> GetConditionFileTypeComboItemList(SearchConditionFileType type)
        {
            List<SearchConditionComboItem> availableConditionFileTypes = new List<SearchConditionComboItem>();
            if ((type & SearchConditionFileType.Image) == SearchConditionFileType.Image)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_image,
                        Range = "image",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Video) == SearchConditionFileType.Video)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_video,
                        Range = "video",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Document) == SearchConditionFileType.Document)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_document,
                        Range = "document",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Music) == SearchConditionFileType.Music)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_music,
                        Range = "music",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Code) == SearchConditionFileType.Code)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_code,
                        Range = "code",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Zip) == SearchConditionFileType.Zip)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_compressed,
                        Range = "zip",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Mail) == SearchConditionFileType.Mail)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_mail,
                        Range = "mail",
                        Checked = true
                    });
            }
            if ((type & SearchConditionFileType.Note) == SearchConditionFileType.Note)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_note,
                        Range = "note",
                        Checked = true
                    });
            }
            // The "etc" item is gated on the Zip bit, so it appears exactly when the compressed
            // item does.
            if ((type & SearchConditionFileType.Zip) == SearchConditionFileType.Zip)
            {
                availableConditionFileTypes.Add(
                    new SearchConditionComboItem
                    {
                        Text = Localize.s15_text_esc,
                        Range = "etc",
                        Checked = true
                    });
            }
            return availableConditionFileTypes;
        }

        //인자에서 포홤되는 것은 제외
        private List<SearchConditionComboItem> GetConditionFileTypeWithout(SearchConditionFileType type)
        {
            // XOR with All flips every bit, so flags inside All that are set in type are cleared;
            // Mail|Note yields all the other types.
            return GetConditionFileTypeComboItemList(type ^ SearchConditionFileType.All);
        }

        private void ConditionFileType_OnChecked(object sender, RoutedEventArgs e)
        {
            SetConditionFileTypeText();
        }

        private void ConditionFileType_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (ConditionFileType.Items == null)
                return;
            // Enumerable.All is true for an empty list, so with no items this branch is also
            // taken.
            var allUnChecked = ConditionFileType.Items.Cast<SearchConditionComboItem>()
                .All(comboItem => comboItem.Checked == false);
            // Re-checking the checkbox that was just cleared keeps at least one file type
            // selected; the re-check raises Checked, which recomputes the text too.
            if (allUnChecked)
            {
                CheckBox checkBox = sender as CheckBox;
                checkBox.IsChecked = true;
            }
            SetConditionFileTypeText();
        }

        private void ConditionFileType_OnDropDownClosed(object sender, EventArgs e)
        {
            // Matching snapshots mean the user toggled nothing net while open, so no search is
            // triggered.
            if (_memoryConditionFileType == GetConditionFileType())
                return;

            if (SearchConditionChanged == null)
                return;

            OnSearchConditionChange();
        }

        private void ConditionFileType_OnDropDownOpened(object sender, EventArgs e)
        {
            _memoryConditionFileType = GetConditionFileType();
        }

        private void SetConditionFileTypeText()
        {
            if (ConditionFileType.Items == null)
                return;
            // With every item checked the filter collapses to "all" instead of listing each range.
            var allChecked = ConditionFileType.Items.Cast<SearchConditionComboItem>()
                .All(comboItem => comboItem.Checked);
            if (!allChecked)
            {
                var combineConditionRange = "";
                var combineConditionText = "";

                foreach (var item in ConditionFileType.Items.Cast<SearchConditionComboItem>().Where(item => item.Checked))
                {
                    // The first checked item starts both strings and later items append with
                    // separators; e.g. image and music give the Tag text of those two items joined
                    // by ", " and the Range "image|music".
                    if (string.IsNullOrEmpty(combineConditionText))
                    {
                        combineConditionText = item.Text;
                        combineConditionRange = item.Range;
                    }
                    else
                    {
                        combineConditionText += ", " + item.Text;
                        combineConditionRange += string.Format("|{0}", item.Range);
                    }
                }
                ConditionFileType.Tag = combineConditionText;
                Range = combineConditionRange;
            }
            else
            {
                // Tag holds the summary text shown for the combo, not Range.
                ConditionFileType.Tag = Localize.s13_text_by_all_results;
                Range = "all";
            }
        }

        private string GetConditionFileType()
        {
            // Produces one character per item in list order, "1" for checked and "0" for not, e.g.
            // "101" when only the middle of three items is unchecked; returns null when there are
            // no items.
            string conditionFileType = null;
            foreach (var searchConditionComboItem in ConditionFileType.Items.Cast<SearchConditionComboItem>())
            {
                if (string.IsNullOrEmpty(conditionFileType))
                {
                    conditionFileType = searchConditionComboItem.Checked ? "1" : "0";
                }
                else
                {
                    conditionFileType += searchConditionComboItem.Checked ? "1" : "0";
                }
            }
            return conditionFileType;
        }

        private void ConditionSort_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sortItem = ((ComboBoxItem)ConditionSort.SelectedItem);
            // Sort comes from the XAML element Name of the item, not its displayed text.
            Sort = sortItem.Name.ToLower();
            OnSearchConditionChange();
        }

        private void ConditionDate_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // These properties are updated even while _eventFlag is false, so they stay current
            // after a reset that raises no event.
            StartDate = GetStartDate();
            EndDate = GetEndDate();
            OnSearchConditionChange();
        }

        private string GetStartDate()
        {
            var conditionDateItem = ((ComboBoxItem)ConditionDate.SelectedItem);
            // An empty string means no lower bound; GetEndDate gives "All" the same treatment for
            // the upper bound.
            if (conditionDateItem.Name.Equals("All"))
                return "";

            if (conditionDateItem.Name.Equals("Week"))
            {
                var now = DateTime.Now;
                // Dates are local time formatted as yyyyMMdd, matching the format of GetEndDate.
                var prevTime = now.AddDays(-7);
                return prevTime.ToString("yyyyMMdd");
            }
            
            if (conditionDateItem.Name.Equals("Month"))
            {
                var now = DateTime.Now;
                // AddMonths clamps to the last valid day, so on the 31st the start falls on the
                // last day of a shorter previous month.
                var prevTime = now.AddMonths(-1);
                return prevTime.ToString("yyyyMMdd");
            }

            if (conditionDateItem.Name.Equals("Year"))
            {
                var now = DateTime.Now;
                var prevTime = now.AddYears(-1);
                return prevTime.ToString("yyyyMMdd");
            }
            // Any other item Name falls through to no lower bound.
            return "";
        }

        private string GetEndDate()
        {
            var conditionDateItem = ((ComboBoxItem)ConditionDate.SelectedItem);
            if (conditionDateItem.Name.Equals("All"))
                return "";

            // Every choice other than "All" ends at today, so the range runs from the computed
            // start to now.
            return DateTime.Now.ToString("yyyyMMdd");
        }
        #endregion

        #region 이벤트
        private void OnSearchConditionChange()
        {
            // Without subscribers there is nothing to notify; the drop-down handler makes the same
            // test before calling here.
            if (SearchConditionChanged == null)
                return;

            if (!_eventFlag)
                return;

            // The argument is built from whatever the four properties hold at this moment, so
            // callers must update them before calling.
            SearchConditionChanged(this, new SearchConditionArgs(Range, Sort, StartDate, EndDate));
        }
        #endregion

        #region 외부에서 요구될 이벤트 함수
        public void SetFileTypeConditionChange(DeviceKind deviceKind)
        {
            // Suppresses events while the items and selections are reset below, so switching
            // device raises no SearchConditionChanged of its own.
            _eventFlag = false;
            // The indexer throws KeyNotFoundException for a kind that has no entry in the
            // dictionary.
            var availableConditionFileTypes = _fileTypeDictionary[deviceKind];

            // The lists are reused, so checks left from an earlier visit are cleared back to all
            // checked before display.
            foreach (var searchConditionComboItem in availableConditionFileTypes)
            {
                searchConditionComboItem.Checked = true;
            }
            // Range is recomputed right after the new items are shown, and with all items checked
            // it becomes "all".
            ConditionFileType.ItemsSource = availableConditionFileTypes;
            SetConditionFileTypeText();
            // Setting SelectedIndex raises SelectionChanged only when the index actually changes,
            // which refreshes Sort and the dates while events are off.
            InitDefaultOrder();
            InitDefaultData();
            // Re-enabled only after every reset step, so a later user change raises the event
            // normally.
            _eventFlag = true;
        }
        #endregion
    }
}
