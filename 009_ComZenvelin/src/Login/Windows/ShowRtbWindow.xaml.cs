/*
 * Displays an RTF document in a RichTextBox. The path defaults to the privacy policy file in the
 * application base folder. On Loaded, the minimize button is collapsed, the file is copied into
 * the cache's Other folder, and that copy is loaded. A missing file or a failed copy or load shows
 * a message and closes the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// ShowRtbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShowRtbWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate lets PropertyChanged be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// 读取PATH
        /// </summary>
        private string loadPath = "";

        public ShowRtbWindow( string path = "")
        {
            InitializeComponent();

            loadPath = path;
            // With no path given, the privacy policy is taken from the application base folder.
            if (string.IsNullOrEmpty(loadPath))
                loadPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "隐私政策.rtf");
            // The work waits for Loaded so that btnMin from the window's template exists for
            // GetChildObjects to find.
            Loaded += (s, e) =>
              {
                  var btnMin = this.GetChildObjects<Button>().Find(x => x.Name == "btnMin");
                  if (btnMin != null)
                      btnMin.Visibility = Visibility.Collapsed;
                  if (File.Exists(loadPath))
                  {
                      try
                      {
                          // The copy keeps the source file name and overwrites any earlier copy;
                          // for example, C:\x\a.rtf becomes CacheFolder\Other\a.rtf.
                          var newPath = System.IO.Path.Combine(Com.Zenvelin.Constant.Constants.CacheFolder, "Other", System.IO.Path.GetFileName(loadPath));
                          FileUtil.CopyFile(loadPath, newPath, true);
                          var file = new FileStream(newPath, FileMode.Open);
                          // Loading through Selection inserts the RTF at the selection of the
                          // still empty box.
                          rtb.Selection.Load(file, DataFormats.Rtf);
                          file.Close();
                          file.Dispose();
                      }
                      catch (UnauthorizedAccessException)
                      {
                          // Access denial gets its own message. Any other exception is logged and
                          // reported as the file being in use.
                          MateMessageBox.Show("文件权限不足！", "", MessageBoxButton.OK);
                          this.Close();
                      }
                      catch (Exception ex)
                      {
                          LogUtil.Log.Error(ex);
                          MateMessageBox.Show("文件被占用！", "", MessageBoxButton.OK);
                          this.Close();
                      }
                  }
                  else
                  {
                      MateMessageBox.Show("文件不存在", "", MessageBoxButton.OK);
                      this.Close();
                  }
              };
        }

        /// <summary>
        /// Left empty, so the minimize command does nothing, matching the collapsed button.
        /// </summary>
        private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            rtb.Document.Blocks.Clear();
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Passes null event args, which the close handler never reads.
            this.CommandBinding_CloseExecuted(sender,null); 
        }
    }
}
