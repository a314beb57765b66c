/*
 * A WPF control where the user chooses folders and file types for indexing on the current device,
 * then applies them through the agent API. Clicking apply checks both choices first and stops at
 * the first failed check, with a toast. If both pass, it shows a loading indicator and sends the
 * file types, then the folders, off the UI thread. The result returns on the dispatcher, which
 * posts a toast and hides the indicator; on failure both child views are reloaded.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AppFramework.Notification;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;

namespace  BelsaLor.Controls.Env.IndexingTarget
{
public partial class IndexingTargetController : UserControl
{
private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

public IndexingTargetController()
{
InitializeComponent();
// If reading the device info fails, the error is logged and the titles stay unset.
InitTitleMessage();
}

private void InitTitleMessage()
{
try
{
var name = SharedData.Instance.GetCurrentDeviceInfoData().DeviceName;
this.FolderTitleBlock.Text = string.Format(Localize.s24_text_set_folder, name);
this.FileTypeTitleBlock.Text = Localize.s24_text_set_filetype;
}
catch (Exception ex)
{
LogUtil.Error(Logger, ex.Message, ex);
}
}

private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
{
if (!CheckIndexingFolderList()) return;
if (!CheckIndexingFileType()) return;

// Both values are read here on the UI thread, so the background work uses captured data instead of
// touching the views.
var folderList = this.IndexingFolderView.IndexingFolderList;
var fileType = this.IndexingFileTypeView.GetIndexingTargetData();

IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

Observable.Start(() =>
{
var agent = new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData());
agent.SetIndexingFormat(fileType);
// If this call throws, the file type setting sent just before it has already gone out.
agent.SetIndexingFolderList(folderList);
})
.ObserveOnDispatcher()
.Subscribe(unit =>
{
NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", Localize.s24_toast_apply_successfully);
IndicatorWindow.HideLoadingIndicator(this);
},
exception =>
{
NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", Localize.s24_error_apply_failed);
IndicatorWindow.HideLoadingIndicator(this);
// Reloads both views after a failed apply.
RefreshData();
}
);
}

private void RefreshData()
{
this.IndexingFolderView.RefreshFolderData();
this.IndexingFileTypeView.RefreshIndexingFormat();
}

private bool CheckIndexingFolderList()
{
var folderList = this.IndexingFolderView.IndexingFolderList;

// A null or empty folder list fails the check.
if (folderList != null && folderList.Count > 0)
{
return true;
}
NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", Localize.s24_error_select_folder);
return false;
}

private bool CheckIndexingFileType()
{
var fileType = this.IndexingFileTypeView.GetIndexingTargetData();

// Etc counts only with at least one extension, so Etc alone with an empty list fails.
if (fileType.Document || fileType.Image || fileType.Music ||
fileType.Video || fileType.Zip || fileType.Code ||
(fileType.Etc && fileType.EtcExtensionList != null && fileType.EtcExtensionList.Count > 0))
{
return true;
}
NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", Localize.s24_error_at_least_one);
return false;
}
}
}
