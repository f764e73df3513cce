// Part of the classroom service's stand-in (see Program.cs): each user's whiteboard files, kept as
// the FileContent JSON the whiteboard reads (shapes as the JSON they came in), the pictures and
// page thumbnails they show, and the whiteboard's edits that arrive as MQTT messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using static ZenvelinServer.Program;

namespace ZenvelinServer
{
    public static class Whiteboard
    {
        private static string Safe(string id)
        {
            return new string((id ?? "").Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_').ToArray());
        }

        private static string Folder(long userId)
        {
            return Store.PathOf("board", userId.ToString());
        }

        private static string ImagePath(long userId, string id)
        {
            return Path.Combine(Folder(userId), "img", Safe(id));
        }

        private static JObject Load(long userId, string fileId)
        {
            return Safe(fileId).Length > 0 ? Store.Load<JObject>(Path.Combine("board", userId.ToString(), Safe(fileId) + ".json")) : null;
        }

        private static void Save(long userId, JObject file)
        {
            Store.Save(Path.Combine("board", userId.ToString(), Safe((string)file["fileId"]) + ".json"), file);
        }

        private static List<JObject> Files(long userId)
        {
            return Directory.Exists(Folder(userId))
                ? Directory.GetFiles(Folder(userId), "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).OrderByDescending(f => (long?)f["updateTime"] ?? 0).ToList()
                : new List<JObject>();
        }

        private static IResult Download(Call c)
        {
            return FileService.Serve(ImagePath(c.User.Id, c.Arg("id")), "application/octet-stream");
        }

        public static void Map(WebApplication app)
        {
            Api(app, "GET", "/service-file/whiteboard/list", true, c =>
            {
                // newest first, each without its pages (the whiteboard asks for those by file)
                List<JObject> files = Files(c.User.Id);
                int size = (int)c.LongArg("pageSize", 10);
                List<JObject> page = files.Skip((int)c.LongArg("pageIndex") * size).Take(size).Select(f => (JObject)f.DeepClone()).ToList();
                page.ForEach(f => f["pages"] = new JArray());
                return Ok(page, files.Select(f => (long?)f["updateTime"] ?? 0).DefaultIfEmpty(0).Max());
            });
            Api(app, "GET", "/service-file/whiteboard/pages", true, c =>
            {
                JObject file = Load(c.User.Id, c.Arg("fileId"));
                return file == null ? Fail("文件不存在", 404) : Ok(file, (long?)file["updateTime"]);
            });
            Api(app, "GET", "/service-file/whiteboard/get", true, c =>
            {
                // pageSize pages, from pageIndex pages after the page pageId on
                JObject file = Load(c.User.Id, c.Arg("fileId"));
                if (file == null)
                {
                    return Fail("文件不存在", 404);
                }
                List<JToken> pages = (file["pages"] as JArray ?? new JArray()).ToList();
                int start = Math.Max(0, pages.FindIndex(p => (string)p["pageid"] == c.Arg("pageId"))) + (int)c.LongArg("pageIndex");
                file["pages"] = new JArray(pages.Skip(start).Take((int)c.LongArg("pageSize", 1)));
                return Ok(file, (long?)file["updateTime"]);
            });
            Api(app, "POST", "/service-file/whiteboard/create", true, c =>
            {
                string fileId = c.Arg("fileId");
                if (Safe(fileId).Length == 0)
                {
                    return Fail("fileId 不能为空");
                }
                if (Load(c.User.Id, fileId) == null)
                {
                    JObject file = (JObject)c.Args.DeepClone();
                    file["owner"] = c.User.Id.ToString();
                    file["updateTime"] = Store.Now();
                    List(file, "pages");
                    Save(c.User.Id, file);
                }
                return Ok();
            });
            Api(app, "GET", "/service-file/whiteboard/download", true, Download);
            Api(app, "POST", "/service-file/whiteboard/upload", true, c =>
            {
                IFormFile file = c.Http.Request.HasFormContentType ? c.Http.Request.Form.Files["file"] : null;
                if (file == null || Safe(c.Arg("id")).Length == 0)
                {
                    return Fail("没有文件");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ImagePath(c.User.Id, c.Arg("id"))));
                using (FileStream target = File.Create(ImagePath(c.User.Id, c.Arg("id"))))
                {
                    file.CopyTo(target);
                }
                return Ok(Safe(c.Arg("id")));
            });
            Api(app, "POST", "/service-file/whiteboard/cloudImage", true, c =>
            {
                // the cloud drive's picture becomes the board's picture of the same id
                CloudFile picture = Store.DriveOf(c.User.Id).Files.FirstOrDefault(f => FileService.IsPicture(f.Name) && !f.IsDir && f.Id == c.LongArg("fileId"));
                if (picture == null)
                {
                    return Fail("图片不存在", 404);
                }
                int width, height;
                try
                {
                    using (XImage image = XImage.FromFile(Store.BlobPath(picture.Md5)))
                    {
                        width = image.PixelWidth;
                        height = image.PixelHeight;
                    }
                }
                catch (Exception)
                {
                    return Fail("不是图片", 404);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ImagePath(c.User.Id, picture.Id.ToString())));
                File.Copy(Store.BlobPath(picture.Md5), ImagePath(c.User.Id, picture.Id.ToString()), true);
                return Ok(new { width, height, fileId = picture.Id.ToString() });
            });
        }

