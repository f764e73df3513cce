/*
 * Checks GlobalConfig and the FileUtil ini helpers with the base folder moved to a temp folder.
 * GlobalConfig.InitConfig runs after every change of base folder, in setup and in Dispose, so the
 * static settings are reloaded from the folder currently in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Xunit;

namespace Zenvelin.Tests.Common
{
    [Collection("BaseFolder")]
    public class SettingsTests : IDisposable
    {
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
            GlobalConfig.InitConfig();
        }

        public void Dispose()
        {
            Constants.BaseFolder = oldBase;
            GlobalConfig.InitConfig();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            // In a fresh folder, nothing has been written yet, so the value is null.
            Assert.Null(GlobalConfig.IsScreen);
            GlobalConfig.IsScreen = true;
            GlobalConfig.UpdateConfig("IgnoreVersion", "2.3.1");
            GlobalConfig.UpdateConfig("BaseService", "files.example:8080");

            // Reloading from disk shows that the values were written to the file, not only kept in
            // memory. A BaseService with no scheme comes back as an http URL.
            GlobalConfig.InitConfig();
            Assert.True(GlobalConfig.IsScreen);
            Assert.Equal("2.3.1", GlobalConfig.IgnoreVersion);
            Assert.Equal("http://files.example:8080", Constants.BaseUrl);
            // The boolean is stored as 1 in config.ini under ConfigFolder.
            Assert.Contains("IsScreen=1", File.ReadAllText(Path.Combine(Constants.ConfigFolder, "config.ini")));
        }

        [Fact]
        public void WritingOneIniSectionKeepsTheOthers()
        {
            string ini = Path.Combine(folder, "iibMate.ini");
            // A comment line and a section other than Config come first, so that rewriting Config
            // must keep them.
            File.WriteAllText(ini, "; comment\r\n[Other]\r\nkeep = yes\r\n[Config]\r\nold=1\r\n");
            var configs = FileUtil.GetSysIni(ini, Constants.SectionName);
            Assert.Equal("1", configs["old"]);

            configs["lastPage1"] = "page=3";
            FileUtil.WriteSysIni(configs, ini, Constants.SectionName);

            Assert.Equal("yes", FileUtil.GetSysIni(ini, "Other")["keep"]);
            // GetConfigIni returns just the two keys of the rewritten section, not the other
            // section's keep.
            Assert.Equal(new Dictionary<string, string> { { "old", "1" }, { "lastPage1", "page=3" } }, FileUtil.GetConfigIni(ini));
            // A section that is not in the file yields an empty dictionary, not null.
            Assert.Empty(FileUtil.GetSysIni(ini, "Missing"));
        }
    }
}
