using System;
using System.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    /// <summary>
    /// 文件数据包的包体：较小的文件保存在内存中，设置了TempFilePath时写入该临时文件
    /// </summary>
    public class FileBody : PacketBody, IDisposable {

        /// <summary>
        /// 接收时保存文件数据的临时文件；为空时数据保存在内存中
        /// </summary>
        public string TempFilePath { get; set; }

        /// <summary>
        /// 由LoadFrom写入的临时文件；Dispose只删除它，不删除发送方指定的源文件
        /// </summary>
        private string madeFilePath;

        public override int ByteCount {
            get {
                if (TempFilePath != null && File.Exists(TempFilePath)) {
                    return (int)new FileInfo(TempFilePath).Length;
                }
                return base.ByteCount;
            }
        }

        public override void LoadFrom(Stream stream, int count) {
            if (TempFilePath == null) {
                base.LoadFrom(stream, count);
                return;
            }
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            madeFilePath = TempFilePath;
            using (FileStream fs = new FileStream(TempFilePath, FileMode.Create, FileAccess.Write)) {
                byte[] buffer = new byte[81920];
                int readed = 0;
                while (readed < count) {
                    int temp = stream.Read(buffer, 0, Math.Min(buffer.Length, count - readed));
                    if (temp == 0) {
                        break;
                    }
                    fs.Write(buffer, 0, temp);
                    readed += temp;
                }
            }
        }

        public override void WriteTo(Stream stream) {
            if (TempFilePath != null && File.Exists(TempFilePath)) {
                using (FileStream fs = File.OpenRead(TempFilePath)) {
                    fs.CopyTo(stream);
                }
                return;
            }
            base.WriteTo(stream);
        }

        /// <summary>
        /// 将文件数据保存到指定的文件
        /// </summary>
        public void SaveFileDataTo(string filepath) {
            using (FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write)) {
                SaveFileDataTo(fs);
            }
        }

        /// <summary>
        /// 将文件数据写入指定的流
        /// </summary>
        public void SaveFileDataTo(Stream stream) {
            WriteTo(stream);
        }

        public void Dispose() {
            if (madeFilePath != null && File.Exists(madeFilePath)) {
                File.Delete(madeFilePath);
            }
            madeFilePath = null;
            TempFilePath = null;
            this.bytes = null;
        }

        public override string ToString() {
            return string.Format("[FileBody ByteCount={0}, TempFilePath={1}]", this.ByteCount, this.TempFilePath);
        }
    }
}
