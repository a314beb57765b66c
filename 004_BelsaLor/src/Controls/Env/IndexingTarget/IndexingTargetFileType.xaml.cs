/*
 * A WPF control that asks the agent for its indexing format on a background thread, shows it as
 * category check boxes plus a comma-separated list of extra extensions, and reads the boxes back
 * as IndexingTargetData. Loading triggers RefreshIndexingFormat, whose result comes back on the
 * control's dispatcher and goes to SetIndexingFormat. GetIndexingTargetData works the other way,
 * turning the current box states into the data object.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using AppFramework;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Exceptions;
using BelsaLor.Utils;
using Newtonsoft.Json;
using BelsaLor.Api;

namespace BelsaLor.Controls.Env.IndexingTarget
{
    /// <summary>
    /// IndexingTargetFileType.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IndexingTargetFileType
    {

        private static readonly ILog Logger =
               LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public IndexingTargetFileType()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event fetches again, so the boxes show the agent's format as it is when
            // the control appears.
            this.RefreshIndexingFormat();
        }


        /// <summary>
        /// Every box and the extra extensions are cleared first, so they show the agent's list and
        /// nothing else.
        /// </summary>
        private void SetIndexingFormat(IndexingFormatData indexingFormat)
        {
            this.CheckBoxDoc.IsChecked = this.CheckBoxMusic.IsChecked = this.CheckBoxVideo.IsChecked = this.CheckBoxImage.IsChecked =
                this.CheckBoxCode.IsChecked = this.CheckBoxZip.IsChecked = this.CheckBoxEtc.IsChecked = false;
            this.EtcAddExtensions.Text = string.Empty;
            // A category with no case below checks no box; the Etc box is set only from the extra
            // extensions.
            foreach (var category in indexingFormat.Indexing.Category)
            {
                switch (category)
                {
                    case IndexingCategory.DOCUMENT:
                        this.CheckBoxDoc.IsChecked = true;
                        break;
                    case IndexingCategory.MUSIC:
                        this.CheckBoxMusic.IsChecked = true;
                        break;
                    case IndexingCategory.VIDEO:
                        this.CheckBoxVideo.IsChecked = true;
                        break;
                    case IndexingCategory.IMAGE:
                        this.CheckBoxImage.IsChecked = true;
                        break;
                    case IndexingCategory.CODE:
                        this.CheckBoxCode.IsChecked = true;
                        break;
                    case IndexingCategory.ZIP:
                        this.CheckBoxZip.IsChecked = true;
                        break;
                }
            }

            // A null or empty list leaves Etc unchecked and the text empty, as set by the reset
            // above.
            if (indexingFormat.Indexing.AddExtensions != null && indexingFormat.Indexing.AddExtensions.Count > 0)
            {
                this.CheckBoxEtc.IsChecked = true;
                this.EtcAddExtensions.Text = this.GetAddExtensionString(indexingFormat.Indexing.AddExtensions);
            }
        }

        private string GetAddExtensionString(IEnumerable<string> extensions)
        {

            if (extensions != null)
            {
                // The fold is seeded with null and empty sequences return that seed;
                // ["pdf","hwp","txt"] becomes "pdf,hwp,txt". An empty entry leaves the running
                // text empty, so the next extension starts the list again.
                return extensions.Aggregate((string)null, (current, ext) => string.IsNullOrEmpty(current) ? ext : string.Format("{0},{1}", current, ext));
            }

            return null;
        }

        public IndexingTargetData GetIndexingTargetData()
        {
            var indexingTargetData = new IndexingTargetData()
            {
                Document = Convert.ToBoolean(CheckBoxDoc.IsChecked),
                Code = Convert.ToBoolean(CheckBoxCode.IsChecked),
                Image = Convert.ToBoolean(CheckBoxImage.IsChecked),
                Video = Convert.ToBoolean(CheckBoxVideo.IsChecked),
                Music = Convert.ToBoolean(CheckBoxMusic.IsChecked),
                Zip = Convert.ToBoolean(CheckBoxZip.IsChecked),
                Etc = Convert.ToBoolean(CheckBoxEtc.IsChecked)
            };

            // The list is built only when Etc is checked and the text is not blank; otherwise
            // EtcExtensionList keeps whatever the initializer gave it.
            if (CheckBoxEtc.IsChecked == true && !string.IsNullOrWhiteSpace(EtcAddExtensions.Text))
            {
                indexingTargetData.EtcExtensionList = new List<string>();
                // Spaces are removed before splitting, so " pdf, hwp" gives ["pdf","hwp"], while a
                // trailing comma as in "pdf," still adds an empty entry.
                var extensions = EtcAddExtensions.Text.Replace(" ", string.Empty).Split(',');
                indexingTargetData.EtcExtensionList.AddRange(extensions);
            }

            return indexingTargetData;
        }

        public void RefreshIndexingFormat()
        {
            // The agent call runs off the UI thread. ObserveOn(this) moves the result back onto
            // this control's dispatcher, which SetIndexingFormat needs because it writes to UI
            // elements.
            Observable
                .Start(() =>
                {
                    var agentApi = new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData());
                    return agentApi.GetIndexingFormat();
                })
                .ObserveOn(this)
                .Subscribe(SetIndexingFormat, exception =>
                {
                    // A failure is only logged, so the boxes keep their previous state.
                    LogUtil.Error(Logger, exception.Message, exception);
                });
        }
    }
}
