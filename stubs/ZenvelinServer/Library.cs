// Part of the classroom service's stand-in (see Program.cs): the textbook library, read from the
// folder tree data/lib/<stage>/<subject>/<version>/<book>/<chapter>[/<sub-chapter>...]/<files>.
// The folders' names are the names shown; every id is derived from the path, so it stays the same.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using static ZenvelinServer.Program;

namespace ZenvelinServer
{
    /// <summary>
    /// Serves a read-only textbook tree from the lib folder, where a folder's depth gives its level
    /// (1 stages up to 4 books, chapters below). Every id is a masked slice of the MD5 of the path
    /// relative to that folder. Lookups by id walk the whole tree, hash each path and take the
    /// first match at or below the asked depth. File MD5s are cached by path, length and write
    /// time. A picture's preview is a one-page PDF drawn with PdfSharp at the picture's pixel size.
    /// fork copies a file into the caller's drive under the given parent, with a name no other
    /// entry there has.
    /// </summary>
    public static class Library
    {
        private static readonly string[] Media = ".mp3 .wav .wma .ogg .aac .3gp .mkv .flv .avi .mov .mp4 .rmvb .rm .wmv .mpg .swf".Split(' ');
        private static readonly Dictionary<string, string> md5s = new Dictionary<string, string>();

        private static string Root
        {
            get { return Store.PathOf("lib"); }
        }

        private static string Rel(string path)
        {
            return Path.GetRelativePath(Root, path).Replace('\\', '/');
        }

        private static int Depth(string path)
        {
            return Rel(path).Split('/').Length;
        }

        public static long IdOf(string path)
        {
            return BitConverter.ToInt64(MD5.HashData(Encoding.UTF8.GetBytes(Rel(path))), 0) & 0x1FFFFFFFFFFFFF;
        }

        private static IEnumerable<DirectoryInfo> Dirs(DirectoryInfo dir)
        {
            return dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal);
        }

        /// <summary>The folders of one level: 1 stages, 2 subjects, 3 versions, 4 books.</summary>
        private static IEnumerable<DirectoryInfo> Level(int depth)
        {
            IEnumerable<DirectoryInfo> dirs = Directory.Exists(Root) ? new[] { new DirectoryInfo(Root) } : new DirectoryInfo[0];
            for (int i = 0; i < depth; i++)
            {
                dirs = dirs.SelectMany(Dirs).ToList();
            }
            return dirs;
        }

        /// <summary>The folder (a chapter from depth 5 on) or the file of a chapter with this id.</summary>
        private static T Find<T>(long id, int depth, Func<DirectoryInfo, IEnumerable<T>> items) where T : FileSystemInfo
        {
            return Directory.Exists(Root) ? new DirectoryInfo(Root).EnumerateDirectories("*", SearchOption.AllDirectories).Prepend(new DirectoryInfo(Root))
                .SelectMany(items).FirstOrDefault(i => Depth(i.FullName) >= depth && IdOf(i.FullName) == id) : null;
        }

        private static DirectoryInfo FindDir(long id, int depth)
        {
            return Find(id, depth, d => d.EnumerateDirectories());
        }

        public static FileInfo FindFile(long id)
        {
            return Find(id, 6, d => d.EnumerateFiles());
        }

        private static string Md5Of(FileInfo file)
        {
            string key = file.FullName + "|" + file.Length + "|" + file.LastWriteTimeUtc.Ticks, md5;
            if (!md5s.TryGetValue(key, out md5))
            {
                using (FileStream stream = file.OpenRead())
                {
                    md5s[key] = md5 = Store.Md5(stream);
                }
            }
            return md5;
        }

        private static object Chapter(DirectoryInfo dir)
        {
            return new { id = IdOf(dir.FullName), name = dir.Name, childs = Dirs(dir).Select(Chapter).ToList() };
        }

        /// <summary>A file as a CoursewareModel; transitAddress is its preview (pictures as a PDF) where one exists.</summary>
        private static object Model(Call c, FileInfo file)
        {
            long id = IdOf(file.FullName), time = new DateTimeOffset(file.LastWriteTimeUtc).ToUnixTimeMilliseconds();
            string ext = file.Extension.ToLowerInvariant(), lib = c.Base + "/service-file/lib/", source = lib + "file/" + id + TokenQuery;
            bool picture = FileService.IsPicture(file.Name);
            return new
            {
                id,
                name = file.Name,
                fileExt = ext,
                size = file.Length,
                lastModifiedDate = time,
                uploadTime = time,
                md5 = Md5Of(file),
                chapterid = IdOf(file.DirectoryName),
                thumbnailAddress = picture ? lib + "thumb/" + id + TokenQuery : null,
                sourceAddress = source,
                transitAddress = ext == ".pdf" || Media.Contains(ext) ? source : picture ? lib + "preview/" + id + TokenQuery : "",
                associatedResources = new object[0],
                externalResources = new object[0],
            };
        }

