/*
 * Holds a lazily created single instance that loads key/value settings from an ini file in the
 * config folder into a dictionary, serves them by key, and passes the whole dictionary to the ini
 * writer on each change. InitConfigFiles runs from the constructor and again from RefleshConfig,
 * replacing the dictionary each time, and SetConfig depends on the failure flag it leaves. Two
 * static helpers build a free name by adding or raising a numeric suffix in parentheses: one
 * checks the local file system, the other a list of cloud file models. The class also exposes
 * culture, screen-scale and layout-style values.
 */
namespace Com.Zenvelin.Cloud
{
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Utils;
    using Com.Zenvelin.Cloud.ViewModels;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;

    public class DataLayer
    {
        private string curCultrue;
        public static bool CloudIsLoaded;
        private static DataLayer instance;
        private Dictionary<string, string> configs;
        /// <summary>
        /// Cleared at the start of every InitConfigFiles call, so a successful RefleshConfig turns
        /// file writes back on after an earlier failed read.
        /// </summary>
        private bool configsReadFailed;

        private DataLayer()
        {
            this.InitConfigFiles();
        }

        /// <summary>
        /// A missing key yields an empty string rather than null, and a null key makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public string GetConfig(string key)
        {
            string str = null;
            if (this.configs.TryGetValue(key, out str))
            {
                return str;
            }
            return "";
        }

        /// <summary>
        /// Recursive: while the candidate exists as a file or folder, it builds the next name in
        /// the same folder and calls itself with firstName set to the name just tried. For example,
        /// with "a.txt" and "a (2).txt" present, "a.txt" becomes "a (2).txt", which becomes "a
        /// (3).txt", which is returned if absent.
        /// </summary>
        public static string GetLocalName(string loaclPath, string savePath, int index = 2, string firstName = "")
        {
            if (File.Exists(savePath) || Directory.Exists(savePath))
            {
                string fileName = Path.GetFileName(savePath);
                if (string.IsNullOrEmpty(firstName))
                {
                    if (fileName.Contains(" (") && fileName.Contains(")"))
                    {
                        int num;
                        string str3 = fileName.Substring(0, fileName.LastIndexOfAny(new char[] { ' ', '(' }) - 1);
                        int startIndex = fileName.LastIndexOf('(');
                        int num3 = fileName.LastIndexOf(')');
                        if ((((str3 == fileName) && (num3 > startIndex)) && int.TryParse(fileName.Substring(startIndex + 1, (num3 - startIndex) - 1), out num)) && (index < num))
                        {
                            index = num;
                        }
                    }
                    // First round: the number goes before the extension, so "report.docx" with
                    // index 2 becomes "report (2).docx".
                    fileName = Path.GetFileNameWithoutExtension(fileName) + " (" + index.ToString() + ")" + Path.GetExtension(fileName);
                }
                else
                {
                    // Later rounds take the number inside the last parentheses and add one,
                    // keeping everything before "(" including the space and re-adding the
                    // extension. This expects the "x (n).ext" form built in an earlier round;
                    // int.Parse throws if the parentheses hold no number.
                    int num4 = fileName.LastIndexOf('(');
                    int num5 = fileName.LastIndexOf(')');
                    string str4 = fileName.Substring(0, num4);
                    int num6 = int.Parse(fileName.Substring(num4 + 1, (num5 - num4) - 1));
                    fileName = str4 + "(" + ((num6 + 1)).ToString() + ")" + Path.GetExtension(fileName);
                }
                index++;
                string path = Path.Combine(Path.GetDirectoryName(savePath), fileName);
                savePath = GetLocalName(loaclPath, path, index, Path.GetFileName(savePath));
            }
            return savePath;
        }

