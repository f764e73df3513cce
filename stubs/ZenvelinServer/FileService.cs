// Part of the classroom service's stand-in (see Program.cs): the file service's account calls,
// the users' cloud drives with uploads in parts and downloads in ranges, and the files the
// service hands out from the data folder (update packages, notice, pinyin sounds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ZenvelinServer.Program;

namespace ZenvelinServer
{
    /// <summary>
    /// Registers the file service's HTTP routes on the WebApplication and holds the helpers they
    /// share. The cloud-drive handlers load the caller's Drive from Store, change its Files list in
    /// memory and write it back with SaveDrive. File bytes are kept as blobs named by their MD5,
    /// and the file and thumb routes serve them through Serve with range support. An upload takes
    /// three calls in order. init makes a folder and an upload.json holding a random id and key.
    /// part stores each MD5-checked part under its number. complete joins the announced parts by
    /// number, checks the MD5 and size, adds the blob and the drive entry, then deletes the folder.
    /// Other routes read, write or append plain files under the data folder.
    /// </summary>
    public static class FileService
    {
        private static readonly string[] Pictures = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

        public static bool IsPicture(string name)
        {
            return Pictures.Contains(Path.GetExtension(name ?? "").ToLowerInvariant());
        }

        /// <summary>The types 004's download accepts; anything else is sent as octet-stream.</summary>
        public static string ContentType(string name)
        {
            switch (Path.GetExtension(name ?? "").ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".mp3": return "audio/mpeg";
                case ".mp4": return "video/mp4";
                case ".png": return "image/png";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The file with Content-Length, Accept-Ranges: bytes and Range requests answered with 206.</summary>
        public static IResult Serve(string path, string contentType)
        {
            return File.Exists(path) ? Results.File(path, contentType, enableRangeProcessing: true) : Results.Json(new { success = false, code = 404, message = "文件不存在" }, statusCode: 404);
        }

        public static object StorageInfo(Drive drive)
        {
            return new { usedSize = drive.Files.Sum(f => f.Size), fileCount = drive.Files.Count(f => !f.IsDir) };
        }

        public static object Info(Call c, CloudFile file)
        {
            string address = c.Base + "/service-file/userFile/";
            return new
            {
                id = file.Id,
                parentId = file.ParentId,
                name = file.Name,
                isDir = file.IsDir,
                md5 = file.Md5,
                fileAddress = file.IsDir ? null : address + "file/" + file.Id + TokenQuery,
                thumbnailAddress = IsPicture(file.Name) ? address + "thumb/" + file.Id + TokenQuery : null,
                size = file.Size,
                lastModifiedDate = file.LastModifiedDate,
            };
        }

        /// <summary>name, or name (1), name (2), ... so that no other entry of the folder has it.</summary>
        public static string FreeName(Drive drive, long parentId, string name, long self = 0)
        {
            string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name), free = name;
            for (int i = 1; drive.Files.Any(f => f.ParentId == parentId && f.Id != self && f.Name == free); i++)
            {
                free = stem + " (" + i + ")" + ext;
            }
            return free;
        }

        public static CloudFile AddFile(long userId, Drive drive, long parentId, string name, string md5, long size, bool isDir = false)
        {
            CloudFile file = new CloudFile { Id = Store.NewId(), ParentId = parentId, Name = name, Md5 = md5, Size = size, IsDir = isDir, LastModifiedDate = Store.Now() };
            drive.Files.Add(file);
            Store.SaveDrive(userId, drive);
            return file;
        }

        private static string UploadFolder(string uploadId)
        {
            return Store.PathOf("uploads", new string((uploadId ?? "").Where(char.IsLetterOrDigit).ToArray()));
        }

        public static void Map(WebApplication app)
        {
            // ---- account, settings and the service's own files
            Api(app, "POST", "/service-file/userFile/getStorageInfo", true, c => Ok(StorageInfo(Store.DriveOf(c.User.Id))));
            Api(app, "POST", "/service-file/userFile/getUserFileList", true, c =>
            {
                int size = (int)c.LongArg("pageSize", 20), page = (int)c.LongArg("pageNum", 1);
                Drive drive = Store.DriveOf(c.User.Id);
                return Ok(drive.Files.OrderByDescending(f => f.LastModifiedDate).Skip(Math.Max(0, page - 1) * size).Take(size).Select(f => Info(c, f)).ToList());
            });
            Api(app, "POST", "/service-file/userConf/get", true, c => Ok(Store.ConfOf(c.User.Id)));
            Api(app, "POST", "/service-file/userConf/set", true, c =>
            {
                string name = c.Arg("propertyName");
                if (string.IsNullOrEmpty(name))
                {
                    return Fail("propertyName 不能为空");
                }
                JObject conf = Store.ConfOf(c.User.Id);
                conf[name] = c.Args["propertyValue"]?.DeepClone() ?? JValue.CreateNull();
                Store.SaveConf(c.User.Id, conf);
                return Ok();
            });
            Api(app, "POST", "/service-file/appFile/getLatestVersion", false, c =>
            {
                // data/app/<version>/<package>: the highest version that holds a file
                Version version;
                DirectoryInfo newest = new DirectoryInfo(Store.PathOf("app")).Exists
                    ? new DirectoryInfo(Store.PathOf("app")).GetDirectories()
                        .Where(d => Version.TryParse(d.Name, out version) && d.GetFiles().Length > 0)
                        .OrderByDescending(d => Version.Parse(d.Name)).FirstOrDefault()
                    : null;
                if (newest == null)
                {
                    return Fail("暂无版本", 404);
                }
                string file = newest.GetFiles().OrderBy(f => f.Name).First().Name;
                return Ok(new { appVersion = newest.Name, fileUrl = c.Base + "/service-file/appFile/download/" + newest.Name + "/" + Uri.EscapeDataString(file) });
            });
            app.MapGet("/service-file/appFile/download/{version}/{file}", (HttpContext http, string version, string file) =>
            {
                string path = Store.PathOf("app", Path.GetFileName(version), Path.GetFileName(file));
                http.Response.Headers["Content-Disposition"] = "attachment; filename*=utf-8''" + Uri.EscapeDataString(Path.GetFileName(file));
                return Serve(path, "application/octet-stream");
            });
            Api(app, "GET", "/service-file/sysNotice/getSysNotice", false, c =>
                Ok(File.Exists(Store.PathOf("notice.txt")) ? File.ReadAllText(Store.PathOf("notice.txt")).Trim() : ""));
            Api(app, "POST", "/service-file/dot/add", false, c =>
            {
                // the usage records, one JSON line each, in a file per day
                string folder = Store.PathOf("dot");
                Directory.CreateDirectory(folder);
                IEnumerable<JToken> records = c.Args["body"] as JArray ?? new JArray();
                File.AppendAllLines(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), records.Select(r => r.ToString(Formatting.None)));
                return Ok();
            });
            Api(app, "POST", "/service-file/log/upload", false, c =>
            {
                IFormFile file = c.Http.Request.HasFormContentType ? c.Http.Request.Form.Files["file"] : null;
                if (file == null)
                {
                    return Fail("没有文件");
                }
                string name = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Path.GetFileName(file.FileName);
                Directory.CreateDirectory(Store.PathOf("logs"));
                using (FileStream target = File.Create(Store.PathOf("logs", name)))
                {
                    file.CopyTo(target);
                }
                File.WriteAllText(Store.PathOf("logs", name + ".json"), new JObject(c.Args.Properties()).ToString());
                return Ok();
            });
            app.MapGet("/service-file/piny/d", (string word) =>
            {
                string name = new string((word ?? "").Where(char.IsLetterOrDigit).ToArray());
                string path = Store.PathOf("piny", name + ".mp3");
                return name.Length > 0 && File.Exists(path) ? Results.File(path, "audio/mpeg") : Results.NotFound();
            });

            // ---- the cloud drive
            Api(app, "POST", "/service-file/userFile/list", true, c =>
            {
                Drive drive = Store.DriveOf(c.User.Id);
                IEnumerable<CloudFile> files = c.Arg("parentId") == null ? drive.Files : drive.Files.Where(f => f.ParentId == c.LongArg("parentId"));
                return Ok(files.Select(f => Info(c, f)).ToList(), drive.LastModifiedTime);
            });
            Api(app, "POST", "/service-file/userFile/delete", true, c =>
            {
                Drive drive = Store.DriveOf(c.User.Id);
                HashSet<long> gone = new HashSet<long>((c.Args["ids"] as JArray ?? new JArray()).Select(t => (long)t));
                // folders go with everything in them
                while (drive.Files.Any(f => !gone.Contains(f.Id) && gone.Contains(f.ParentId)))
                {
                    gone.UnionWith(drive.Files.Where(f => gone.Contains(f.ParentId)).Select(f => f.Id));
                }
                drive.Files.RemoveAll(f => gone.Contains(f.Id));
                Store.SaveDrive(c.User.Id, drive);
                return Ok("");
            });
            Api(app, "POST", "/service-file/userFile/rename", true, c =>
            {
                Drive drive = Store.DriveOf(c.User.Id);
                CloudFile file = drive.Files.FirstOrDefault(f => f.Id == c.LongArg("id"));
                string name = c.Arg("name");
                if (file == null || string.IsNullOrWhiteSpace(name))
                {
                    return Fail("文件不存在", 404);
                }
                if (FreeName(drive, file.ParentId, name, file.Id) != name)
                {
                    return Fail("文件名已存在");
                }
                file.Name = name;
                file.LastModifiedDate = Store.Now();
                Store.SaveDrive(c.User.Id, drive);
                return Ok(name);
            });
            Api(app, "POST", "/service-file/userFile/move", true, c =>
            {
                Drive drive = Store.DriveOf(c.User.Id);
                CloudFile file = drive.Files.FirstOrDefault(f => f.Id == c.LongArg("id"));
                long parentId = c.LongArg("parentId");
                if (file == null || (parentId != 0 && !drive.Files.Any(f => f.Id == parentId && f.IsDir)))
                {
                    return Fail("文件不存在", 404);
                }
                for (long p = parentId; p != 0; p = drive.Files.First(f => f.Id == p).ParentId)
                {
                    if (p == file.Id)
                    {
                        return Fail("不能移动到自身的子文件夹");
                    }
                }
                file.Name = FreeName(drive, parentId, file.Name, file.Id);
                file.ParentId = parentId;
                file.LastModifiedDate = Store.Now();
                Store.SaveDrive(c.User.Id, drive);
                return Ok(Info(c, file));
            });
            Api(app, "POST", "/service-file/userFile/createDir", true, c =>
            {
                return Ok(Info(c, AddFile(c.User.Id, Store.DriveOf(c.User.Id), c.LongArg("parentId"), c.Arg("name"), null, 0, true)));
            });
            Api(app, "POST", "/service-file/userFile/upload/init", true, c =>
            {
                string uploadId = Store.Random(16), uploadKey = Store.Random(16);
                Directory.CreateDirectory(UploadFolder(uploadId));
                Store.Save(Path.Combine("uploads", uploadId, "upload.json"), new JObject(c.Args.Properties()) { ["userId"] = c.User.Id, ["uploadKey"] = uploadKey });
                return Ok(new { uploadId, uploadKey });
            });
            Api(app, "POST", "/service-file/userFile/upload/part", true, c =>
            {
                string folder = UploadFolder(c.Arg("uploadId"));
                JObject upload = Store.Load<JObject>(Path.Combine("uploads", Path.GetFileName(folder), "upload.json"));
                IFormFile part = c.Http.Request.HasFormContentType ? c.Http.Request.Form.Files["file"] : null;
                if (upload == null || (long)upload["userId"] != c.User.Id || part == null || c.LongArg("partNumber") < 1)
                {
                    return Fail("上传不存在", 404);
                }
                byte[] bytes;
                using (MemoryStream buffer = new MemoryStream())
                {
                    part.CopyTo(buffer);
                    bytes = buffer.ToArray();
                }
                if (Store.Md5(bytes) != (c.Arg("md5") ?? "").ToLowerInvariant())
                {
                    return Fail("分片校验失败");
                }
                File.WriteAllBytes(Path.Combine(folder, c.LongArg("partNumber").ToString()), bytes);
                return Ok(c.Arg("partNumber"));
            });
            Api(app, "POST", "/service-file/userFile/upload/complete", true, c =>
            {
                string folder = UploadFolder(c.Arg("uploadId"));
                JObject upload = Store.Load<JObject>(Path.Combine("uploads", Path.GetFileName(folder), "upload.json"));
                if (upload == null || (long)upload["userId"] != c.User.Id || (string)upload["uploadKey"] != c.Arg("uploadKey"))
                {
                    return Fail("上传不存在", 404);
                }
                // the parts in their order, each as it was announced, make the file
                string whole = Path.Combine(folder, "file");
                using (FileStream target = File.Create(whole))
                {
                    foreach (JToken tag in (c.Args["tags"] as JArray ?? new JArray()).OrderBy(t => (long)t["partNumber"]))
                    {
                        string part = Path.Combine(folder, ((long)tag["partNumber"]).ToString());
                        if (!File.Exists(part) || new FileInfo(part).Length != (long)tag["partSize"])
                        {
                            return Fail("分片不完整");
                        }
                        using (FileStream source = File.OpenRead(part))
                        {
                            source.CopyTo(target);
                        }
                    }
                }
                long size = new FileInfo(whole).Length;
                string md5;
                using (FileStream stream = File.OpenRead(whole))
                {
                    md5 = Store.Md5(stream);
                }
                if (md5 != (c.Arg("md5") ?? "").ToLowerInvariant() || size != ((long?)upload["size"] ?? size))
                {
                    return Fail("文件校验失败");
                }
                Store.AddBlob(whole);
                Directory.Delete(folder, true);
                Drive drive = Store.DriveOf(c.User.Id);
                return Ok(Info(c, AddFile(c.User.Id, drive, c.LongArg("parentId"), c.Arg("fileName"), md5, size)));
            });
            Api(app, "GET", "/service-file/userFile/file/{id:long}", true, c =>
            {
                CloudFile file = Store.DriveOf(c.User.Id).Files.FirstOrDefault(f => !f.IsDir && f.Id == c.LongArg("id"));
                return file == null ? Fail("文件不存在", 404) : Serve(Store.BlobPath(file.Md5), ContentType(file.Name));
            });
            Api(app, "GET", "/service-file/userFile/thumb/{id:long}", true, c =>
            {
                CloudFile file = Store.DriveOf(c.User.Id).Files.FirstOrDefault(f => IsPicture(f.Name) && f.Id == c.LongArg("id"));
                return file == null ? Fail("文件不存在", 404) : Serve(Store.BlobPath(file.Md5), "application/octet-stream");
            });
        }
    }
}