        /// <summary>A one-page PDF that shows the picture (the preview 004 shows documents and pictures in).</summary>
        private static byte[] PicturePdf(string path)
        {
            using (XImage image = XImage.FromFile(path))
            using (PdfDocument pdf = new PdfDocument())
            using (MemoryStream output = new MemoryStream())
            {
                PdfPage page = pdf.AddPage();
                page.Width = XUnit.FromPoint(image.PixelWidth);
                page.Height = XUnit.FromPoint(image.PixelHeight);
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    graphics.DrawImage(image, 0, 0, image.PixelWidth, image.PixelHeight);
                }
                pdf.Save(output);
                return output.ToArray();
            }
        }

        private static IEnumerable<object> Subjects(DirectoryInfo stage)
        {
            return Dirs(stage).Select(s => new { stageId = IdOf(stage.FullName), subjectId = IdOf(s.FullName), subjectName = s.Name });
        }

        public static void Map(WebApplication app)
        {
            // LoginMain's lists (also before the sign-in)
            Api(app, "POST", "/service-file/lib/stages", false, c =>
                Ok(Level(1).Select(s => new { stageId = IdOf(s.FullName), stageName = s.Name, subjects = Subjects(s).ToList() }).ToList()));
            Api(app, "POST", "/service-file/lib/subjects", false, c =>
                Ok(Level(1).Where(s => IdOf(s.FullName) == c.LongArg("stageId")).SelectMany(Subjects).ToList()));
            Api(app, "POST", "/service-file/lib/baseData", true, c => Ok(new
            {
                stages = Level(1).Select(s => new { stageId = IdOf(s.FullName), stageName = s.Name }).ToList(),
                subjects = Level(1).SelectMany(Subjects).ToList(),
                versions = Level(3).Select(v => new { id = IdOf(v.FullName), parentId = IdOf(v.Parent.FullName), name = v.Name }).ToList(),
                books = Level(4).Select(b => new { id = IdOf(b.FullName), parentId = IdOf(b.Parent.FullName), name = b.Name }).ToList(),
            }));
            Api(app, "POST", "/service-file/lib/chapters", true, c =>
            {
                DirectoryInfo book = Level(4).FirstOrDefault(b => IdOf(b.FullName) == c.LongArg("bookId"));
                return book == null ? Fail("教材不存在", 404) : Ok(Dirs(book).Select(Chapter).ToList());
            });
            Api(app, "POST", "/service-file/lib/items", true, c =>
            {
                DirectoryInfo chapter = FindDir(c.LongArg("chapterId"), 5);
                return chapter == null ? Fail("章节不存在", 404) : Ok(chapter.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => Model(c, f)).ToList());
            });
            Api(app, "POST", "/service-file/lib/detail", true, c =>
            {
                FileInfo file = FindFile(c.LongArg("fileId"));
                return file == null ? Fail("资源不存在", 404) : Ok(Model(c, file));
            });
            Api(app, "POST", "/service-file/lib/fork", true, c =>
            {
                // a copy joins the root of the user's cloud drive
                FileInfo file = FindFile(c.LongArg("fileId"));
                if (file == null)
                {
                    return Fail("资源不存在", 404);
                }
                Drive drive = Store.DriveOf(c.User.Id);
                long parentId = c.LongArg("parentId");
                return Ok(FileService.AddFile(c.User.Id, drive, parentId, FileService.FreeName(drive, parentId, file.Name), Store.AddBlob(file.FullName), file.Length).Id.ToString());
            });
            Api(app, "GET", "/service-file/lib/file/{id:long}", true, c =>
            {
                FileInfo file = FindFile(c.LongArg("id"));
                return file == null ? Fail("资源不存在", 404) : FileService.Serve(file.FullName, FileService.ContentType(file.Name));
            });
            Api(app, "GET", "/service-file/lib/thumb/{id:long}", true, c =>
            {
                FileInfo file = FindFile(c.LongArg("id"));
                return file == null || !FileService.IsPicture(file.Name) ? Fail("资源不存在", 404) : FileService.Serve(file.FullName, "application/octet-stream");
            });
            Api(app, "GET", "/service-file/lib/preview/{id:long}", true, c =>
            {
                FileInfo file = FindFile(c.LongArg("id"));
                return file == null || !FileService.IsPicture(file.Name) ? Fail("资源不存在", 404) : Results.Bytes(PicturePdf(file.FullName), "application/pdf");
            });
        }
    }
}
