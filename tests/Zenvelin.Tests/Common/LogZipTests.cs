using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Zenvelin.Tests.Common
{
    public class LogZipTests
    {
        [Fact]
        public void LogFilesAreZippedUnderTheirEntryNames()
        {
            // A fresh folder per run, so leftovers from an earlier run cannot be zipped or
            // asserted on; the finally block removes it even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "zv-zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string log = Path.Combine(folder, "VelriVan_20261213.log");
                File.WriteAllText(log, "a log line");
                string zip = Path.Combine(folder, "logs.zip");
                // The map goes from entry name in the archive to source path on disk; the result
                // maps each entry name to whether that file went in.
                var result = ZipHelper.Zip(new Dictionary<string, string>
                {
                    { "log/VelriVan_20261213.log", log },
                    { "SystemLog/missing.xls", Path.Combine(folder, "missing.xls") },
                }, zip);

                Assert.True(result["log/VelriVan_20261213.log"]);
                // A missing source is reported false and left out, which is why the archive below
                // holds a single entry.
                Assert.False(result["SystemLog/missing.xls"]);
                using (var archive = new ZipFile(zip))
                {
                    ZipEntry entry = archive.Cast<ZipEntry>().Single();
                    Assert.Equal("log/VelriVan_20261213.log", entry.Name);
                    using (var reader = new StreamReader(archive.GetInputStream(entry)))
                    {
                        Assert.Equal("a log line", reader.ReadToEnd());
                    }
                }
                // An empty map gives null, not an empty result.
                Assert.Null(ZipHelper.Zip(new Dictionary<string, string>(), zip + "2"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
