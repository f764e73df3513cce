/*
 * Checks that DataLayer's ini-backed settings survive a write, a reload and a read, with
 * Constants.BaseFolder switched to a temp folder and restored in Dispose.
 */
using System;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate;
using Xunit;

namespace Zenvelin.Tests.Mate
{
    [Collection("BaseFolder")]
    public class DataLayerTests : IDisposable
    {
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-mate-" + Guid.NewGuid().ToString("N"));

        public DataLayerTests()
        {
            // The config subfolder is created up front because the test expects the ini file at
            // config/iibMate.ini under the base folder.
            Directory.CreateDirectory(Path.Combine(folder, "config"));
            Constants.BaseFolder = folder;
        }

        public void Dispose()
        {
            Constants.BaseFolder = oldBase;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ASettingIsWrittenToTheIniAndReadBack()
        {
            DataLayer.Instance.SetConfig("lastPage7", "p3");
            DataLayer.Instance.RefleshConfig();

            Assert.Equal("p3", DataLayer.Instance.GetConfig("lastPage7"));
            // A key that was never set reads back as an empty string, not null.
            Assert.Equal("", DataLayer.Instance.GetConfig("lastPage8"));
            Assert.Contains("lastPage7=p3", File.ReadAllText(Path.Combine(folder, "config", "iibMate.ini")));
        }
    }
}
