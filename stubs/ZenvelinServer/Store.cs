// Part of the classroom service's stand-in (see Program.cs): everything it keeps, as plain JSON
// files and blobs under the data folder, so a restart keeps users, tokens and files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ZenvelinServer
{
    public class User
    {
        public long Id { get; set; }
        public string Phone { get; set; }
        public string Name { get; set; }
        public bool HasName { get; set; }
        public string PasswordHash { get; set; }
        public long StageId { get; set; }
        public long SubjectId { get; set; }
    }

    /// <summary>A sign-in: the access token the requests carry and the refresh token that renews it.</summary>
    public class Session
    {
        public string Token { get; set; }
        public string Refresh { get; set; }
        public long UserId { get; set; }
    }

    /// <summary>A file or folder of a user's cloud drive; the bytes are the blob named by Md5.</summary>
    public class CloudFile
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string Name { get; set; }
        public bool IsDir { get; set; }
        public string Md5 { get; set; }
        public long Size { get; set; }
        public long LastModifiedDate { get; set; }
    }

    public class Drive
    {
        public long LastModifiedTime { get; set; }
        public List<CloudFile> Files { get; set; } = new List<CloudFile>();
    }

    public static class Store
    {
        /// <summary>Every request and MQTT message is handled under this lock.</summary>
        public static readonly object Gate = new object();

        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        };

        private static List<User> users;
        private static List<Session> sessions;
        private static long lastId;

        public static string Root { get; private set; }

        public static void Open(string root)
        {
            Root = root;
            Directory.CreateDirectory(root);
            users = Load<List<User>>("users.json") ?? new List<User>();
            sessions = Load<List<Session>>("tokens.json") ?? new List<Session>();
        }

        public static string PathOf(params string[] parts)
        {
            return Path.Combine(new[] { Root }.Concat(parts).ToArray());
        }

        public static T Load<T>(string name) where T : class
        {
            string path = PathOf(name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Json) : null;
        }

        public static void Save(string name, object value)
        {
            string path = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented, Json));
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>A new file id: the time in microseconds, always above the last one given.</summary>
        public static long NewId()
        {
            lastId = Math.Max(lastId + 1, Now() * 1000);
            return lastId;
        }

        public static string Random(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public static string Md5(Stream stream)
        {
            return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
        }

        public static string Md5(byte[] bytes)
        {
            return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }

        // ---- users and tokens

        public static User UserByPhone(string phone)
        {
            return users.FirstOrDefault(u => u.Phone == phone);
        }

        public static User UserById(long id)
        {
            return users.FirstOrDefault(u => u.Id == id);
        }

        public static User UserByToken(string token)
        {
            Session session = string.IsNullOrEmpty(token) ? null : sessions.FirstOrDefault(s => s.Token == token);
            return session == null ? null : UserById(session.UserId);
        }

        public static User AddUser(string phone, string name)
        {
            User user = new User { Id = users.Count == 0 ? 1 : users.Max(u => u.Id) + 1, Phone = phone, Name = name, HasName = !string.IsNullOrEmpty(name) };
            users.Add(user);
            SaveUsers();
            return user;
        }

        public static void SaveUsers()
        {
            Save("users.json", users);
        }

        public static string HashPassword(User user, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user.Id + ":" + password))).ToLowerInvariant();
        }

        public static Session SignIn(User user)
        {
            Session session = new Session { Token = Random(16), Refresh = Random(16), UserId = user.Id };
            sessions.Add(session);
            Save("tokens.json", sessions);
            return session;
        }

        /// <summary>A new pair for a refresh token; the old pair stops working. Null when unknown.</summary>
        public static Session Refresh(string refresh)
        {
            Session old = string.IsNullOrEmpty(refresh) ? null : sessions.FirstOrDefault(s => s.Refresh == refresh);
            User user = old == null ? null : UserById(old.UserId);
            if (user == null)
            {
                return null;
            }
            sessions.Remove(old);
            return SignIn(user);
        }

        public static void SignOut(string token)
        {
            sessions.RemoveAll(s => s.Token == token);
            Save("tokens.json", sessions);
        }

        // ---- per-user files

        public static Drive DriveOf(long userId)
        {
            return Load<Drive>(Path.Combine("drive", userId + ".json")) ?? new Drive();
        }

        public static void SaveDrive(long userId, Drive drive)
        {
            drive.LastModifiedTime = Now();
            Save(Path.Combine("drive", userId + ".json"), drive);
        }

        public static string BlobPath(string md5)
        {
            return PathOf("blobs", md5);
        }

        /// <summary>Keeps the file's bytes as the blob of its MD5 and answers that MD5.</summary>
        public static string AddBlob(string file)
        {
            string md5;
            using (FileStream stream = File.OpenRead(file))
            {
                md5 = Md5(stream);
            }
            string blob = BlobPath(md5);
            if (!File.Exists(blob))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(blob));
                File.Copy(file, blob);
            }
            return md5;
        }

        public static JObject ConfOf(long userId)
        {
            return Load<JObject>(Path.Combine("conf", userId + ".json")) ?? new JObject();
        }

        public static void SaveConf(long userId, JObject conf)
        {
            Save(Path.Combine("conf", userId + ".json"), conf);
        }
    }
}
