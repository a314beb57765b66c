/*
 * Wraps one search hit and the device it came from into display-ready values for a WPF result row.
 * The constructor does all the work once: it builds highlighted inline runs for the title,
 * summary, location and mail details, and formats the time and size. It then derives the download
 * and browse flags from the device kind and item type. Thumb is the only property whose setter
 * raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using AppFramework.Utils;
using BelsaLor.Annotations;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Api.Was.Model;
using BelsaLor.Env;
using BelsaLor.Enums;
using BelsaLor.Localization;
using BelsaLor.Utils;
using WpfBaseLibrary.Util;

namespace BelsaLor.Controls.Search.Model
{
    public class SearchResultListItem : INotifyPropertyChanged
    {
        public ImageSource IconSource { get; private set; }
        public List<Inline> Title { get; private set; }
        public List<Inline> MailExtension { get; private set; }
        public List<Inline> Description { get; private set; }
        public List<Inline> Location { get; private set; }

        private string _thumb;
        public string Thumb
        {
            get
            {
                return _thumb;
            }
            set
            {
                _thumb = value;
                OnPropertyChanged ("Thumb");
            }
        }
        public string Time { get; private set; }
        public string Size { get; private set; }
        public string Folder { get; private set; }
        public string Resolution { get; private set; }
        /// <summary>
        /// These public setters raise no PropertyChanged, so a change after construction is not
        /// pushed to bindings.
        /// </summary>
        public bool IsEnableDownload { get; set; }
        public bool IsEnableBrowsing { get; set; }

        /// <summary>
        /// True when at least one of download or browse is allowed; it is recomputed on each read
        /// and sends no change notification.
        /// </summary>
        public bool IsFunctionLayoutVisible
        {
            get { return IsEnableDownload || IsEnableBrowsing; }
        }

        public SearchResultItemData BaseData { get; private set; }
        public DeviceInfoData DeviceInfo { get; private set; }

        public SearchResultListItem (DeviceInfoData device, SearchResultItemData baseData, Brush highlightBrush, string highlightKeyword)
        {
            DeviceInfo = device;
            BaseData = baseData;
            Title = HighLightUtil.GenerateHighLightString(baseData.HighLightFileName, highlightBrush, highlightKeyword, "<b>", "</b>");

            // Strips tabs and line breaks, then removes each pair of spaces; e.g. "a   b" (three
            // spaces) becomes "a b", while "a  b" (two spaces) becomes "ab".
            var regex = new Regex("\\t|\\n|\\r");
            var summary = regex.Replace(baseData.Summary, "").Replace("  ", "");

            Description = HighLightUtil.GenerateHighLightString(summary, highlightBrush, highlightKeyword, "<b>", "</b>");
            IconSource = FileUtil.GetFileTypeIcon(baseData.Type, baseData.Attached);
            Time = baseData.ModifyTime.ToString("yyyy.MM.dd HH:mm");
            Size = StringUtil.ByteToString(baseData.Size);
            // An expired account gets a null Folder instead of the item's folder.
            Folder = SharedData.Instance.AccountInfoData.IsExpired ? null : baseData.Folder;
            // A missing resolution or location is replaced by a localized placeholder; the
            // location placeholder is a plain Run with no highlighting.
            Resolution = string.IsNullOrEmpty(baseData.Resolution) ? Localize.s13_text_no_exif : baseData.Resolution;
            Location = string.IsNullOrEmpty(baseData.Location) ? new List<Inline>(){new Run(Localize.s13_text_no_location)}
                                                               : HighLightUtil.GenerateHighLightString(baseData.Location, highlightBrush, highlightKeyword, "<b>", "</b>");
            // Attachments get a bold subject label, the note label for Evernote devices and the
            // mail label otherwise, followed by the email title and note title when present; both
            // may be appended. Mail items get a bold sender line instead, and for any other item
            // MailExtension stays null.
            if (baseData.Attached)
            {
                MailExtension = new List<Inline>() { new Bold(new Run($"[{(DeviceInfo.DeviceKind == DeviceKind.Evernote ? Localize.s99_text_note_subject : Localize.s99_text_mail_subject)}] ")) };
                if(!string.IsNullOrEmpty(baseData.EmailTitle))
                {
                    MailExtension.AddRange(HighLightUtil.GenerateHighLightString(baseData.EmailTitle, highlightBrush, highlightKeyword, "<b>", "</b>"));
                }
                if(!string.IsNullOrEmpty(baseData.NoteTitle))
                {
                    MailExtension.AddRange(HighLightUtil.GenerateHighLightString(baseData.NoteTitle, highlightBrush, highlightKeyword, "<b>", "</b>"));
                }
            }
            else if(baseData.Type == "mail")
            {
                MailExtension = new List<Inline>() { new Bold(new Run("From : ")) };
                if (!string.IsNullOrEmpty(baseData.EmailFrom))
                {
                    MailExtension.AddRange(HighLightUtil.GenerateHighLightString(baseData.EmailFrom, highlightBrush, highlightKeyword, "<b>", "</b>"));
                }
            }
            
            // Runs last because both flag methods read DeviceInfo and BaseData, which are assigned
            // above.
            InitEnableDownload();
            InitEnableBrowsing();
        }

        /// <summary>
        /// Browsing is off for IMAP, iPhone, Android and Evernote sources and for any mail or
        /// attachment item; a non-mail, non-attached item from any other device kind allows it.
        /// </summary>
        private void InitEnableBrowsing()
        {
            if (DeviceInfo.DeviceKind == DeviceKind.Imap
             || DeviceInfo.DeviceKind == DeviceKind.Iphone
             || DeviceInfo.DeviceKind == DeviceKind.Android
             || DeviceInfo.DeviceKind == DeviceKind.Evernote
             || BaseData.Type == "mail"
             || BaseData.Attached)
            {
                IsEnableBrowsing = false;
            }
            else
            {
                IsEnableBrowsing = true;
            }
        }

        /// <summary>
        /// Download is allowed for every item type except "note".
        /// </summary>
        private void InitEnableDownload()
        {
            IsEnableDownload = BaseData.Type != "note";
        }
        
        #region - PropertyChanged -
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null handler to invoke.
            var handler = PropertyChanged;
            if (handler != null) handler (this, new PropertyChangedEventArgs (propertyName));
        }
        #endregion
    }
}
