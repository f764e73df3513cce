// Stands in for the classroom service the programs talk to, which is not among the parts: the
// sign-in service (/auth/v1/...), the file service (/service-file/...: cloud drive, settings,
// versions, notice, usage records, logs, pinyin sounds, textbook library, whiteboard files) and
// the MQTT broker. A plain stand-in: no real SMS is sent (each code is printed on the console as
// "SMS <phone> <type> <code>") and a browser page takes the phone app's part in the QR sign-in.
// Settings: --urls (http://localhost:5080), --mqtt-port (1883), --data (data/ beside the program),
// where everything is kept as plain JSON files and blobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenvelinServer
{
    /// <summary>One request: the signed-in user (null when the call needs none), its fields and the HTTP context.</summary>
    public record Call(HttpContext Http, User User, JObject Args)
    {
        public string Arg(string name)
        {
            return Args.Value<string>(name) ?? Args.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value.ToString();
        }

        public long LongArg(string name, long fallback = 0)
        {
            long value;
            return long.TryParse(Arg(name), out value) ? value : fallback;
        }

        /// <summary>The address this service was reached at, for the URLs it hands out.</summary>
        public string Base
        {
            get { return Http.Request.Scheme + "://" + Http.Request.Host; }
        }
    }

    public static class Program
    {
        /// <summary>What the clients cut from a server URL before sending the token as a header.</summary>
        public const string TokenQuery = "?X-Authorization=${X-Authorization}";

        private class Pending
        {
            public string Code;
            public DateTime Expires;
            public long UserId;
            public int Polls;
        }

        private static readonly Dictionary<string, Pending> smsCodes = new Dictionary<string, Pending>();
        private static readonly Dictionary<string, Pending> deviceCodes = new Dictionary<string, Pending>();

        public static async Task Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            string urls = builder.Configuration["urls"] ?? "http://localhost:5080";
            builder.WebHost.UseUrls(urls);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            int mqttPort = int.Parse(builder.Configuration["mqtt-port"] ?? "1883");
            Store.Open(Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data")));

            WebApplication app = builder.Build();
            MapAuth(app);
            FileService.Map(app);
            Library.Map(app);
            Whiteboard.Map(app);

            MqttServerOptions options = new MqttServerFactory().CreateServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(mqttPort).Build();
            using MqttServer broker = new MqttServerFactory().CreateMqttServer(options);
            broker.ValidatingConnectionAsync += e =>
            {
                lock (Store.Gate)
                {
                    User user = Store.UserByToken(e.Password);
                    if (user == null)
                    {
                        e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                    }
                    else
                    {
                        e.SessionItems["uid"] = user.Id;
                    }
                }
                return Task.CompletedTask;
            };
            broker.InterceptingPublishAsync += e =>
            {
                // the whiteboard's edits, published on the user's own topic, change the stored file
                object uid = e.SessionItems["uid"];
                if (uid != null && e.ApplicationMessage.Topic == "client/broadcast/" + uid)
                {
                    Whiteboard.Apply((long)uid, e.ApplicationMessage.ConvertPayloadToString());
                }
                return Task.CompletedTask;
            };
            await broker.StartAsync();
            Console.WriteLine("ZenvelinServer: HTTP " + urls + ", MQTT port " + mqttPort + ", data " + Store.Root);
            await app.RunAsync();
            await broker.StopAsync();
        }

        // ---- answers

        public static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value, Store.Json), "application/json; charset=utf-8");
        }

        public static IResult Ok(object content = null, long? lastModifiedTime = null)
        {
            return Json(new { success = true, code = 200, message = "", lastModifiedTime, content });
        }

        /// <summary>A refusal, sent with HTTP 200 as the clients read only the body's code.</summary>
        public static IResult Fail(string message, int code = 500)
        {
            return Json(new { success = false, code, message });
        }

        /// <summary>
        /// Maps a call. With auth, a missing, unknown or signed-out token gets code 2401. The token
        /// is the X-Authorization header, or the query parameter of that name (media players).
        /// </summary>
        public static void Api(WebApplication app, string method, string path, bool auth, Func<Call, IResult> handler)
        {
            app.MapMethods(path, new[] { method }, async (HttpContext http) =>
            {
                string token = http.Request.Headers["X-Authorization"].FirstOrDefault();
                if (string.IsNullOrEmpty(token))
                {
                    token = http.Request.Query["X-Authorization"].FirstOrDefault();
                }
                JObject args = await ReadArgs(http);
                lock (Store.Gate)
                {
                    User user = Store.UserByToken(token);
                    if (auth && user == null)
                    {
                        return Fail("登录已失效，请重新登录", 2401);
                    }
                    return handler(new Call(http, user, args));
                }
            });
        }

        /// <summary>The route's values and the query, then the form fields or the JSON object of the body.</summary>
        private static async Task<JObject> ReadArgs(HttpContext http)
        {
            JObject args = new JObject();
            foreach (KeyValuePair<string, object> pair in http.Request.RouteValues)
            {
                args[pair.Key] = pair.Value?.ToString();
            }
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in http.Request.Query)
            {
                args[pair.Key] = pair.Value.ToString();
            }
            if (http.Request.HasFormContentType)
            {
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in await http.Request.ReadFormAsync())
                {
                    args[pair.Key] = pair.Value.ToString();
                }
            }
            else if (http.Request.ContentLength != 0 && !HttpMethods.IsGet(http.Request.Method))
            {
                string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                JToken body = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
                if (body is JObject fields)
                {
                    args.Merge(fields);
                }
                else if (body != null)
                {
                    args["body"] = body;
                }
            }
            return args;
        }

        // ---- sign-in service

        private static object Tokens(Session session)
        {
            return new { access_token = session.Token, refresh_token = session.Refresh };
        }

        private static string NewSmsCode(string phone, string type)
        {
            string code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            smsCodes[phone + "/" + type] = new Pending { Code = code, Expires = DateTime.Now.AddMinutes(5) };
            Console.WriteLine("SMS " + phone + " " + type + " " + code);
            return code;
        }

        private static bool CodeMatches(string phone, string type, string code, bool use)
        {
            Pending pending;
            bool ok = smsCodes.TryGetValue(phone + "/" + type, out pending) && pending.Expires > DateTime.Now && pending.Code == code;
            if (ok && use)
            {
                smsCodes.Remove(phone + "/" + type);
            }
            return ok;
        }

        private static object UserModel(User user)
        {
            Drive drive = Store.DriveOf(user.Id);
            return new
            {
                id = user.Id,
                name = user.Name,
                userName = user.Phone,
                phone = user.Phone,
                headBgColor = new[] { "#4A90E2", "#50B86C", "#F5A623", "#E0585B", "#9B6BD6" }[user.Id % 5],
                hasName = user.HasName,
                isCloudDataEmpty = drive.Files.Count == 0,
                stages = user.StageId == 0 ? new object[0] : new object[] { new { stageId = user.StageId, subjects = new[] { new { subjectId = user.SubjectId } } } },
                subjects = user.SubjectId == 0 ? new object[0] : new object[] { new { subjectId = user.SubjectId } },
                storageInfo = FileService.StorageInfo(drive),
            };
        }

        private static void MapAuth(WebApplication app)
        {
            Api(app, "POST", "/auth/v1/sms/code", false, c =>
            {
                string phone = c.Arg("phone") ?? "", type = c.Arg("type") ?? "";
                if (phone.Length < 5 || !phone.All(char.IsDigit))
                {
                    return Fail("请输入正确的手机号");
                }
                bool known = Store.UserByPhone(phone) != null;
                if (type == "register" && known)
                {
                    return Fail("该手机号已注册");
                }
                if (type != "register" && !known)
                {
                    return Fail("该手机号未注册");
                }
                NewSmsCode(phone, type);
                return Ok();
            });
            Api(app, "POST", "/auth/v1/sms/check", false, c =>
                CodeMatches(c.Arg("phone"), c.Arg("type"), c.Arg("code"), false) ? Ok() : Fail("验证码错误或已过期"));
            Api(app, "POST", "/auth/v1/register", false, c =>
            {
                string phone = c.Arg("phone");
                if (Store.UserByPhone(phone) != null)
                {
                    return Fail("该手机号已注册");
                }
                if (!CodeMatches(phone, "register", c.Arg("code"), true))
                {
                    return Fail("验证码错误或已过期");
                }
                return Ok(Tokens(Store.SignIn(Store.AddUser(phone, c.Arg("name")))));
            });
            Api(app, "POST", "/auth/v1/password/reset", false, c =>
            {
                User user = Store.UserByPhone(c.Arg("phone"));
                string password = c.Arg("password") ?? "";
                if (user == null || !CodeMatches(user.Phone, "reset", c.Arg("code"), true))
                {
                    return Fail("验证码错误或已过期");
                }
                if (password.Length < 6)
                {
                    return Fail("密码长度为6-20位");
                }
                user.PasswordHash = Store.HashPassword(user, password);
                Store.SaveUsers();
                return Ok();
            });
            Api(app, "POST", "/auth/v1/token", false, c =>
            {
                User user = Store.UserByPhone(c.Arg("username") ?? "");
                switch (c.Arg("grant_type"))
                {
                    case "password":
                        return user != null && user.PasswordHash != null && user.PasswordHash == Store.HashPassword(user, c.Arg("password") ?? "")
                            ? Ok(Tokens(Store.SignIn(user))) : Fail("手机号或密码错误");
                    case "sms_code":
                        return user != null && CodeMatches(user.Phone, "login", c.Arg("code"), true) ? Ok(Tokens(Store.SignIn(user))) : Fail("验证码错误或已过期");
                    case "refresh_token":
                        Session session = Store.Refresh(c.Arg("refresh_token"));
                        return session != null ? Ok(Tokens(session)) : Fail("登录已失效，请重新登录", 2401);
                    case "authorization_device_code":
                        Pending pending;
                        string code = c.Arg("code") ?? "";
                        if (!deviceCodes.TryGetValue(code, out pending) || pending.Expires < DateTime.Now)
                        {
                            return Fail("二维码已失效，请刷新", 1602);
                        }
                        if (pending.UserId == 0 || Store.UserById(pending.UserId) == null)
                        {
                            pending.Polls++;
                            return Json(new { success = false, code = 1601, message = "等待扫码", last = pending.Polls.ToString() });
                        }
                        deviceCodes.Remove(code);
                        return Ok(Tokens(Store.SignIn(Store.UserById(pending.UserId))));
                    default:
                        return Fail("不支持的授权方式");
                }
            });
            Api(app, "POST", "/auth/v1/device/code", false, c =>
            {
                string code = Store.Random(12);
                deviceCodes[code] = new Pending { Expires = DateTime.Now.AddMinutes(5) };
                return Json(new { success = true, code = 200, device_code = code, verification_uri = c.Base + "/auth/v1/device/verify?code=" + code, expires_in = 300, interval = 2 });
            });
            // the phone app's part: a browser opens the QR code's address and approves it for a phone number
            Api(app, "GET", "/auth/v1/device/verify", false, c => Results.Content(
                "<html><head><meta charset=\"utf-8\"><title>扫码登录</title></head><body><form method=\"post\">" +
                "<input type=\"hidden\" name=\"code\" value=\"" + WebUtility.HtmlEncode(c.Arg("code")) + "\">" +
                "手机号 <input name=\"phone\"> <button>确认登录</button></form></body></html>", "text/html; charset=utf-8"));
            Api(app, "POST", "/auth/v1/device/verify", false, c =>
            {
                Pending pending;
                User user = Store.UserByPhone(c.Arg("phone") ?? "");
                string answer = !deviceCodes.TryGetValue(c.Arg("code") ?? "", out pending) || pending.Expires < DateTime.Now ? "二维码已失效"
                    : user == null ? "该手机号未注册" : "已确认登录";
                if (pending != null && user != null)
                {
                    pending.UserId = user.Id;
                }
                return Results.Content("<html><head><meta charset=\"utf-8\"></head><body>" + answer + "</body></html>", "text/html; charset=utf-8");
            });
            Api(app, "GET", "/auth/v1/user", true, c => Ok(UserModel(c.User)));
            Api(app, "POST", "/auth/v1/logout", true, c =>
            {
                Store.SignOut(c.Http.Request.Headers["X-Authorization"].FirstOrDefault());
                return Ok();
            });
            Api(app, "POST", "/auth/v1/user/edit", true, c =>
            {
                string name = c.Arg("name");
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Fail("请输入姓名");
                }
                c.User.Name = name.Trim();
                c.User.HasName = true;
                if (c.Arg("stageId") != null)
                {
                    c.User.StageId = c.LongArg("stageId");
                    c.User.SubjectId = c.LongArg("subjectId");
                }
                Store.SaveUsers();
                return Ok(true);
            });
        }
    }
}
