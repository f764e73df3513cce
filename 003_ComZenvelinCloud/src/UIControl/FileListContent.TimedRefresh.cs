/*
 * Filters the cloud file list by file type and search text, keeps the empty-state and result-count
 * labels in step, and regularly pulls the user's file list from the server to merge into
 * CloudGlobal.Instance.AllModels. InitTimer starts a timer built around TimerTick. Unless a drag
 * is in progress, each tick starts GetAllModel and ReflesUI on threads through
 * BasicUtil.SetThreads. The fetch passes LastCheckTime, links each entry to its parent and queues
 * the merge onto the application dispatcher. LoginOut resets LastCheckTime and clears the transfer
 * lists, and UnInitTimer stops the timer, which the fetch also does when the server answers with
 * code 2401.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.RequestMsg;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// mouse 按下 冲突
        /// </summary>
        private static bool isFirstDown = true;
        #region 初始化方法

        /// <summary>
        /// Sets IsVisibility on every model rather than rebuilding the list. Example: with index 2
        /// and search "abc", a FileType 2 model named "abc.ppt" is shown, and a FileType 3 model is
        /// hidden whatever its name.
        /// </summary>
        public void ShowFileType(int index)
        {
            try
            {
                // Index 0 means every type, filtered by search text only. The early return still
                // runs the finally block.
                if (index == 0)
                {
                    CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
                    {
                        if (this.txtSearch == null || f.Name.Contains(txtSearch.Text) || string.IsNullOrEmpty(txtSearch.Text))
                        {
                            f.IsVisibility = true;
                        }
                        else
                        {
                            f.IsVisibility = false;
                        }
                    });
                    return;
                }
                CloudGlobal.Instance.CloudFileModels.ToList().ForEach(m =>
                {
                    // Models whose FileType is 0 pass the type check for any index, so only the
                    // search text can hide them.
                    if ((int)m.FileType == index || (int)m.FileType == 0)
                    {
                        if (this.txtSearch == null || m.Name.Contains(txtSearch.Text) || string.IsNullOrEmpty(txtSearch.Text))
                        {
                            m.IsVisibility = true;
                        }
                        else
                        {
                            m.IsVisibility = false;

                        }
                    }
                    else
                    {
                        m.IsVisibility = false;
                    }
                });
            }
            finally
            {
                // Runs after both paths, so the count and empty-state labels always reflect the
                // visibility just set. The result count is written only while search text is
                // present.
                if (this.txtSearch != null && !string.IsNullOrEmpty(this.txtSearch.Text))
                {
                    tbSearch.Text = CloudGlobal.Instance.CloudFileModels.Where(w => w.IsVisibility).Count().ToString() + "个结果";
                }
                if (CloudGlobal.Instance.CloudFileModels.Count > 0)
                {
                    // Models exist but none are visible, so the empty grid is shown with a
                    // no-match message.
                    if (CloudGlobal.Instance.CloudFileModels.Where(w => w.IsVisibility).Count() <= 0)
                    {
                        gridEmpty.Visibility = Visibility.Visible;
                        labelEmpty.Content = "没有匹配的文件";
                    }
                    else
                    {
                        gridEmpty.Visibility = Visibility.Hidden;
                        labelEmpty.Content = (this.txtSearch != null && !string.IsNullOrEmpty(this.txtSearch.Text)) ? "暂无搜索结果" : SR.GetString("Add Resources");
                    }
                }
                else
                {
                    // No models at all: the empty grid is shown and the toolbar is hidden only
                    // during a search. Otherwise only the label text changes.
                    if (this.txtSearch != null && !string.IsNullOrEmpty(this.txtSearch.Text))
                    {
                        gridEmpty.Visibility = Visibility.Visible;
                        gridTool.Visibility = Visibility.Hidden;
                    }
                    labelEmpty.Content = (this.txtSearch != null && !string.IsNullOrEmpty(this.txtSearch.Text)) ? "暂无搜索结果" : SR.GetString("Add Resources");
                }
                // The whole collection is handed over, hidden models included, so largeFile has to
                // honour IsVisibility itself.
                largeFile.SetFiles(CloudGlobal.Instance.CloudFileModels);
            }

        }

        #region 定时器拉取内容
        public void InitTimer()
        {
            // The timer is created once and restarted on later calls. UnInitTimer nulls it, so the
            // next call builds a new one.
            if (TimerData == null)
            {
                TimerData = BasicUtil.SetTimers(TimerTick, 10000, true);
            }
            TimerData.Start();
        }

        private void TimerTick()
        {
            log.Debug("Cloud Timer Begin");

            // While a drop is in progress the whole tick is skipped, with neither a fetch nor a
            // refresh.
            if (CloudGlobal.Instance.CloudFileModels.IsDroping)
            {
                log.Info("因为正在拖动，所以定时刷新任务暂停");
                return;
            }
            // Both are started without waiting, so ReflesUI does not wait for this tick's fetch or
            // merge to finish.
            BasicUtil.SetThreads(GetAllModel);
            BasicUtil.SetThreads(ReflesUI);
        }

        public async void GetAllModel()
        {
            log.Debug($"Cloud GetAllModel() Begin:");
            // The End log only means the request finished. The merge was queued with BeginInvoke
            // and may not have run yet.
            await AsyncGetAllMedel();
            log.Debug($"Cloud GetAllModel() End:");
        }

        private async Task AsyncGetAllMedel(bool isUsedInCloud = true)
        {
            // Passing false sends null instead of LastCheckTime.
            var resultTask = await CloudDiskWebInterfaces.Main.GetUserFileList(null, isUsedInCloud ? LastCheckTime : null);
            if (resultTask.Success)
            {
                log.Debug($"GetUserFileList AllModel Success");
                // LastCheckTime is taken from the response before the merge runs.
                LastCheckTime = resultTask.LastModifiedTime;
                resultTask.Content.ToList().ForEach(g =>
                {
                    // Root entries get a synthetic parent with Id 0 and ParentId -1. Other entries
                    // look up their parent in the same response and get null if it is absent.
                    if (g.ParentId == 0)
                    {
                        g.ParentModel = new CloudFileModel()
                        {
                            Id = 0,
                            Name = "我的课件",
                            IsDir = true,
                            ParentId = -1
                        };
                    }
                    else
                    {
                        g.ParentModel = resultTask.Content.FirstOrDefault(f => f.Id == g.ParentId);
                    }
                });

                // An empty response sets IsCloudEmpty and clears AllModels on the calling thread,
                // before the queued merge runs.
                if (resultTask.Content.Count <= 0)
                {
                    Constants.IsCloudEmpty = true;
                    CloudGlobal.Instance.AllModels.Clear();
                }
                log.Debug($"Cloud AllModel BeginInvoke Begin");
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    // A non-empty AllModels is updated in place. An empty one is replaced by the
                    // response list itself.
                    if (CloudGlobal.Instance.AllModels.Count > 0)
                    {
                        var index = 0;
                        lock (CloudGlobal.Instance.AllModels)
                        {
                            // index follows each entry's position in the response and advances
                            // even for skipped entries. Example: with [A root, B whose parent is
                            // absent, C root and new], A is updated, B is skipped, and C is
                            // inserted at position 2.
                            resultTask.Content.ToList().ForEach(r =>
                            {
                                // Only entries whose parent is in this response, or which sit at
                                // the root, are merged.
                                if (resultTask.Content.ToList().Exists(ist => ist.Id == r.ParentId) || r.ParentId == 0)
                                {
                                    CloudFileModel playList = CloudGlobal.Instance.AllModels.FirstOrDefault(g => g.Id == r.Id);
                                    if (playList != null)
                                    {
                                        // Only these seven fields are copied, so the existing
                                        // object keeps its other state, such as HasSync and
                                        // ParentModel.
                                        playList.Name = r.Name;
                                        playList.ParentId = r.ParentId;
                                        playList.Md5 = r.Md5;
                                        playList.LastModifiedDate = r.LastModifiedDate;
                                        playList.FileAddress = r.FileAddress;
                                        playList.ThumbnailAdress = r.ThumbnailAdress;
                                        playList.FileSize = r.FileSize;
                                    }
                                    else
                                    {
                                        CloudGlobal.Instance.AllModels.Insert(index, r);
                                    }
                                }
                                index++;
                            });
                        }
                        log.Debug($"Cloud lock AllModel End");
                    }
                    else
                    {
                        CloudGlobal.Instance.AllModels = resultTask.Content;
                    }
                    // Iterates a copy so that removing from AllModels does not disturb the
                    // enumeration. Models missing from the response are dropped only when their
                    // HasSync is Normal or None; models in other sync states are kept.
                    var cloudWatiDeleteModel = new List<CloudFileModel>(CloudGlobal.Instance.AllModels);
                    cloudWatiDeleteModel.ForEach(f => {
                        if (f.HasSync == HasSync.Normal || f.HasSync == HasSync.None)
                        {
                            if (resultTask.Content.Find(x => x.Id == f.Id) == null)
                            {
                                CloudGlobal.Instance.AllModels.Remove(f);
                            }
                        }
                    });
                    // After the merge the active search is reapplied through the parent control,
                    // but only for cloud-use calls.
                    if (isUsedInCloud && parentControl != null && !string.IsNullOrEmpty(this.txtSearch.Text))
                    {
                        parentControl.SearchModel();
                    }
                    log.Debug($"Cloud AllModel BeginInvoke End");
                }));
            }
            else
            {
                // Code 1601 ends silently. Code 2401 stops the timer, so no ticks run until
                // InitTimer is called again. Any other failure is logged.
                if (resultTask.Code == 1601)
                {
                    return;
                }
                if (resultTask.Code == 2401)
                {
                    UnInitTimer();
                    return;
                }
                log.Error("GetAllModel:" + resultTask.Message);
            }
        }

        #endregion


        private void SendInitedMsg(bool inited)
        {
            // The request is wrapped in a dictionary whose "type" key holds CLOUD_PPTDOWNLOADFILE
            // and whose payload key is the PPTDOWNLOADFILE name. It is then serialized to JSON and
            // sent over the pipe.
            var req = new PPTDownloadFileMsg
            {
                Request = RequestType.IsCloudOpened,
                CloudInitialied = inited
            };
            var dic = new Dictionary<string, object>
            {
                { "type", PipeMsgType.CLOUD_PPTDOWNLOADFILE },
                { PipeMsgType.PPTDOWNLOADFILE.ToString(), req }
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic), null, true);
        }

        public void LoginOut()
        {
            breadPath.SelectedIndex = 0;
            // Clearing LastCheckTime makes the next fetch pass null instead of a time.
            LastCheckTime = null;
            isLastbreadPath = true;
            downLoadFiles.Clear();
            FilesUpLoading.Clear();
            CloudGlobal.Instance.FilesDownloading.Clear();
            // Signals both events so that anything waiting on them is released after the queues
            // are cleared.
            autoreflesh.Set();
            autoupload.Set();
        }

        public void UnInitTimer()
        {
            log.Debug($"Cloud UnInitTimer");
            // Works when no timer exists.
            TimerData?.Stop();
            TimerData = null;
        }

        /// <summary>
        /// 转到我的资源
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="eventData">事件数据</param>
        public void GoToMyResource(object sender, EventCore.IEventData eventData)
        {
            // Empties the displayed list and selects the first breadcrumb before refreshing.
            CloudGlobal.Instance.CloudFileModels.Clear();
            this.breadPath.SelectedIndex = 0;
            ReflesUI();
        }
        #endregion

        #region Mouse
        private void PopFileOperate_Opened(object sender, EventArgs e)
        {
            this.isDownOnFiles = false;
            // Records the mouse position relative to largeFile when the popup opens, and clears
            // the flag for a press on the files.
            startPos = Mouse.GetPosition(this.largeFile);
        }
        #endregion
    }
}
