/*
 * Shows the device's fixed drives as a lazily loaded tree of check boxes and keeps a list of
 * folders to index in step with the user's checks. RefreshFolderData fetches the stored folder
 * list from the agent API off the UI thread, then InitRootFolder reads the drives and builds root
 * nodes whose state comes from GetCheckState. Expanding a node reads its subfolders once,
 * replacing a placeholder child. Check and uncheck handlers push the state down to loaded
 * children, update the shared list and recompute the parent through CheckNodeState, with
 * _checkEventFlag muting the handlers during that cascade.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AppFramework.Utils;
using log4net;
using WpfBaseLibrary.Controls.Tree;
using BelsaLor.Api.Agent;
using BelsaLor.Env;
using BelsaLor.Controls.Message;
using BelsaLor.Localization;
using System;
using BelsaLor.Utils;

namespace BelsaLor.Controls.Env.IndexingTarget {
    /// <summary>
    /// IndexingTargetFolderTreeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IndexingTargetFolderTreeView : UserControl
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Child placeholder that marks a node whose subfolders have not been read yet; every test
        /// for it in this class compares by reference.
        /// </summary>
        private readonly object _dummyNode;

        /// <summary>
        /// Folders chosen for indexing, replaced as a whole by each refresh and edited in place by
        /// the check handlers; AddPath keeps only the topmost folder of a checked branch.
        /// </summary>
        private List<string> _indexingFolderList;
        public List<string> IndexingFolderList
        {
            // Returns the live list, so a caller sees later check changes rather than a snapshot;
            // it is null until the first refresh succeeds.
            get { return _indexingFolderList; }
        }

        /// <summary>
        /// Set once the tree is built and cleared when the folder list fails to load, so the Loaded
        /// handler fetches again only before the first success or after a failure.
        /// </summary>
        private bool _isLoaded;

        public IndexingTargetFolderTreeView()
        {
            InitializeComponent();
        }

        private void InitRootFolder()
        {
            // Cleared at once, before the drive read finishes, so a refresh never appends to the
            // old nodes.
            IndexingTargeTreeView.Items.Clear();

            // Drives are read on a background scheduler; ObserveOn(this) brings the result back to
            // the control's dispatcher, since tree items may only be touched there.
            Observable.Start(() =>
            {
                return DriveInfo.GetDrives();
            }).ObserveOn(this).Subscribe(result =>
            {
                foreach (var driveInfo in result)
                {
                    // Only fixed disks are listed; removable, network and optical drives are
                    // skipped.
                    if (driveInfo.DriveType != DriveType.Fixed)
                        continue;

                    // Header and Tag both hold the drive root name, such as C:\; Tag is the path
                    // every later handler reads.
                    var item = new CheckBoxTreeViewItem
                    {
                        Header = driveInfo.Name,
                        Tag = driveInfo.Name,
                        IsChecked = this.GetCheckState(driveInfo.Name)
                    };

                    // One placeholder child makes the node expandable without reading its folders
                    // yet.
                    item.Items.Add(_dummyNode);
                    item.Expanded += this.FolderExpended;
                    item.Checked += this.TreeViewItemOnChecked;
                    item.Unchecked += this.TreeViewItemOnUnchecked;

                    this.IndexingTargeTreeView.Items.Add(item);
                }
            
                //모두 로딩 완료시.
                this.IndexingTargeTreeView.Visibility = Visibility.Visible;
                this.ErrorMsgBlock.Visibility = Visibility.Collapsed;
                _isLoaded = true;
            }, IndexingFolderViewError);
        }

        private void FolderExpended(object sender, RoutedEventArgs routedEventArgs)
        {
            var item = (CheckBoxTreeViewItem) sender;

            // Loads children only the first time: once the placeholder is gone, expanding again
            // keeps the existing nodes and their check states.
            if (item.Items.Count != 1 || item.Items[0] != _dummyNode) 
                return;

            // The placeholder is removed before the async read, so a second expand while loading
            // fails the test above and starts no second read.
            item.Items.Clear();

            var path = item.Tag.ToString();
            Observable.Start(() =>
            {
                return new DirectoryInfo(path).GetDirectories();
            }).ObserveOn(this).Subscribe(result =>
            {
                foreach (var directoryInfo in result)
                {
                    if (IsSystemOrHidden(directoryInfo))
                    {
                        continue;
                    }

                    var treeViewItem = new CheckBoxTreeViewItem()
                    {
                        Header = directoryInfo.Name.Substring(directoryInfo.Name.LastIndexOf("\\", StringComparison.Ordinal) + 1),
                        Tag = directoryInfo.FullName
                    };

                    // A fully checked parent makes every new child checked; otherwise, an
                    // indeterminate parent included, each child looks up its own state in the
                    // stored list.
                    if (item.IsChecked == true)
                    {
                        treeViewItem.IsChecked = true;
                    }
                    else
                    {
                        treeViewItem.IsChecked = this.GetCheckState(directoryInfo.FullName);
                    }

                    treeViewItem.Items.Add(_dummyNode);

                    treeViewItem.Expanded += this.FolderExpended;
                    treeViewItem.Checked += this.TreeViewItemOnChecked;
                    treeViewItem.Unchecked += this.TreeViewItemOnUnchecked;

                    item.Items.Add(treeViewItem);
                }
            }, exception =>
            {
                // The placeholder goes back and the node closes, so the next expand reads again.
                LogUtil.Error(Logger, exception.Message, exception);
                item.Items.Add(_dummyNode);
                item.IsExpanded = false;
                MsgBox.Show(exception.Message);
            });
        }

        private void TreeViewItemOnUnchecked(object sender, RoutedEventArgs routedEventArgs)
        {
            // False while a cascade is under way, so children changed in code don't each rewrite
            // the list and recompute their parent.
            if(!_checkEventFlag)
                return;

            var node = sender as CheckBoxTreeViewItem;

            // Only loaded children are cascaded; unloaded ones take the parent's state when they
            // are expanded.
            if (node.Items.Count > 0 && node.Items[0] != _dummyNode)
            {
                // An indeterminate node leaves its children as they are; only a real uncheck
                // clears them.
                if (node.IsChecked != null)
                {
                    _checkEventFlag = false;
                    ChangeChildNodeCheckStatus(node, false);
                    _checkEventFlag = true;
                }
            }

            // Unchecked by the user, a partial node drops the folders stored under it as well.
            if (node.IsChecked == false)
            {
                RemoveContainPath(node.Tag.ToString());
            }

            // A root node has the tree view itself as parent, so only its own entry is removed; a
            // subfolder makes its parent recompute instead.
            var parentNode = node.Parent;

            if (parentNode is CheckBoxTreeView)
            {
                //root folder check
                RemoveEqualsPath(node.Tag.ToString());
            }
            else if (parentNode is CheckBoxTreeViewItem)
            {
                //sub folder check case.
                CheckNodeState((CheckBoxTreeViewItem) parentNode);
            }
        }

        private void TreeViewItemOnChecked(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!_checkEventFlag)
                return;

            var node = sender as CheckBoxTreeViewItem;

            // Checking cascades true to loaded children with the handlers muted; the list needs
            // only this folder, since AddPath then drops every stored path under it.
            if (node.Items.Count > 0 && node.Items[0] != _dummyNode)
            {
                _checkEventFlag = false;
                ChangeChildNodeCheckStatus(node, true);
                _checkEventFlag = true;
            }

            var parentNode = node.Parent;

            if (parentNode is CheckBoxTreeView)
            {
                //root folder check.
                AddPath(StringUtil.NormalizePath(node.Tag.ToString()));
            }
            else if (parentNode is CheckBoxTreeViewItem)
            {
                //sub folder check case.
                AddPath(StringUtil.NormalizePath(node.Tag.ToString()));
                // The parent is recomputed after the add, so it sees this child as checked and can
                // fold all its children into one entry.
                CheckNodeState((CheckBoxTreeViewItem)parentNode);
            }
         }

        /// <summary>
        /// Sets the state on every loaded descendant, depth first, stopping at a node whose first
        /// child is the placeholder.
        /// </summary>
        private void ChangeChildNodeCheckStatus(CheckBoxTreeViewItem node, bool ? status)
        {
            if (node.Items.Count <= 0 || node.Items[0] == _dummyNode)
                return;

            foreach (CheckBoxTreeViewItem item in node.Items)
            {
                item.IsChecked = status;

                if (item.Items.Count > 0)
                    ChangeChildNodeCheckStatus(item, status);
            }
        }

        /// <summary>
        /// 상위 노드 상태 변경.
        /// </summary>
        /// <param name="node"></param>
        private void CheckNodeState(CheckBoxTreeViewItem node)
        {
            var checkedCount = 0;
            var lockedCount = 0;
            var checkedList = new List<string>();
            var uncheckList = new List<string>();

            if (node.Items.Count == 1 && node.Items[0] == _dummyNode)
                return;

            // Tallies the children to decide the parent's state and rewrite the list in one of
            // four ways: all checked, none checked with some indeterminate, some checked, or
            // nothing selected.
            foreach (CheckBoxTreeViewItem item in node.Items)
            {
                if (item.IsChecked == null)
                {
                    lockedCount++;
                    uncheckList.Add(StringUtil.NormalizePath(item.Tag.ToString()));
                }

                if (item.IsChecked == true) 
                {
                    checkedCount++;
                    checkedList.Add(StringUtil.NormalizePath(item.Tag.ToString()));
                }
                else
                {
                    uncheckList.Add(StringUtil.NormalizePath(item.Tag.ToString()));
                }
            }

            // Example: C:\A with children B and C, both checked: C:\A\B and C:\A\C are removed by
            // RemoveContainPath and C:\A alone is stored.
            if (checkedCount == node.Items.Count)
            {
                //모두 체크된경우
                RemoveContainPath(node.Tag.ToString());
                AddPath(StringUtil.NormalizePath(node.Tag.ToString()));
                node.IsChecked = true;
            }
            else if (checkedCount == 0 && lockedCount > 0)
            {
                //unchecked 와 lock이 있다.
                foreach (var path in uncheckList)
                {
                    RemoveEqualsPath(path);
                }

                // Indeterminate children keep their deeper entries, because only exact matches
                // were removed above, so the parent shows as partly selected.
                node.IsChecked = null;
            }

            else if (checkedCount > 0)
            {
                // Example: with B checked and C unchecked, C:\A\B is stored, an exact C:\A\C entry
                // is dropped, and C:\A becomes indeterminate.
                foreach (var path in uncheckList)
                {
                    RemoveEqualsPath(path);
                }

                foreach (var path in checkedList)
                {
                    AddPath(path);
                }

                node.IsChecked = null;
            }
            else
            {
                // No child checked or partial: the parent's own entry and every entry under it go,
                // and it shows unchecked.
                RemoveContainPath(node.Tag.ToString());
                node.IsChecked = false;
            }
        }

        /// <summary>
        /// Folders with the System or Hidden attribute are left out of the tree.
        /// </summary>
        private bool IsSystemOrHidden(DirectoryInfo dir)
        {
            if ((dir.Attributes & FileAttributes.System) == FileAttributes.System)
                return true;

            if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                return true;

            return false;
        }

        private bool ? GetCheckState(string folderPath)
        {
            if (folderPath == null)
                return false;

            bool? isChecked = false;

            var normalizedFolderPath = StringUtil.NormalizePath(folderPath);
            // An exact match returns checked at once; otherwise any stored path under this one
            // makes it indeterminate, e.g. "C:\A\B" for "C:\A" but not "C:\AB".
            foreach (var path in _indexingFolderList)
            {
                var normalizedPath = StringUtil.NormalizePath(path);
                if (normalizedPath.Equals(normalizedFolderPath))
                {
                    isChecked = true;
                    break;
                }

                if (IsUnder(normalizedPath, normalizedFolderPath))
                {
                    isChecked = null;
                }
            }
            return isChecked;
        }

        private void RemoveContainPath(String containPath)
        {
            var normalizePath =  StringUtil.NormalizePath(containPath);
            // Removes the entry equal to the folder and every entry below it, comparing normalized
            // forms; matches are collected first because the list can't change while it is
            // enumerated.
            var removeList = new List<string>();
            
            foreach (var path in _indexingFolderList)
            {
                var normalizeIndexingPath =  StringUtil.NormalizePath(path);
                if (normalizeIndexingPath.Equals(normalizePath) || IsUnder(normalizeIndexingPath, normalizePath))
                {
                    removeList.Add(path);
                }
            }

            foreach (var s in removeList)
            {
                _indexingFolderList.Remove(s);
            }
        }

        /// <summary>
        /// Whether a normalized path lies below a normalized folder.
        /// </summary>
        private static bool IsUnder(string path, string folder)
        {
            // The separator is appended so a sibling sharing a prefix, like C:\AB against C:\A, is
            // not counted as below it.
            return path.StartsWith(folder + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Unlike RemoveContainPath, this leaves deeper entries alone, so a partly checked subtree
        /// keeps its inner selections.
        /// </summary>
        private void RemoveEqualsPath(String path)
        {
            var normalizePath =  StringUtil.NormalizePath(path);
            var removeList = new List<string>();

            foreach (var currentPath in _indexingFolderList)
            {
                var normalizeIndexingPath =  StringUtil.NormalizePath(currentPath);
                if (normalizeIndexingPath.Equals(normalizePath))
                {
                    removeList.Add(currentPath);
                }
            }

            foreach (var s in removeList)
            {
                _indexingFolderList.Remove(s);
            }
        }

        private void AddPath(string path)
        {
            // Dropping the folder and its descendants first keeps duplicates and already covered
            // paths out of the list. Example: with C:\A\B stored, adding C:\A leaves only C:\A.
            this.RemoveContainPath(path);
            _indexingFolderList.Add(path);
        }

        private void IndexingTargetFolderTreeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters the visual tree; the flag
            // stops a reload unless the last attempt failed.
            if (_isLoaded) return;
            RefreshFolderData();
        }

        private bool _checkEventFlag = true;

        public void RefreshFolderData()
        {
            try
            {
                Observable.Start(() =>
                {
                    // Queried off the UI thread for the current device; the tree is built only
                    // after the list arrives, because every node's first state is read from it.
                    return new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData()).GetIndexingFolderList();
                }).ObserveOn(this).Subscribe(result =>
                {
                    this._indexingFolderList = result;
                    this.InitRootFolder();
                },
                exception =>
                {
                    // Resetting the flag lets the next Loaded event retry the fetch.
                    _isLoaded = false;
                    IndexingTargeTreeView.Items.Clear();
                    IndexingFolderViewError(exception);
                });
            }
            catch (Exception e)
            {
                // Catches only failures while setting up the pipeline; errors from the query
                // itself arrive in the error callback above.
                LogUtil.Error(Logger, e.Message, e);
            }
        }

        /// <summary>
        /// Shared error path for the folder-list and drive reads: swaps the tree for a message
        /// naming the current device.
        /// </summary>
        private void IndexingFolderViewError(Exception e)
        {
            this.ErrorMsgBlock.Text = string.Format(Localize.s34_error_cannot_read_folder, SharedData.Instance.GetCurrentDeviceInfoData().DeviceName);
            this.ErrorMsgBlock.Visibility = Visibility.Visible;
            this.IndexingTargeTreeView.Visibility = Visibility.Collapsed;
        }
    }
}
