/*
 * Builds zip archives with SharpZipLib from a folder tree, from a single file, or from a map of
 * entry names to paths, and extracts an archive into a folder. Each public zip method creates the
 * output file, sets compression level 6 and an optional password, hands the stream to a private
 * writer, then calls Finish and Close. Files are read whole into memory before they are written as
 * entries. Extraction skips any entry whose path resolves outside the target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;
namespace Com.Zenvelin.Utils
{
    public static class ZipHelper
    {
        /// <summary>
        /// Writes a directory entry, then each file in the folder, then recurses into subfolders
        /// with the folder name appended to the parent path. For a top-level folder named data
        /// containing a.txt, the entries are "data/" and "data/a.txt".
        /// </summary>
        private static bool ZipDirectory(string folderToZip, ZipOutputStream zipStream, string parentFolderName, string zipFolderName)
        {
            bool result = true;
            ZipEntry ent = null;
            FileStream fs = null;
            Crc32 crc = new Crc32();

            try
            {
                // With an empty parentFolderName, Path.Combine returns the folder name plus "/",
                // so top-level entries start at the archive root.
                ent = new ZipEntry(Path.Combine(parentFolderName, Path.GetFileName(folderToZip) + "/"));
                zipStream.PutNextEntry(ent);
                zipStream.Flush();

                string[] filenames = Directory.GetFiles(folderToZip);
                foreach (string file in filenames)
                {
                    fs = File.OpenRead(file);

                    // The whole file goes into one array sized by its length, so memory use grows
                    // with the largest file.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    ent = new ZipEntry(Path.Combine(parentFolderName, Path.GetFileName(folderToZip) + "/" + Path.GetFileName(file)))
                    {
                        DateTime = DateTime.Now,
                        Size = fs.Length
                    };
                    fs.Close();

                    // The CRC is computed over the same bytes that are written and is set on the
                    // entry before PutNextEntry.
                    crc.Reset();
                    crc.Update(buffer);
                    ent.Crc = crc.Value;
                    zipStream.PutNextEntry(ent);
                    zipStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            {
                // A failure in this folder's files only sets the result; its subfolders are still
                // processed below.
                result = false;
            }
            finally
            {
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

            // Subfolders are listed outside the try block, so an exception here reaches the caller
            // instead of turning into false.
            string[] folders = Directory.GetDirectories(folderToZip);
            foreach (string folder in folders)
            {
                // The first subfolder that fails stops the walk and makes the whole call return
                // false.
                if (!ZipDirectory(folder, zipStream, Path.Combine(parentFolderName, Path.GetFileName(folderToZip)), ""))
                {
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds only an empty directory entry named folderToZip plus "/"; none of the folder's
        /// contents are written.
        /// </summary>
        private static bool ZipAddDirectory(string folderToZip, ZipOutputStream zipStream)
        {
            bool result = true;
            ZipEntry ent = null;
            Crc32 crc = new Crc32();
            try
            {
                ent = new ZipEntry(folderToZip + "/");
                zipStream.PutNextEntry(ent);
                zipStream.Flush();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns false without creating an archive when the folder does not exist; otherwise the
        /// result is that of the recursive writer.
        /// </summary>
        public static bool ZipDirectory(string folderToZip, string zipedFile, string password = null)
        {
            bool result = false;
            if (!Directory.Exists(folderToZip))
            {
                return result;
            }
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            zipStream.SetLevel(6);
            if (!string.IsNullOrEmpty(password))
            {
                zipStream.Password = password;
            }
            result = ZipDirectory(folderToZip, zipStream, "", null);
            zipStream.Finish();
            zipStream.Close();

            return result;
        }

        /// <summary>
        /// Writes one file as an entry on a stream that is already open, and leaves the stream open
        /// for further entries.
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
            string tempfile = null;
            try
            {
                //解决被其他程序占用文件的问题
                try
                {
                    fs = File.Open(fileToZip, FileMode.Open, FileAccess.Read);
                }
                catch (IOException)
                {
                    // If opening the file throws an IOException, the file is copied to a ".temp"
                    // sibling and read from there, and the finally block deletes that copy.
                    tempfile = fileToZip + ".temp";
                    FileUtil.CopyFile(fileToZip, tempfile, true);
                    fs = File.Open(tempfile, FileMode.Open, FileAccess.Read);
                }

                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
                fs = null;

                // With no name given, the entry takes the source file's name; otherwise the source
                // extension is appended when the names differ, so report.log named "logs/today"
                // becomes "logs/today.log".
                if (string.IsNullOrEmpty(zipFileName))
                {
                    ent = new ZipEntry(Path.GetFileName(fileToZip));
                }
                else
                {
                    // The extensions are compared with ordinal equality, so ".LOG" against ".log"
                    // counts as different and the extension is added.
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
                if (tempfile != null)
                {
                    FileUtil.DeleteFile(tempfile, true);
                }
            }

            GC.Collect();
            GC.Collect(1);
            return result;
        }

        /// <summary>
        /// Returns false without creating an archive when the file does not exist.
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
        /// Keys are entry names and values are source paths; null or empty input returns null and
        /// creates no archive.
        /// </summary>
        public static Dictionary<string, bool> Zip(Dictionary<string, string> folderListToZip, string zipedFile, string password = null)
        {
            Dictionary<string, bool> result = null;
            if (folderListToZip == null || folderListToZip.Count == 0)
            {
                return result;
            }
            result = new Dictionary<string, bool>();
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            zipStream.SetLevel(6);
            if (!string.IsNullOrEmpty(password))
            {
                zipStream.Password = password;
            }

            foreach (string key in folderListToZip.Keys)
            {
                bool isSuc = false;
                // A directory path gets only an empty directory entry under its key; a path that
                // is neither a directory nor a file is recorded as false.
                if (Directory.Exists(folderListToZip[key]))
                {
                    isSuc = ZipAddDirectory(key, zipStream);
                }
                else if (File.Exists(folderListToZip[key]))
                {
                    // The key is used as the entry name, which gains the source file's extension
                    // when its own extension differs.
                    isSuc = ZipFile(folderListToZip[key], zipStream, key);
                }
                if (!isSuc)
                {
                    Console.WriteLine(folderListToZip[key] + " Zip Error");
                }
                result.Add(key, isSuc);
            }

            zipStream.Finish();
            zipStream.Close();

            return result;
        }

        /// <summary>
        /// Chooses the folder or file writer by what exists at the path, and returns false without
        /// writing anything when neither exists.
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
        /// Creates the target folder if needed, then writes each entry below it and returns false
        /// if any entry was skipped or an exception stopped the loop.
        /// </summary>
        public static bool UnZip(string fileToUnZip, string zipedFolder, string password = null)
        {
            bool result = true;
            FileStream fileStream = null;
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
                zipStream = new ZipInputStream(File.OpenRead(fileToUnZip));
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }

                // The root gets a trailing separator so that a sibling such as "out2" does not
                // pass the prefix test meant for "out".
                string rootFolder = Path.GetFullPath(zipedFolder);
                if (!rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    rootFolder += Path.DirectorySeparatorChar;
                }

                while ((ent = zipStream.GetNextEntry()) != null)
                {
                    if (string.IsNullOrEmpty(ent.Name))
                        continue;

                    // Forward slashes become backslashes and one leading backslash is removed, so
                    // "/docs/a.txt" becomes "docs\a.txt" under the target folder.
                    string zipedFileName = ent.Name.Replace('/', '\\');
                    if (zipedFileName.StartsWith("\\"))
                    {
                        zipedFileName = zipedFileName.Substring(1);
                    }

                    string fullZipFileName = Path.Combine(zipedFolder, zipedFileName);
                    fullZipFileName = fullZipFileName.Replace('/', '\\');

                    // An entry such as ../x.txt becomes ..\x.txt; where backslash is a path
                    // separator, it resolves above the target and is skipped, the result becomes
                    // false, and the remaining entries are still extracted.
                    if (!Path.GetFullPath(fullZipFileName).StartsWith(rootFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        result = false;
                        continue;
                    }

                    //生成解压目录
                    if (!Directory.Exists(Path.GetDirectoryName(fullZipFileName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fullZipFileName));
                    }

                    // Names ending in a backslash are directory entries, so only the folder is
                    // created and no file is written.
                    if (fullZipFileName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(fullZipFileName);
                        continue;
                    }
                    fileStream = File.Create(fullZipFileName);
                    // Copies the entry in 2048-byte chunks until Read returns 0, which marks the
                    // end of the current entry.
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        size = zipStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            fileStream.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }

                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
            catch (Exception ex)
            {
                // An exception ends extraction of all remaining entries; the finally block still
                // closes any open file and the archive stream.
                Console.WriteLine(ex);
                result = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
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
