/*
 * Drives the shared CloudDiskWebInterfaces.Main client against an HttpListener on a free loopback
 * port, checking what each call sends and how it reads the answer. A test starts a client call,
 * takes the request it makes with GetContextAsync, answers by hand and then awaits the call. The
 * upload test instead loops, answering init and part requests until a completing request arrives.
 * Multipart and IndexOf split multipart/form-data bodies by byte so each part can be checked
 * against the MD5 sent with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenvelin.Tests.Cloud
{
    [Collection("BaseFolder")]
    public class CloudDiskWebInterfacesTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly CloudDiskWebInterfaces web = CloudDiskWebInterfaces.Main;

        public CloudDiskWebInterfacesTests()
        {
            // Port 0 lets the system pick a free port. The port is released at once so the
            // HttpListener can bind to it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // The client and its token are static and shared, so each test instance points it at
            // its own port.
            web.SetSevice("http://127.0.0.1:" + port);
            web.SetToken("tok-cloud");
        }

        public void Dispose()
        {
            server.Close();
        }

        private static byte[] ReadBody(HttpListenerContext context)
        {
            using MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            return body.ToArray();
        }

        private static void Answer(HttpListenerContext context, string json, int status = 200)
        {
            byte[] answer = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Closing the response completes the exchange, which lets the awaited client call
            // return.
            context.Response.Close();
        }

        [Fact]
        public async Task ListAsksForTheFolderSinceTheLastCheckAndReadsTheFiles()
        {
            // 1700000000000 is the last check time; the exact body asserted below shows the key
            // order the server receives.
            Task<ResultBase<CloudFileCollection>> call = web.GetUserFileList(5, 1700000000000);
            HttpListenerContext context = await server.GetContextAsync();
            string body = Encoding.UTF8.GetString(ReadBody(context));
            Answer(context, "{\"success\":true,\"code\":200,\"lastModifiedTime\":1700000009999,\"content\":[" +
                "{\"id\":7,\"parentId\":5,\"name\":\"第一课.pptx\",\"isDir\":false,\"md5\":\"abc\",\"size\":3,\"fileAddress\":\"http://files/7\",\"thumbnailAddress\":\"http://files/7.png\",\"external\":[{\"id\":8}]}," +
                "{\"id\":9,\"parentId\":5,\"name\":\"图片\",\"isDir\":true}]}");
            ResultBase<CloudFileCollection> result = await call;

            Assert.Equal("/service-file/userFile/list", context.Request.Url.AbsolutePath);
            Assert.Equal("tok-cloud", context.Request.Headers["X-Authorization"]);
            Assert.Equal("{\"parentId\":5,\"lastModifiedTime\":1700000000000}", body);
            Assert.True(result.Success);
            Assert.Equal(1700000009999, result.LastModifiedTime);
            CloudFileModel file = result.Content[0];
            Assert.Equal(7, file.Id);
            Assert.Equal("abc", file.Md5);
            // The property name ThumbnailAdress is used as the model spells it.
            Assert.Equal("http://files/7.png", file.ThumbnailAdress);
            Assert.Equal(8, file.External.Single().Id);
            // A .pptx name is expected to come back as the 课件 source type.
            Assert.Equal(SourceType.课件, file.FileType);
            Assert.True(result.Content[1].IsDir);
        }

        [Fact]
        public async Task AFailedDeleteComesBackWithTheStatusAndNoException()
        {
            Task<ResultBase<string>> call = web.UserFileDelete(new List<long> { 3, 4 });
            HttpListenerContext context = await server.GetContextAsync();
            string body = Encoding.UTF8.GetString(ReadBody(context));
            // A 503 with a body that is not JSON: the call still completes, with Success false and
            // Code holding the HTTP status.
            Answer(context, "busy", 503);
            ResultBase<string> result = await call;

            Assert.Equal("/service-file/userFile/delete", context.Request.Url.AbsolutePath);
            Assert.Equal("{\"ids\":[3,4]}", body);
            Assert.False(result.Success);
            Assert.Equal(503, result.Code);
        }

        [Fact]
        public async Task ADownloadTheServerDoesNotServeInRangesIsRefused()
        {
            // DownloadPart is synchronous, so it runs on the thread pool while this method serves
            // its request. The ${X-Authorization} placeholder in the query never reaches the
            // server (the path and query are just /files/7); the token arrives in the header
            // instead.
            Task<ResultBase<string>> call = Task.Run(() => web.DownloadPart(server.Prefixes.First() + "files/7?X-Authorization=${X-Authorization}", "a.pptx", null));
            HttpListenerContext context = await server.GetContextAsync();
            byte[] data = new byte[10];
            // No Accept-Ranges header is sent, and the client refuses such a server with code
            // 5757.
            context.Response.ContentType = "application/octet-stream";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
            ResultBase<string> result = await call;

            Assert.Equal("/files/7", context.Request.Url.PathAndQuery);
            Assert.Equal("tok-cloud", context.Request.Headers["X-Authorization"]);
            Assert.False(result.Success);
            Assert.Equal(5757, result.Code);
        }

        [Fact]
        public async Task AFileOfThreePartsIsSentPartByPartAndClosedWithTheirList()
        {
            // 2 MiB plus 1000 bytes: with the 1048576-byte parts asserted below, this makes three
            // parts, the last one 1000 bytes long.
            byte[] content = new byte[1024 * 1024 * 2 + 1000];
            // A fixed seed keeps the content the same on every run.
            new Random(11).NextBytes(content);
            string path = Path.Combine(Path.GetTempPath(), "zv-upload-" + Guid.NewGuid().ToString("N") + ".pptx");
            File.WriteAllBytes(path, content);
            CloudFileModel model = new CloudFileModel { Name = "课件.pptx", Md5 = "whole-md5", ParentId = 12 };
            Dictionary<int, byte[]> parts = new Dictionary<int, byte[]>();
            JObject init = null, complete = null;

            Task<ResultBase<CloudFileModel>> call = web.UploadFile(model, path);
            // Any path other than init and part is taken as the completing request, and it ends
            // the loop.
            while (complete == null)
            {
                HttpListenerContext context = await server.GetContextAsync();
                byte[] body = ReadBody(context);
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/service-file/userFile/upload/init":
                        init = JObject.Parse(Encoding.UTF8.GetString(body));
                        Answer(context, "{\"success\":true,\"content\":{\"uploadId\":\"up-1\",\"uploadKey\":\"key-1\"}}");
                        break;
                    case "/service-file/userFile/upload/part":
                        Dictionary<string, byte[]> fields = Multipart(context.Request.ContentType, body);
                        Assert.Equal("up-1", Encoding.UTF8.GetString(fields["uploadId"]));
                        byte[] data = fields["file"];
                        Assert.Equal(Md5(data), Encoding.UTF8.GetString(fields["md5"]));
                        // Parts are stored by their number, so the order in which they arrive does
                        // not matter.
                        parts[int.Parse(Encoding.UTF8.GetString(fields["partNumber"]))] = data;
                        Answer(context, "{\"success\":true}");
                        break;
                    default:
                        complete = JObject.Parse(Encoding.UTF8.GetString(body));
                        Answer(context, "{\"success\":true,\"content\":{\"id\":77,\"parentId\":12,\"name\":\"课件.pptx\",\"fileAddress\":\"http://files/77\"}}");
                        break;
                }
            }
            ResultBase<CloudFileModel> result = await call;
            File.Delete(path);

            Assert.Equal(content.Length, (long)init["size"]);
            Assert.Equal(12, (long)init["parentId"]);
            Assert.Equal(new[] { 1, 2, 3 }, parts.Keys.OrderBy(k => k));
            Assert.Equal(content, parts[1].Concat(parts[2]).Concat(parts[3]).ToArray());
            Assert.Equal("key-1", (string)complete["uploadKey"]);
            // The completing request lists each part's size in order, along with its MD5.
            Assert.Equal(new long[] { 1048576, 1048576, 1000 }, complete["tags"].Select(t => (long)t["partSize"]));
            Assert.Equal(Md5(parts[3]), (string)complete["tags"][2]["md5"]);
            Assert.True(result.Success);
            Assert.Equal(77, result.Content.Id);
            // The client writes the upload id and the count of successful parts back onto the
            // model it was given.
            Assert.Equal("up-1", model.UploadId);
            Assert.Equal(3, model.UploadSuccessPartCount);
        }

        private static string Md5(byte[] data)
        {
            // Lowercase hex with no dashes, the form the client sends.
            return BitConverter.ToString(MD5.HashData(data)).Replace("-", "").ToLower();
        }

        /// <summary>The fields of a multipart/form-data body by name.</summary>
        private static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
        {
            // Boundary lines in the body are the Content-Type's boundary with two dashes in front.
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Split("boundary=")[1].Trim('"'));
            Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
            int start = IndexOf(body, boundary, 0);
            while (true)
            {
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                // A field runs from the blank line after its headers up to the next boundary. The
                // closing boundary has no headers after it, so headersEnd is -1 there and the loop
                // returns.
                int next = IndexOf(body, boundary, start + boundary.Length);
                if (headersEnd < 0 || next < 0)
                {
                    return fields;
                }
                string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
                // The name is the text after the first "name=", cut at ';' or a carriage return,
                // with its quotes trimmed.
                string name = headers.Split("name=")[1].Split(';', '\r')[0].Trim('"');
                // The data begins after the four bytes of CRLFCRLF and stops two bytes before the
                // next boundary, leaving out the CRLF that precedes it. For example, headersEnd 40
                // and next 100 give bytes 44 to 97, which is 54 bytes.
                fields[name] = body.Skip(headersEnd + 4).Take(next - 2 - headersEnd - 4).ToArray();
                start = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] value, int from)
        {
            // A plain forward search: -1 when the value does not occur at or after from.
            for (int i = from; i <= data.Length - value.Length; i++)
            {
                if (data.AsSpan(i, value.Length).SequenceEqual(value))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
