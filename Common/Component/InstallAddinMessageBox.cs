using System;
using System.Diagnostics;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Component
{
    /// <summary>
    /// Tells the user that PowerPoint lacks the add-in that shows the courseware and offers to
    /// install it (RGAddin.exe /S, elevated); the file then opens once the installer ends.
    /// </summary>
    public static class InstallAddinMessageBox
    {
        /// <param name="isScreen">on the classroom display the box stands alone on top</param>
        /// <param name="filePath">the file to open after installing; empty opens none</param>
        public static void ShowMessage(Window owner, bool isScreen, string filePath)
        {
            MessageBoxResult result = MateMessageBox.Show(new MsgInfo
            {
                FirstMsg = SR.GetString("放映课件需要安装PPT插件"),
                SecMsg = SR.GetString("是否现在安装？"),
                Owner = isScreen ? null : owner,
                BtnType = MessageBoxButton.OKCancel,
                BIcon = MessageBoxImage.Warning,
                OkContent = SR.GetString("安装"),
            });
            if (result != MessageBoxResult.OK)
            {
                return;
            }
            try
            {
                Process process = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = System.IO.Path.Combine(Constants.LocalFolder, "RGAddin.exe"),
                        Verb = "runas",
                        WorkingDirectory = Constants.LocalFolder,
                        UseShellExecute = true,
                        Arguments = "/S",
                    },
                };
                process.Exited += (s, e) =>
                {
                    if (process.ExitCode == 0 && !string.IsNullOrEmpty(filePath))
                    {
                        FileUtil.StartProcess("explorer.exe", "\"" + filePath + "\"");
                    }
                };
                process.Start();
            }
            catch (Exception ex)
            {
                // declining the elevation prompt lands here too
                LogUtil.Log.Error("InstallAddinMessageBox", ex);
            }
        }
    }
}
