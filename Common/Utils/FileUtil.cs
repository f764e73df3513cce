using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// File, folder and INI helpers. INI files are read and written here (UTF-8, "[section]" and
    /// "key=value" lines), so other sections of a file are kept as they are.
    /// </summary>
    public static class FileUtil
    {
        private static readonly object iniLock = new object();

        public static void CreateDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Deletes a file; a failure is logged, or thrown when throwError is true.
        /// </summary>
        public static bool DeleteFile(string path, bool throwError = false)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("DeleteFile " + path, ex);
                if (throwError)
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes a folder with all it holds; with deleteFile false only its contents go.
        /// </summary>
        public static void DelectDir(string path, bool deleteFile)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(path))
            {
                DeleteFile(file);
            }
            foreach (string dir in Directory.GetDirectories(path))
            {
                DelectDir(dir, true);
            }
            if (deleteFile)
            {
                Directory.Delete(path, true);
            }
        }

        public static void CopyFile(string source, string dest, bool overwrite = true)
        {
            CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(source, dest, overwrite);
        }

        /// <summary>
        /// Moves a file or a folder, replacing a file already at dest.
        /// </summary>
        public static void MoveFile(string source, string dest)
        {
            if (Directory.Exists(source))
            {
                Directory.Move(source, dest);
                return;
            }
            CreateDirectory(Path.GetDirectoryName(dest));
            File.Move(source, dest, true);
        }

        public static void CreateFile(string path)
        {
            CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
            {
                File.Create(path).Dispose();
            }
        }

        public static string ReadFile(string path, Encoding encoding)
        {
            return File.ReadAllText(path, encoding ?? Encoding.UTF8);
        }

        public static void WriteFile(string path, string content, Encoding encoding)
        {
            CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content, encoding ?? new UTF8Encoding(false));
        }

        public static string GetFileMD5(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// A folder of the system's temp folder, made when missing.
        /// </summary>
        public static string GetDefTempPath(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A new, not yet existing file name in the temp folder with the given extension.
        /// </summary>
        public static string GetDefTempFile(string ext)
        {
            return Path.Combine(GetDefTempPath("Zenvelin"), Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>
        /// Gives every user full control of a folder or file (Windows only; elsewhere nothing to do).
        /// </summary>
        public static void SetAccessRule(string path)
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            try
            {
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                if (Directory.Exists(path))
                {
                    var info = new DirectoryInfo(path);
                    DirectorySecurity security = info.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    info.SetAccessControl(security);
                }
                else if (File.Exists(path))
                {
                    var info = new FileInfo(path);
                    FileSecurity security = info.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                    info.SetAccessControl(security);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SetAccessRule " + path, ex);
            }
        }

        public static Process StartProcess(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
        }

        /// <summary>
        /// The target of a shortcut (.lnk) file.
        /// </summary>
        public static string GetLinkPath(string lnk)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            return shell.CreateShortcut(lnk).TargetPath;
        }

        /// <summary>
        /// Creates (or replaces) the desktop shortcut name.lnk to target with its arguments, and
        /// an icon file when one is given.
        /// </summary>
        public static void CreateDesktopShortcut(string name, string target, string arguments, string icon)
        {
            try
            {
                string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), name + ".lnk");
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic shortcut = shell.CreateShortcut(lnk);
                shortcut.TargetPath = target;
                shortcut.Arguments = arguments ?? "";
                shortcut.WorkingDirectory = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(icon))
                {
                    shortcut.IconLocation = icon;
                }
                shortcut.Save();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("CreateDesktopShortcut " + name, ex);
            }
        }

        /// <summary>
        /// The key=value pairs of one section of an INI file.
        /// </summary>
        public static Dictionary<string, string> GetSysIni(string path, string section)
        {
            lock (iniLock)
            {
                return ReadSections(path).TryGetValue(section, out var values) ? values : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Writes one section of an INI file, keeping the others.
        /// </summary>
        public static void WriteSysIni(Dictionary<string, string> configs, string path, string section)
        {
            lock (iniLock)
            {
                var sections = ReadSections(path);
                sections[section] = new Dictionary<string, string>(configs);
                var text = new StringBuilder();
                foreach (var item in sections)
                {
                    text.Append('[').Append(item.Key).Append("]\r\n");
                    foreach (var pair in item.Value)
                    {
                        text.Append(pair.Key).Append('=').Append((pair.Value ?? "").Replace("\r", "").Replace("\n", "")).Append("\r\n");
                    }
                }
                WriteFile(path, text.ToString(), null);
            }
        }

        /// <summary>
        /// The settings of a program's INI file (its Constants.SectionName section).
        /// </summary>
        public static Dictionary<string, string> GetConfigIni(string path)
        {
            return GetSysIni(path, Constant.Constants.SectionName);
        }

        public static void WriteIni(Dictionary<string, string> configs, string path)
        {
            WriteSysIni(configs, path, Constant.Constants.SectionName);
        }

        private static Dictionary<string, Dictionary<string, string>> ReadSections(string path)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(path))
            {
                return sections;
            }
            Dictionary<string, string> current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new Dictionary<string, string>();
                        sections[name] = current;
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && current != null)
                {
                    current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return sections;
        }
    }
}