        /// <summary>
        /// Returns name unchanged when no model with the same IsDir flag and exactly the same
        /// extension has that base name; otherwise it adds or raises a " (n)" suffix and checks
        /// again recursively. The result carries no extension, because the extension is used only
        /// for matching.
        /// </summary>
        public static string GetName(string name, string extension, List<CloudFileModel> models, int index = 2, bool isDir = false, string firstName = "")
        {
            bool flag = false;
            foreach (CloudFileModel model in models)
            {
                if ((model.IsDir == isDir) && extension.Equals(Path.GetExtension(model.Name)))
                {
                    // A model name with no extension is compared whole, otherwise only the part
                    // before the extension, and the comparison ignores case.
                    string n = string.IsNullOrEmpty(Path.GetExtension(model.Name)) ? model.Name : Path.GetFileNameWithoutExtension(model.Name);
                    if (n.ToLower() == name.ToLower())
                    {
                        flag = true;
                        break;
                    }
                }
            }
            if (flag)
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    firstName = name;
                    // On the first collision every model is scanned, whatever its IsDir flag or
                    // extension, for names that are name plus " (n)" with a case-sensitive prefix,
                    // and index is raised to the largest such n. For example, with name "a", index
                    // 2 and a model "a (5).txt", index becomes 5 and the candidate is "a (5)".
                    models.ForEach(delegate (CloudFileModel m) {
                        if ((m.Name.Contains(" (") && m.Name.Contains(")")))
                        {
                            int num;
                            // Cuts one character before the last space or "(": in "a (5).txt" that
                            // is the "(" at position 2, so the prefix is "a".
                            string str = m.Name.Substring(0, m.Name.LastIndexOfAny(new char[] { ' ', '(' }) - 1);
                            int startIndex = m.Name.LastIndexOf('(');
                            int num3 = m.Name.LastIndexOf(')');
                            if ((((str == name) && (num3 > startIndex)) && int.TryParse(m.Name.Substring(startIndex + 1, (num3 - startIndex) - 1), out num)) && (index < num))
                            {
                                index = num;
                            }
                        }
                    });
                    name = name + " (" + index.ToString() + ")";
                }
                else
                {
                    // Later rounds add one to the number inside the last parentheses, so "a (5)"
                    // becomes "a (6)" and is checked again.
                    int num = name.LastIndexOf('(');
                    int num2 = name.LastIndexOf(')');
                    string str2 = name.Substring(0, num);
                    int num3 = int.Parse(name.Substring(num + 1, (num2 - num) - 1));
                    name = str2 + "(" + ((num3 + 1)).ToString() + ")";
                }
                int num4 = index;
                index = num4 + 1;
                name = GetName(name, extension, models, index, isDir, firstName);
            }
            return name;
        }

        /// <summary>
        /// Any read failure leaves an empty dictionary, so the instance is always usable.
        /// All errors are logged, and after an ArgumentException SetConfig leaves the file untouched. The
        /// log field is already set here because field initializers run before the constructor
        /// body.
        /// </summary>
        private void InitConfigFiles()
        {
            string path = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            this.configsReadFailed = false;
            try
            {
                if (File.Exists(path))
                {
                    // Each call replaces the dictionary, so a RefleshConfig discards in-memory
                    // values that were never written to the file.
                    this.configs = FileUtil.GetSysIni(path, Constants.SectionName);
                }
                else
                {
                    // A missing file is not treated as an error: settings start empty and writes
                    // stay enabled.
                    this.configs = new Dictionary<string, string>();
                }
            }
            catch (ArgumentException exception)
            {
                this.configs = new Dictionary<string, string>();
                this.configsReadFailed = true;
                this.log.Error("InitConfigFiles Init", exception);
            }
            catch (Exception exception)
            {
                this.configs = new Dictionary<string, string>();
                this.log.Error("InitConfigFiles Init", exception);
            }
        }

        /// <summary>
        /// The in-memory value is updated first, so GetConfig returns it even when the write is
        /// skipped or throws.
        /// </summary>
        public bool SetConfig(string key, string value)
        {
            try
            {
                string iniPath = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                this.configs[key] = value;
                if (!this.configsReadFailed)
                {
                    FileUtil.WriteSysIni(this.configs, iniPath, Constants.SectionName);
                }
            }
            catch (Exception exception)
            {
                this.log.Error("SetConfig", exception);
                return true;
            }
            return true;
        }

        public void RefleshConfig()
        {
            this.InitConfigFiles();
        }

        public void UnInit()
        {
        }

        /// <summary>
        /// The instance is created on the first read, and that is also when the ini file is first
        /// loaded.
        /// </summary>
        public static DataLayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        /// <summary>
        /// The first read caches the current thread's culture name, so later changes to the thread
        /// culture are not picked up. Assigning a different value also calls SR.SetCurrentCulture,
        /// and assigning the same value does nothing.
        /// </summary>
        public string CurCultrue
        {
            get
            {
                if (this.curCultrue == null)
                {
                    this.curCultrue = Thread.CurrentThread.CurrentCulture.Name;
                }
                return this.curCultrue;
            }
            set
            {
                if (this.curCultrue != value)
                {
                    this.curCultrue = value;
                    SR.SetCurrentCulture(this.curCultrue);
                }
            }
        }

        /// <summary>
        /// Scale factors of the primary screen against a 1920×1080 reference: a 2560×1440 screen
        /// gives about 1.333 for both, and 1280×720 gives about 0.667.
        /// </summary>
        public Size MainScale
        {
            get
            {
                double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
                double width = primaryScreenWidth / 1920.0;
                double height = primaryScreenHeight / 1080.0;
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Divides the Windows Forms working-area width by the WPF primary screen width; a working
        /// area of 2880 against a screen width of 1920 gives 1.5.
        /// </summary>
        public double WindowDpi
        {
            get
            {
                System.Drawing.Rectangle workingArea = System.Windows.Forms.SystemInformation.WorkingArea;
                double d = workingArea.Width;
                double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                return (d / primaryScreenWidth);
            }
        }

        /// <summary>
        /// Backed by a field that starts as true.
        /// </summary>
        public bool IsTabStyle
        {
            get
            {
                return this.isTabStyle;
            }
            set
            {
                this.isTabStyle = value;
            }
        }

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool isTabStyle = true;
    }
}
