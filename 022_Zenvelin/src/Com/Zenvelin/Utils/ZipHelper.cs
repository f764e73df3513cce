/*
 * Builds and extracts zip archives with SharpZipLib, mostly reporting failure through return
 * values. The public Zip entry points choose the directory or single-file routine. Each of those
 * opens its own ZipOutputStream at level 6 with an optional password, writes entries through the
 * recursive directory walker or the stream-level ZipFile, then finishes and closes the stream. The
 * dictionary overload shares one stream across many items and reports a result for each key. UnZip
 * reads entries back in sequence and writes them under a target folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.Utils
{

    public static class ZipHelper
    {
        /// <summary>
        /// Writes a directory entry for folderToZip, then each of its files, then recurses into
        /// subfolders with the grown prefix. Example: folderToZip C:\data\logs with an empty parent
        /// yields logs/ and logs/a.txt. Its subfolder old then gets parent logs, so its entries
        /// start with logs joined by the platform separator to old/. A failure while writing files
        /// sets the result to false, but subfolders are still visited. A false from any subfolder
        /// returns false at once.
        /// </summary>
        private static bool ZipDirectory(string folderToZip, ZipOutputStream zipStream, String parentFolderName, string zipFolderName)
        {
            bool result = true;
            ZipEntry ent = null;
            FileStream fs = null;
            // The CRC and size are set on each entry before PutNextEntry, so the entry header
            // carries them; the CRC is reset for every file.
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

            try
            {
                ent = new ZipEntry(Path.Combine(parentFolderName, Path.GetFileName(folderToZip) + "/"));
                zipStream.PutNextEntry(ent);
                zipStream.Flush();

                string[] files = Directory.GetFiles(folderToZip);

                foreach (string file in files)
                {
                    //打开压缩文件
                    fs = File.OpenRead(file);

                    // Each file is read whole into one buffer sized from its length, so memory use
                    // follows the largest file.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    ent = new ZipEntry(Path.Combine(parentFolderName, Path.GetFileName(folderToZip) + "/" + Path.GetFileName(file)));

                    // Entries take the current time, not the file's own timestamp.
                    ent.DateTime = DateTime.Now;
                    ent.Size = fs.Length;

                    fs.Close();

                    crc.Reset();
                    crc.Update(buffer);

                    ent.Crc = crc.Value;
                    zipStream.PutNextEntry(ent);
                    zipStream.Write(buffer, 0, buffer.Length);
                }

            }
            catch
            {
                result = false;
            }
            finally
            {
                // fs is only still open here when an exception struck between opening and closing
                // a file.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (ent != null)
                {
                    ent = null;
                }
                GC.Collect();
            }

            // This runs after the try block, so an exception from GetDirectories propagates to the
            // caller, where the public ZipDirectory turns it into false.
            String[] folders = Directory.GetDirectories(folderToZip);

            foreach (string folder in folders)
            {
                if (!ZipDirectory(folder, zipStream, Path.Combine(parentFolderName, Path.GetFileName(folderToZip)), ""))
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds only an empty directory entry named folderToZip plus a slash; none of the folder's
        /// contents are written. Returns false if the stream rejects the entry.
        /// </summary>
        private static bool ZipAddDirectory(string folderToZip, ZipOutputStream zipStream)
        {
            bool result = true;
            ZipEntry ent = null;
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            try
            {
                ent = new ZipEntry(folderToZip + "/");
                zipStream.PutNextEntry(ent);
                zipStream.Flush();

            }
            catch (Exception e)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false without creating the archive when the folder does not exist. The walker
        /// starts with an empty parent, so entry names begin with the folder's own name.
        /// </summary>
        public static bool ZipDirectory(string folderToZip, string zipedFile, string password = null)
        {
            bool result = false;
            if (!Directory.Exists(folderToZip))
            {
                return result;
            }
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            try
            {
                zipStream.SetLevel(6);
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }

                result = ZipDirectory(folderToZip, zipStream, "", null);
                // Finish writes the archive's central directory; it is skipped when the walk
                // throws, and Close in finally still releases the file.
                zipStream.Finish();
            }
            catch
            {
                result = false;
            }
            finally
            {
                zipStream.Close();
            }

            return result;
        }

        /// <summary>
        /// Appends one file to an open stream. If opening the source throws IOException, as when
        /// another process holds it, the file is copied to a sibling .temp file and that copy is
        /// read instead. The copy is deleted in finally.
        /// </summary>
        public static bool ZipFile(string fileToZip, ZipOutputStream zipStream, string zipFileName)
        {
            bool result = true;
            FileStream fs = null;
            ZipEntry ent = null;
            if (!File.Exists(fileToZip))
            {
                return false;
            }
            string tempFile = null;
            try
            {
                try
                {
                    fs = File.Open(fileToZip, FileMode.Open, FileAccess.Read);

                }
                catch (IOException)
                {
                    tempFile = fileToZip + ".temp";
                    FileUtil.CopyFile(fileToZip, tempFile, true);
                    fs = File.Open(tempFile, FileMode.Open, FileAccess.Read);
                }


                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
                fs = null;

                // When no name is given, the entry takes the source file name; otherwise it takes
                // zipFileName, with the source extension appended when the two differ. Example:
                // source app.log with name Log\app gives Log\app.log. The comparison is
                // case-sensitive, so source x.LOG with name x.log gives x.log.LOG.
                if (string.IsNullOrEmpty(zipFileName))
                {
                    ent = new ZipEntry(Path.GetFileName(fileToZip));
                }
                else
                {

                    if (!Path.GetExtension(fileToZip).Equals(Path.GetExtension(zipFileName)))
                    {
                        zipFileName += Path.GetExtension(fileToZip);
                    }
                    ent = new ZipEntry(zipFileName);
                }
                zipStream.PutNextEntry(ent);
                zipStream.SetLevel(6);
                zipStream.Write(buffer, 0, buffer.Length);
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (ent != null)
                {
                    ent = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (tempFile != null)
                {
                    FileUtil.DeleteFile(tempFile, true);
                }
            }
            GC.Collect();
            GC.Collect(1);

            return result;
        }

        /// <summary>
        /// Zips a single file into a new archive under its file name. An exception from File.Create
        /// propagates; failures while writing the entry come back as false.
        /// </summary>
        public static bool ZipFile(string fileToZip, string zipedFile, string password = null)
        {
            bool result = false;
            if (!File.Exists(fileToZip))
            {
                return result;
            }
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            zipStream.SetLevel(6);
            if (!string.IsNullOrEmpty(password))
            {
                zipStream.Password = password;
            }
            result = ZipFile(fileToZip, zipStream, "");
            zipStream.Finish();
            zipStream.Close();

            return result;
        }

        /// <summary>
        /// Returns null and creates no archive when the map is null or empty. Each key is the name
        /// inside the archive and each value the source path. A directory value adds only the key
        /// as an empty folder entry, a file value is copied under the key, and a path that is
        /// neither gets false. Failures are printed and recorded but do not stop later items.
        /// </summary>
        public static Dictionary<string, bool> Zip(Dictionary<string, string> folderListToZip, string zipedFile, string password = null)
        {
            Dictionary<string, bool> ret = null;
            if (folderListToZip == null || folderListToZip.Count == 0)
            {
                return ret;
            }
            ret = new Dictionary<string, bool>();
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            zipStream.SetLevel(6);
            if (!string.IsNullOrEmpty(password))
            {
                zipStream.Password = password;
            }
            foreach (string key in folderListToZip.Keys)
            {
                bool result = false;
                if (Directory.Exists(folderListToZip[key]))
                {
                    result = ZipAddDirectory(key, zipStream);
                }
                else if (File.Exists(folderListToZip[key]))
                {
                    result = ZipFile(folderListToZip[key], zipStream, key);
                }
                if (!result)
                {
                    Console.WriteLine(folderListToZip[key] + " Zip Error");
                }
                ret.Add(key, result);
            }
            zipStream.Finish();
            zipStream.Close();

            return ret;
        }

        /// <summary>
        /// Picks the directory or file routine by what exists at the path; returns false and writes
        /// nothing when neither exists.
        /// </summary>
        public static bool Zip(string fileToZip, string zipedFile, string password = null)
        {
            bool result = false;
            if (Directory.Exists(fileToZip))
            {
                result = ZipDirectory(fileToZip, zipedFile, password);
            }
            else if (File.Exists(fileToZip))
            {
                result = ZipFile(fileToZip, zipedFile, password);
            }

            return result;
        }

        /// <summary>
        /// Extracts every entry under zipedFolder, creating that folder if needed. Returns false
        /// when the archive is missing or when any exception ends extraction, in which case files
        /// already written remain.
        /// </summary>
        public static bool UnZip(string fileToUnZip, string zipedFolder, string password = null)
        {
            bool result = true;
            FileStream fs = null;
            ZipInputStream zipStream = null;
            ZipEntry ent = null;


            if (!File.Exists(fileToUnZip))
            {
                return false;
            }

            if (!Directory.Exists(zipedFolder))
            {
                Directory.CreateDirectory(zipedFolder);
            }
            try
            {
                // The base path gets a trailing separator so the prefix test below rejects a
                // sibling folder: with base C:\out\, a target C:\out2\x fails the test.
                string baseFolder = Path.GetFullPath(zipedFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                zipStream = new ZipInputStream(File.OpenRead(fileToUnZip));
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }
                while ((ent = zipStream.GetNextEntry()) != null)
                {
                    if (!string.IsNullOrEmpty(ent.Name))
                    {
                        // Forward slashes become backslashes and a leading one is stripped,
                        // because Path.Combine would otherwise treat the name as rooted and drop
                        // zipedFolder.
                        string fileName = ent.Name.Replace('/', '\\');
                        if (fileName.StartsWith("\\"))
                        {
                            fileName = fileName.Substring(1);
                        }
                        string zipFileName = Path.Combine(zipedFolder, fileName);

                        zipFileName = zipFileName.Replace('/', '\\');

                        // Entries whose resolved full path falls outside the base folder, such as
                        // names containing ..\, are skipped instead of written.
                        if (!Path.GetFullPath(zipFileName).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Parent folders are created first so File.Create below succeeds even when
                        // no folder entry came earlier.
                        if (!Directory.Exists(Path.GetDirectoryName(zipFileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(zipFileName));
                        }
                        //判断文件全路径是否为文件夹
                        //如果是文件夹,新建文件夹
                        if (zipFileName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(zipFileName);
                        }
                        else
                        {
                            fs = File.Create(zipFileName);
                            // Copies the entry's data in 2048-byte chunks; Read returning 0 marks
                            // the end of the current entry, not of the archive.
                            int size = 2048;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                size = zipStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fs.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            fs.Flush();
                            fs.Close();
                            fs.Dispose();
                            fs = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                result = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (zipStream != null)
                {
                    zipStream.Close();
                    zipStream.Dispose();
                }
                if (ent != null)
                {
                    ent = null;
                }
                GC.Collect();
                GC.Collect(1);
            }

            return result;
        }
    }
}
