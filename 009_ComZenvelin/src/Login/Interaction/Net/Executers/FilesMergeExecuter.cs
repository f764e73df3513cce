/*
 * Merges the numbered slice files of one upload into a single file in the TCP temp directory when
 * a class 3003 message arrives. The request id in the JSON body selects both the slice folder and,
 * through FileTransportRecorder, the target file name. Slices are sorted by numeric name, appended
 * in order, and their folder is deleted. A reply with ResultCode 0 then goes out through
 * ExecuteDoneEvent, and the recorder entry is removed. Any exception is caught and logged.
 */
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Exceptions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(3003)]
    class FilesMergeExecuter : NotifyProperty, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 当前操作的临时文件夹Id
        /// </summary>
        long curRequestID;
        /// <summary>
        /// Joins TcpTempFileDirPath with the request id, so id 42 gives a subfolder named "42". The
        /// folder is created if absent, so the later GetFiles call does not fail on a missing
        /// folder.
        /// </summary>
        private string GetTempFilesDir(long id) {
            string strPath = Path.Combine(Constants.TcpTempFileDirPath, id.ToString());
            if (!Directory.Exists(strPath)) {
                Directory.CreateDirectory(strPath);
            }
            return strPath;
        }
        /// <summary>
        /// 获取文件绝对路径
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetFilePath(string name)
        {
            string filePath = Path.Combine(Constants.TcpTempFileDirPath, name);
            // An empty base directory falls back to the current directory before it is resolved to
            // an absolute path.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(Constants.TcpTempFileDirPath) ? "." : Constants.TcpTempFileDirPath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // Adding the trailing separator stops a sibling folder that shares the prefix,
                // such as "temp2" beside "temp", from passing the StartsWith check.
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
            // A name containing parent segments such as "..\x" resolves outside the base directory
            // and is rejected here.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("File path is outside the temp file directory: " + name);
            }
            return filePath;
        }
        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;
        public void Excute(Com.Zenvelin.Net.TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                log.Debug("开始合并文件...文件id:");
                FileTransResponse request = new FileTransResponse();
                // The body is decoded as UTF-8 JSON, and its RequestId identifies the upload being
                // merged.
                request = JsonConvert.DeserializeObject<FileTransResponse>(Encoding.UTF8.GetString(mainMsg.Body));
                //切片暂存的文件夹
                string tmpPath = GetTempFilesDir(request.RequestId);
                string fileName = FileTransportRecorder.Instance.GetFileName(request.RequestId);
                curRequestID = request.RequestId;
                log.Debug("合并文件id:" + curRequestID);
                //合并之后文件存放的真实路径
                string realPath = GetFilePath(fileName);
                List<string> files = Directory.GetFiles(tmpPath).ToList();
                int fileCount = files.Count;
                //存在后缀分片文件中，重新排序，保证文件的分片顺序正确
                files = files.OrderBy(n => Convert.ToInt32(Path.GetFileName(n))).ToList();

                //_2.进行合并文件
                FileStream fs = new FileStream(realPath, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                long totalSize = 0;
                FileStream oldFS = null;
                BinaryReader oldBR = null;
                string sizes = "";
                for (int i = 0; i < fileCount; i++)
                {
                    oldFS = new FileStream(files[i], FileMode.Open);
                    oldBR = new BinaryReader(oldFS);
                    // Each slice is read whole into memory, and the cast limits one slice to int
                    // range.
                    byte[] sourceBytes = oldBR.ReadBytes((int)oldFS.Length);
                    bw.Write(sourceBytes);
                    if (totalSize == 0)
                    {
                        totalSize = oldBR.BaseStream.Length;
                        sizes = totalSize.ToString().PadLeft(20, '0');
                    }

                    oldBR.Close();
                    oldFS.Close();
                }
                sizes = sizes.Trim(',');
                bw.Flush();
                bw.Close();
                fs.Close();
                oldFS = null;
                oldBR = null;
                // The slice folder is deleted recursively only after every reader and writer is
                // closed, because open handles could block deletion.
                Directory.Delete(tmpPath, true);

                if (ExecuteDoneEvent != null)
                {

                    string resStr = JsonConvert.SerializeObject(new FileTransResponse()
                    {
                        RequestId = curRequestID,
                        ResultCode = 0

                    });
                    log.Debug("文件合并成功，返回回消息：" + resStr);
                    // The incoming message's header is reused, and only its body is replaced with
                    // the reply JSON.
                    mainMsg.Body = Encoding.Default.GetBytes(resStr);
                    byte[] bytes = mainMsg.GetMsgStructBytes();
                    ExecuteDoneEvent(session, bytes);
                }
                // The recorder entry is removed even when no handler is attached to
                // ExecuteDoneEvent.
                FileTransportRecorder.Instance.DeleteFile(curRequestID);
            }
            catch (Exception e) {
                log.Error("FilesMerge:" + e);
            }
        }

        public void InitEvent()
        {
        }
    }
}
