/*
 * Runs BLLCloudFile against a database created under a temp base folder, adding, finding, updating
 * and deleting cloud file records in a single pass. Dispose clears the SQLite connection pools
 * before it deletes the folder, because pooled connections can keep the database file open.
 */
using System;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Xunit;

namespace Zenvelin.Tests.Cloud
{
    [Collection("BaseFolder")]
    public class BLLCloudFileTests : IDisposable
    {
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-cloud-db-" + Guid.NewGuid().ToString("N"));

        public BLLCloudFileTests()
        {
            Constants.BaseFolder = folder;
        }

        public void Dispose()
        {
            Constants.BaseFolder = oldBase;
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RecordsAreWrittenAndReadBack()
        {
            BLLCloudFile bll = new BLLCloudFile(true);
            bll.Add(new CloudFileModel { Id = 21, ParentId = 0, IsDir = true, ActualPath = @"C:\r\课件", Md5 = null, HasSync = HasSync.Normal });
            bll.Add(new CloudFileModel { Id = 22, ParentId = 21, ActualPath = @"C:\r\课件\a.pptx", Md5 = "m1", HasSync = HasSync.DownLoad });
            // This record repeats Id 22. Find still returns the first record's path and Md5, and
            // only one child of 21 is counted below, so the repeat is not kept as a second record.
            bll.Add(new CloudFileModel { Id = 22, ParentId = 21, ActualPath = @"C:\r\other.pptx", Md5 = "m9" });

            CloudFileModel file = new BLLCloudFile(true).Find("id", 22L);
            Assert.Equal(@"C:\r\课件\a.pptx", file.ActualPath);
            Assert.Equal("m1", file.Md5);
            Assert.True(file.LocalId > 0);

            file.Md5 = "m2";
            bll.UpdateById(file);
            // The sync state, the Md5 and the path are each changed by a separate call, and all of
            // them must show in the next FindModel.
            bll.UpdateSync(22, HasSync.Normal);
            bll.UpdateActualPath(22, @"C:\r\课件\b.pptx");
            file = bll.FindModel(22);
            Assert.Equal(HasSync.Normal, file.HasSync);
            Assert.Equal("m2", file.Md5);
            Assert.Single(bll.FindAll("ParentId", 21L));
            Assert.True(bll.FindModel(21).IsDir);

            bll.Delete(@"C:\r\课件\b.pptx");
            // The file is removed by its path, then the folder by its id, which leaves the table
            // empty.
            bll.Delete(21);
            Assert.Null(bll.FindModel(22));
            Assert.Empty(bll.All());
        }
    }
}
