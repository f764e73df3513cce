/*
 * Backs the resource window's module lists. ToolModules, Modules and WindowModules read a
 * ToolModules object from GlobalConfig, while NativeModules holds a desktop entry followed by one
 * entry per fixed or removable drive. Init fills NativeModules through SetNativeModules and starts
 * a timer that runs DoRemoveNative, which adds drives that have appeared and removes ones that
 * have vanished. Both scans share the isDoRemove flag, so a tick returns at once while another
 * scan is in progress. UnInit empties the list and stops the timer, after which Init can rebuild
 * it.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Zenvelin.VelriVan.ViewModels
{
    public class ResourceViewModel : NotifyProperty
    {
        ToolModules toolModules = null;
        public ToolModules ToolModules
        {
            get
            {
                // A null result is not cached, so GlobalConfig is asked again on each read until
                // it returns a ToolModules.
                if (toolModules == null)
                {
                    toolModules = GlobalConfig.GetParams("ToolModules") as ToolModules;
                }
                return toolModules;
            }
        }

        public List<IContentModule> Modules
        {
            get
            {
                if (ToolModules == null)
                {
                    return null;
                }
                // Builds a new list on each read and leaves out the module whose ID equals MateId.
                return ToolModules.ContentModules.FindAll(x => x.ID != MateId);
            }
        }

        int nativeSelectIndex = -1;

        public int NativeSelectIndex
        {
            get
            {
                return nativeSelectIndex;
            }
            set
            {
                nativeSelectIndex = value;
                SetPropretyChanged(this, "NativeSelectIndex");
            }
        }

        ObservableCollection<IContentModule> nativeModules;

        public ObservableCollection<IContentModule> NativeModules
        {
            get
            {
                return nativeModules;
            }
            set
            {
                nativeModules = value;
                SetPropretyChanged(this, "NativeModules");
            }
        }

        public List<IWindowModule> WindowModules
        {
            get
            {
                if (ToolModules == null)
                {
                    return null;
                }
                return ToolModules.WindowModules;
            }
        }

        public GlobalProperty Global { get => GlobalProperty.Instance; }

        private const string MateId = "f7ccf7e0-3ce5-48e4-b7fa-b90fae0022af";
        private log4net.ILog log = LogManager.GetLogger("ResourceViewModel");

        public ResourceViewModel()
        {
            NativeModules = new ObservableCollection<IContentModule>();
        }

        bool isInit = false;
        public void Init()
        {
            if (!isInit)
            {
                // SetNativeModules is async void and not awaited. Init therefore starts the timer
                // while the drive scan may still be running, and isDoRemove keeps early ticks from
                // scanning at the same time.
                SetNativeModules();
                removeTimer = BasicUtil.SetDispatcherTimer(DoRemoveNative, 2000);
                removeTimer.Start();
                SetPropretyChanged(this, "Global");
                isInit = true;
            }
        }

        internal void UnInit()
        {
            try
            {
                if (isInit)
                {
                    // Clearing here lets a later Init add the desktop and the drives again without
                    // duplicates.
                    NativeModules.Clear();
                    removeTimer?.Stop();
                    isInit = false;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("UnInit error:{0}", e));
            }

        }

        /// <summary>
        /// Set the first time a drive reports the encryption-lock error, so that tip appears at
        /// most once per view model across both scans.
        /// </summary>
        bool isLockTips = false;

        public ResourceWindow ResourceWin
        {
            get
            {
                if (resourceWin == null)
                {
                    resourceWin = GlobalConfig.GetParams("ResourceWindow") as ResourceWindow;
                }
                return resourceWin;
            }
        }

        public bool IsInit
        {
            get => isInit;
        }

        private System.Windows.Threading.DispatcherTimer removeTimer = null;

        ResourceWindow resourceWin = null;

        private async void SetNativeModules()
        {
            try
            {
                // Raised before the first await, so a timer tick that arrives during this scan
                // skips its own pass.
                isDoRemove = true;
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The desktop entry is added first into the empty list, so it sits at index 0,
                // which DoRemoveNative selects when the selected drive disappears.
                ResourceModule moduleDesk = new ResourceModule("桌面", "icon_desktop", desktopPath, true);
                NativeModules.Add(moduleDesk);
                DriveInfo[] drivers = null;
                // Drive enumeration and volume-label reads run through Task.Run, so the caller is
                // not held while the system queries the drives.
                await Task.Run(() => { drivers = DriveInfo.GetDrives(); });
                foreach (DriveInfo driver in drivers)
                {
                    try
                    {
                        // Network, optical and other drive types are skipped; only fixed and
                        // removable drives get an entry.
                        if (driver.DriveType != DriveType.Fixed && driver.DriveType != DriveType.Removable)
                        {
                            continue;
                        }
                        string flagLabel = string.Empty;
                        await Task.Run(() =>
                        {
                            flagLabel = driver.VolumeLabel;
                        });
                        // An unlabeled fixed drive gets the default label 本地磁盘, while an unlabeled
                        // removable drive keeps an empty label.
                        if (string.IsNullOrEmpty(flagLabel) && driver.DriveType == DriveType.Fixed)
                        {
                            flagLabel = "本地磁盘";
                        }
                        // The root path is split on backslashes to get the drive name. A drive
                        // labeled Data at C:\ becomes Data(C:), and an unlabeled removable drive
                        // at E:\ becomes (E:).
                        string driverName = driver.RootDirectory.FullName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        flagLabel = $"{flagLabel}({driverName})";
                        string iocName = "icon_cipan";
                        bool canExpand = true;
                        // Removable drives get the icon_Upan icon and cannot be expanded; fixed
                        // drives get icon_cipan and can be expanded.
                        if (driver.DriveType == DriveType.Removable)
                        {
                            iocName = "icon_Upan";
                            canExpand = false;
                        }
                        ResourceModule module = new ResourceModule(flagLabel, iocName, driver.RootDirectory.FullName, canExpand);
                        NativeModules.Add(module);
                    }
                    catch (Exception e)
                    {
                        // Each drive fails on its own: the error is logged and the loop moves on
                        // to the next drive. A message containing the encryption-lock text also
                        // shows the tip, once.
                        if (e.Message.Contains("驱动器加密已锁定") && !isLockTips)
                        {
                            isLockTips = true;
                            TipWindow.Show("驱动器加密已锁定该驱动器。必须从控制面板解除此驱动器锁定。", ResourceWin);
                        }
                        log.Error(string.Format("SetNativeModules:{0}", e));
                    }
                }
                return;
            }
            catch (Exception e)
            {
                log.Error(string.Format("SetNativeModules error: {0}", e));
            }
            finally
            {
                isDoRemove = false;
            }
        }

        private bool isDoRemove = false;

        private async void DoRemoveNative()
        {
            // Returns when another scan holds isDoRemove, so a tick does not start a pass while
            // another pass is still in progress.
            if (isDoRemove)
            {
                return;
            }
            try
            {
                isDoRemove = true;
                List<string> driveNames = new List<string>();
                DriveInfo[] drivers = null;
                await Task.Run(() => { drivers = DriveInfo.GetDrives(); });
                foreach (DriveInfo driver in drivers)
                {
                    try
                    {
                        if (driver.DriveType != DriveType.Fixed && driver.DriveType != DriveType.Removable)
                        {
                            continue;
                        }
                        string flagLabel = string.Empty;
                        await Task.Run(() =>
                        {
                            flagLabel = driver.VolumeLabel;
                        });
                        if (string.IsNullOrEmpty(flagLabel) && driver.DriveType == DriveType.Fixed)
                        {
                            flagLabel = "本地磁盘";
                        }
                        // Labels are built exactly as in SetNativeModules, so they can be matched
                        // against the existing entries.
                        string driverName = driver.RootDirectory.FullName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        flagLabel = $"{flagLabel}({driverName})";
                        // A drive counts as present if any entry's display name contains its
                        // label; only unmatched drives get a new entry.
                        var modules = NativeModules.Where(s => s.DisplayName.Contains(flagLabel)).ToList();
                        if (modules == null || modules.Count == 0)
                        {
                            string iocName = "icon_cipan";
                            bool canExpand = true;
                            if (driver.DriveType == DriveType.Removable)
                            {
                                iocName = "icon_Upan";
                                canExpand = false;
                            }
                            ResourceModule module = new ResourceModule(flagLabel, iocName, driver.RootDirectory.FullName, canExpand);
                            NativeModules.Add(module);
                        }
                        // Every fixed or removable drive that is read without error is recorded
                        // here, whether or not it was just added.
                        driveNames.Add(flagLabel);
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("驱动器加密已锁定") && !isLockTips)
                        {
                            isLockTips = true;
                            TipWindow.Show("驱动器加密已锁定该驱动器。必须从控制面板解除此驱动器锁定。", ResourceWin);
                        }
                        log.Error(string.Format("DoRemoveNative 读取磁盘:{0}", e));
                    }

                }
                // The minus one accounts for the desktop entry. With desktop, C and D listed and
                // both drives found, 3 - 1 equals 2 and nothing is removed. If E was listed but is
                // gone, 4 - 1 differs from 2 and the removal pass runs.
                if (NativeModules.Count - 1 != driveNames.Count)
                {
                    // Removals are gathered first, because NativeModules cannot be changed while
                    // it is being enumerated.
                    List<IContentModule> removeList = new List<IContentModule>();
                    foreach (IContentModule m in NativeModules)
                    {
                        // This match is exact, unlike the Contains test above, and the entry named
                        // 桌面 is always kept.
                        if (!driveNames.Contains(m.DisplayName) && !m.DisplayName.Equals("桌面"))
                        {
                            removeList.Add(m);
                        }
                    }
                    foreach (IContentModule m in removeList)
                    {
                        try
                        {
                            // A selected entry that is about to be removed moves NativeSelectIndex
                            // to 0, the desktop entry's position.
                            if (m.IsSelect)
                            {
                                this.NativeSelectIndex = 0;
                            }
                            NativeModules.Remove(m);
                        }
                        catch (Exception e)
                        {
                            log.Error(string.Format("DoRemoveNative 移除磁盘:{0}", e));
                        }
                    }
                }
                return;
            }
            catch (Exception e)
            {
                log.Error(string.Format("DoRemoveNative:{0}", e));
            }
            finally
            {
                isDoRemove = false;
            }
        }
    }
}
