/*
 * Checks two parts of log upload. The zip helper must write each existing source file under its
 * dictionary key and report success for each key. The private GetSoftLog of LogUpLoadTask must
 * collect files into its folderListToZip map, both when two folders are walked at once and when a
 * folder holds only some log-named files. The reflection tests build the task through its
 * non-public constructor, swap a fresh dictionary into the private map, then invoke GetSoftLog
 * with a folder path and false. Each test works in its own GUID-named temp folder, which is
 * deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Zenvelin.LogUpLoad;

namespace Zenvelin.Tests.Common
{
    public class LogZipTests
    {
        [Fact]
        public void LogFilesAreZippedUnderTheirEntryNames()
        {
            // A GUID in the folder name keeps parallel or repeated runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "zv-zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string log = Path.Combine(folder, "VelriVan_20261213.log");
                File.WriteAllText(log, "a log line");
                string zip = Path.Combine(folder, "logs.zip");
                // The input maps entry name to source path, and the result maps the same entry
                // names to true or false.
                var result = ZipHelper.Zip(new Dictionary<string, string>
                {
                    { "log/VelriVan_20261213.log", log },
                    { "SystemLog/missing.xls", Path.Combine(folder, "missing.xls") },
                }, zip);

                // The file that exists reports true, and the path that was never created reports
                // false.
                Assert.True(result["log/VelriVan_20261213.log"]);
                Assert.False(result["SystemLog/missing.xls"]);
                using (var archive = new ZipFile(zip))
                {
                    // Single checks that the archive holds exactly one entry, so the missing file
                    // left no empty entry behind.
                    ZipEntry entry = archive.Cast<ZipEntry>().Single();
                    Assert.Equal("log/VelriVan_20261213.log", entry.Name);
                    using (var reader = new StreamReader(archive.GetInputStream(entry)))
                    {
                        Assert.Equal("a log line", reader.ReadToEnd());
                    }
                }
                // An empty input gives null rather than an empty result map.
                Assert.Null(ZipHelper.Zip(new Dictionary<string, string>(), zip + "2"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LogFilesCollectedOnTwoThreadsAreAllListed()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zv-logs-" + Guid.NewGuid().ToString("N"));
            // There are 3000 files per folder in subfolders of 20 each (i / 20 gives 0 to 149), so
            // the two folders give the 6000 entries checked below.
            string[] logFolders = { Path.Combine(folder, "SoftLog"), Path.Combine(folder, "OtherLog") };
            try
            {
                foreach (string logFolder in logFolders)
                {
                    for (int i = 0; i < 3000; i++)
                    {
                        string day = Directory.CreateDirectory(Path.Combine(logFolder, (i / 20).ToString())).FullName;
                        File.WriteAllText(Path.Combine(day, i + ".txt"), "a log line");
                    }
                }
                // Passing true lets Activator use the type's non-public parameterless constructor.
                var task = (LogUpLoadTask)Activator.CreateInstance(typeof(LogUpLoadTask), true);
                MethodInfo getSoftLog = typeof(LogUpLoadTask).GetMethod("GetSoftLog", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string), typeof(bool) }, null);
                for (int run = 0; run < 10; run++)
                {
                    var map = new Dictionary<string, string>();
                    // Each run gets a new map so that the count reflects only that run's
                    // collection.
                    typeof(LogUpLoadTask).GetField("folderListToZip", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, map);

                    // Both folders are walked at the same time, and both threads add to the one
                    // shared map. Repeating this 10 times makes it more likely that a lost entry
                    // shows up.
                    Parallel.ForEach(logFolders, logFolder => getSoftLog.Invoke(task, new object[] { logFolder, false }));

                    Assert.Equal(6000, map.Count);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LogNamedFilesOutsideLogFoldersAreListed()
        {
            // The Cache folder sits under a GUID-named parent, which is deleted as a whole at the
            // end.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zv-soft-" + Guid.NewGuid().ToString("N"), "Cache")).FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "VelriVan_Log.txt"), "a log line");
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "no log");
                var task = (LogUpLoadTask)Activator.CreateInstance(typeof(LogUpLoadTask), true);
                var map = new Dictionary<string, string>();
                typeof(LogUpLoadTask).GetField("folderListToZip", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, map);

                typeof(LogUpLoadTask).GetMethod("GetSoftLog", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string), typeof(bool) }, null).Invoke(task, new object[] { folder, false });

                // Only the log-named file is listed, and notes.txt is skipped. The map's values
                // are full source paths.
                Assert.Equal(Path.Combine(folder, "VelriVan_Log.txt"), map.Values.Single());
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
