using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// A folder of this computer (the desktop, a drive) as a tree: its folders, then its files.
    /// A folder opens below itself when the tree is expandable (removable drives are not: their
    /// folders open in Explorer); a double-clicked file opens in its program. The folder is read
    /// when the control is first shown, a sub-folder when it is first opened.
    /// </summary>
    public class NativeFileListControl : UserControl
    {
        private static readonly object Unread = new object();
        private readonly string rootPath;
        private readonly bool expandable;
        private readonly TreeView tree = new TreeView { BorderThickness = new Thickness(0) };

        public NativeFileListControl(string name, string rootPath, bool expandable)
        {
            this.rootPath = rootPath;
            this.expandable = expandable;
            TextBlock title = new TextBlock { Text = name, FontSize = 16, Margin = new Thickness(16, 12, 16, 8) };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(tree);
            Content = panel;
            tree.MouseDoubleClick += Tree_MouseDoubleClick;
            Loaded += (s, e) =>
            {
                if (tree.Items.Count == 0)
                {
                    Fill(tree.Items, this.rootPath);
                }
            };
        }

        private void Fill(ItemCollection items, string folder)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(folder);
                foreach (DirectoryInfo child in dir.GetDirectories().Where(IsShown))
                {
                    TreeViewItem item = new TreeViewItem { Header = child.Name, Tag = child.FullName };
                    if (expandable)
                    {
                        item.Items.Add(Unread);
                        item.Expanded += Folder_Expanded;
                    }
                    items.Add(item);
                }
                foreach (FileInfo file in dir.GetFiles().Where(IsShown))
                {
                    items.Add(new TreeViewItem { Header = file.Name, Tag = file.FullName });
                }
            }
            catch (Exception ex)
            {
                // a folder the user may not read, or a drive just removed
                LogUtil.Log.Error("NativeFileListControl " + folder, ex);
            }
        }

        private static bool IsShown(FileSystemInfo info)
        {
            return (info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0;
        }

        private void Folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (e.OriginalSource == item && item.Items.Count == 1 && item.Items[0] == Unread)
            {
                item.Items.Clear();
                Fill(item.Items, (string)item.Tag);
            }
        }

        private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string path = (tree.SelectedItem as TreeViewItem)?.Tag as string;
            if (path != null && (File.Exists(path) || (!expandable && Directory.Exists(path))))
            {
                FileUtil.StartProcess("explorer.exe", "\"" + path + "\"");
            }
        }
    }
}