        // ---- the whiteboard's MQTT messages

        private static int Command(JToken token)
        {
            string name = (string)token ?? "";
            int number;
            return int.TryParse(name, out number) ? number : name == "Page" || name == "PageMsg" ? 0 : name == "Shape" || name == "ShapeMsg" ? 1 : name == "PageAttr" ? 2 : -1;
        }

        /// <summary>The action's name as sent (either name of an action that has two), in lower case.</summary>
        private static string Action(JToken message)
        {
            string name = ((string)message["type"] ?? "").ToLowerInvariant();
            return name == "setidx" ? "move" : name == "addmany" ? "batch" : name == "deleteasid" ? "delete" : name == "cleanslide" ? "setall" : name;
        }

        private static int Index(JToken message, string name)
        {
            return (int?)message[name] ?? -1;
        }

        /// <summary>
        /// Applies a page (0), shape (1) or page attribute (2) message of the user's whiteboard to
        /// the stored file: its version goes up and its time is now. Other messages are left.
        /// </summary>
        public static void Apply(long userId, string payload)
        {
            try
            {
                JObject message = JObject.Parse(payload);
                int command = Command(message["commandType"]);
                string fileId = (string)message["fileId"];
                if (command < 0 || command > 2 || Safe(fileId).Length == 0)
                {
                    return;
                }
                lock (Store.Gate)
                {
                    JObject file = Load(userId, fileId) ?? new JObject { ["fileId"] = fileId, ["fileVer"] = 0, ["owner"] = userId.ToString(), ["updateTime"] = 0L, ["pages"] = new JArray() };
                    JArray pages = List(file, "pages");
                    JObject page = pages.OfType<JObject>().FirstOrDefault(p => (string)p["pageid"] == (string)message["pageId"]);
                    bool changed = command == 0 ? ApplyPage(pages, page, message)
                        : page != null && (command == 1 ? ApplyShape(page, message) : ApplyAttribute(page, message));
                    if (changed)
                    {
                        file["fileVer"] = ((int?)file["fileVer"] ?? 0) + 1;
                        file["updateTime"] = Store.Now();
                        Save(userId, file);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("whiteboard message not applied: " + ex.Message);
            }
        }

        private static bool ApplyPage(JArray pages, JObject page, JObject message)
        {
            JObject tag = message["tag"] as JObject;
            int at = Index(message, "pageIdx");
            switch (Action(message))
            {
                case "add":
                case "insert":
                    if (tag == null)
                    {
                        return false;
                    }
                    page?.Remove();
                    if (Action(message) == "insert" && at >= 0 && at <= pages.Count)
                    {
                        pages.Insert(at, tag);
                    }
                    else
                    {
                        pages.Add(tag);
                    }
                    return true;
                case "update":
                    if (page == null || tag == null)
                    {
                        return false;
                    }
                    page.Replace(tag);
                    return true;
                case "delete":
                    if (page == null && at >= 0 && at < pages.Count)
                    {
                        page = (JObject)pages[at];
                    }
                    page?.Remove();
                    return page != null;
                case "deletespecial":
                    HashSet<string> ids = new HashSet<string>((message["deleteIds"] as JArray ?? new JArray()).Select(t => (string)t));
                    List<JToken> gone = pages.Where(p => ids.Contains((string)p["pageid"])).ToList();
                    gone.ForEach(p => p.Remove());
                    return gone.Count > 0;
                case "setall":
                    pages.Clear();
                    return true;
                case "move":
                    return Move(pages, page, Index(message, "newIdx"));
                default:
                    return false;
            }
        }

        /// <summary>The array under name, made when there is none (set once: a token that has a parent is copied when set).</summary>
        private static JArray List(JObject owner, string name)
        {
            JArray list = owner[name] as JArray;
            if (list == null)
            {
                list = new JArray();
                owner[name] = list;
            }
            return list;
        }

        private static bool Move(JArray list, JToken item, int to)
        {
            if (item == null || to < 0 || to >= list.Count)
            {
                return false;
            }
            item.Remove();
            list.Insert(to, item);
            return true;
        }

        private static bool ApplyShape(JObject page, JObject message)
        {
            JArray shapes = List(page, "shapes");
            JObject tag = message["tag"] as JObject;
            string id = (string)message["shapeId"] ?? (string)tag?["shapeId"];
            JToken shape = id == null ? null : shapes.FirstOrDefault(s => (string)s["shapeId"] == id);
            int at = Index(message, "shapeIdx");
            bool changed;
            switch (Action(message))
            {
                case "batch":
                    changed = false;
                    foreach (JObject operation in (message["operations"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        changed |= ApplyShape(page, operation);
                    }
                    return changed;
                case "add":
                case "insert":
                case "update":
                    if (tag == null)
                    {
                        return false;
                    }
                    if (Action(message) == "update" && shape != null)
                    {
                        shape.Replace(tag);
                        break;
                    }
                    shape?.Remove();
                    if (Action(message) == "insert" && at >= 0 && at <= shapes.Count)
                    {
                        shapes.Insert(at, tag);
                    }
                    else
                    {
                        shapes.Add(tag);
                    }
                    break;
                case "delete":
                    if (shape == null)
                    {
                        return false;
                    }
                    shape.Remove();
                    break;
                case "move":
                    if (!Move(shapes, shape, Index(message, "newIdx")))
                    {
                        return false;
                    }
                    break;
                case "setall":
                case "clean":
                case "clear":
                    shapes.Clear();
                    break;
                default:
                    return false;
            }
            page["pageVer"] = ((int?)page["pageVer"] ?? 0) + 1;
            return true;
        }

        private static bool ApplyAttribute(JObject page, JObject message)
        {
            JObject tag = message["tag"] as JObject;
            string name = (string)message["propertyName"];
            switch (Action(message))
            {
                case "set":
                    if (string.IsNullOrEmpty(name))
                    {
                        return false;
                    }
                    // the thumbnail's path and the zoom are kept under the page's extProp
                    JObject owner = page;
                    if (name == "PageMatrix" || name == "ThumPath")
                    {
                        owner = page["extProp"] as JObject;
                        if (owner == null)
                        {
                            owner = new JObject();
                            page["extProp"] = owner;
                        }
                    }
                    owner[name] = message["propertyValue"]?.DeepClone();
                    break;
                case "multiset":
                case "setlandscape":
                    // several attributes at once; the orientation is the page's width and height
                    if (tag == null)
                    {
                        return false;
                    }
                    foreach (JProperty property in tag.Properties().Where(p => Action(message) == "multiset" || p.Name == "width" || p.Name == "height"))
                    {
                        page[property.Name] = property.Value.DeepClone();
                    }
                    break;
                case "unset":
                    foreach (string key in (message["removeKeys"] as JArray ?? new JArray()).Select(k => (string)k).Append(name).Where(k => k != null))
                    {
                        page.Remove(key);
                    }
                    break;
                case "replace":
                    if (tag == null)
                    {
                        return false;
                    }
                    page.RemoveAll();
                    foreach (JProperty property in tag.Properties())
                    {
                        page[property.Name] = property.Value.DeepClone();
                    }
                    page["pageid"] = message["pageId"];
                    break;
                default:
                    return false;
            }
            page["pageVer"] = ((int?)page["pageVer"] ?? 0) + 1;
            return true;
        }
    }
}
