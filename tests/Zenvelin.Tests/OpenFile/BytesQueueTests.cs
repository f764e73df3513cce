using System;
using System.IO;
using System.Linq;
using System.Text;
using Com.Zenvelin.OpenFile;
using Xunit;

namespace Zenvelin.Tests.OpenFile
{
    // The page of the large-text view: LargeTxtOper itself loads WPF, so its BytesQueue is read
    // directly, as LargeTxtOper.ReadFile reads it.
    public class BytesQueueTests
    {
        // The last ten kilobyte blocks of a 70-block file, from block 60, which starts on a
        // character; the last block is partial. UTF-8 characters here take 3 bytes, so later
        // block edges split them; in the GBK file one "\n" inside the page does the same.
        [Theory]
        [InlineData("utf-8")]
        [InlineData("gbk")]
        public void TheLastPageIsReadWhole(string encodingName)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding encoding = Encoding.GetEncoding(encodingName);
            string chars = string.Concat(Enumerable.Repeat("中文测试编码文本分页显示", 3000));
            string content = encodingName == "utf-8"
                ? chars.Substring(0, 23600)
                : chars.Substring(0, 30800) + "\n" + chars.Substring(0, 4600);
            byte[] bytes = encoding.GetBytes(content);
            string file = Path.Combine(Path.GetTempPath(), "zv-txt-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllBytes(file, bytes);
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    var queue = new BytesQueue(20, stream, encoding);
                    queue.ReadBytes(0, 10);
                    queue.ReadBytes(60, 10);

                    Assert.Equal(content.Substring(encoding.GetCharCount(bytes, 0, 60 * 1024)), queue.CopyToString());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A page that runs past the end of a 65-block file holds the last five blocks and none of
        // the earlier page's blocks that are still in the ring.
        [Fact]
        public void APagePastTheEndHoldsOnlyTheLastBlocks()
        {
            string content = string.Concat(Enumerable.Range(0, 65 * 1024 - 100).Select(i => (char)('a' + i / 1024 % 26)));
            string file = Path.Combine(Path.GetTempPath(), "zv-txt-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, content, Encoding.ASCII);
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    var queue = new BytesQueue(20, stream, Encoding.ASCII);
                    queue.ReadBytes(0, 10);
                    queue.ReadBytes(60, 10);

                    Assert.Equal(content.Substring(60 * 1024), queue.CopyToString());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
