/*
 * Runs two PipeInterfaces subclasses in one process, as server and client, on a pipe name made
 * unique for each test. Each side queues the type and parsed JSON of every incoming message and
 * answers through a function that can be swapped. The first test starts the client before the
 * server and sends at once, expects that message to arrive after both connect, then checks a
 * server-to-client message and that stopping the server raises DisConnected on the client. The
 * second test shows that a handler's non-empty result goes back with the type flagged by 0x1000,
 * and that the other side does not answer such an answer.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenvelin.Tests.NamedPipe
{
    public class PipeInterfacesTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private class Pipe : PipeInterfaces
        {
            /// <summary>
            /// A BlockingCollection is used because the handler adds from the pipe's side while the
            /// test takes from its own thread.
            /// </summary>
            public readonly BlockingCollection<(int Type, JObject Msg)> Received = new BlockingCollection<(int, JObject)>();
            /// <summary>
            /// The default returns an empty string for every type; each test may replace it per
            /// instance.
            /// </summary>
            public Func<int, string> Answer = type => "";

            public Pipe()
            {
                Register((sender, type, msgParams) =>
                {
                    // The sender passed to the handler is the Communicator, not this Pipe.
                    Assert.IsType<Communicator>(sender);
                    Received.Add((type, JObject.Parse(msgParams)));
                    return Answer(type);
                });
            }

            public (int Type, JObject Msg) Next()
            {
                Assert.True(Received.TryTake(out var msg, Wait));
                return msg;
            }

            public void Close() => Stop();
        }

        /// <summary>
        /// Subscribes a handler that sets a reset event, so the test can block until Connected or
        /// DisConnected is raised. It is called before Start so an early raise is not lost.
        /// </summary>
        private static ManualResetEventSlim On(Action<EventHandler<ConnectedEventArgs>> subscribe)
        {
            var raised = new ManualResetEventSlim();
            subscribe((sender, e) => raised.Set());
            return raised;
        }

        [Fact]
        public void ClientStartedBeforeServerExchangesTypedMessagesAndSeesServerStop()
        {
            // The GUID in the name keeps concurrent runs from meeting on the same pipe.
            string name = "ZenvelinTest" + Guid.NewGuid().ToString("N");
            var server = new Pipe();
            var client = new Pipe();
            var serverUp = On(h => server.Connected += h);
            var clientUp = On(h => client.Connected += h);
            var clientDown = On(h => client.DisConnected += h);
            try
            {
                client.Start(name, false);
                client.SendLogout(null, false); // kept until the server is there
                server.Start(name, true);
                Assert.True(serverUp.Wait(Wait) && clientUp.Wait(Wait));

                var logout = server.Next();
                Assert.Equal((int)PipeMsgType.LOGOUT, logout.Type);
                // The false argument of SendLogout arrives as 0 under NeedToShowLoginWindow.
                Assert.Equal(0, (int)logout.Msg["NeedToShowLoginWindow"]);

                server.SendUserInfo("{\"Id\":7}");
                var user = client.Next();
                Assert.Equal((int)PipeMsgType.GetUserInfo, user.Type);
                // The user info arrives as a string under LoginUser, not as nested JSON.
                Assert.Equal("{\"Id\":7}", (string)user.Msg["LoginUser"]);

                server.Close();
                Assert.True(clientDown.Wait(Wait));
                Assert.False(client.IsConnected);
            }
            finally
            {
                // The server was already stopped above, so Stop runs twice on it here.
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void HandlerResultGoesBackFlaggedAndAnAnswerIsNotAnswered()
        {
            string name = "ZenvelinTest" + Guid.NewGuid().ToString("N");
            var server = new Pipe { Answer = type => type == (int)PipeMsgType.CHECK_VERSION ? "{\"version\":\"2.0\"}" : "" };
            var client = new Pipe { Answer = type => "{\"type\":1,\"to\":" + type + "}" };
            var clientUp = On(h => client.Connected += h);
            try
            {
                server.Start(name, true);
                client.Start(name, false);
                Assert.True(clientUp.Wait(Wait));

                client.CheckVersion();
                Assert.Equal((int)PipeMsgType.CHECK_VERSION, server.Next().Type);
                var answer = client.Next();
                // The answer carries the request's type with 0x1000 added, and its JSON is the
                // server's Answer result unchanged.
                Assert.Equal(0x1000 | (int)PipeMsgType.CHECK_VERSION, answer.Type);
                Assert.Equal("2.0", (string)answer.Msg["version"]);

                // the client reads the exit after the answer, so its reply to the exit comes
                // after anything it might have sent back for the answer
                server.SendExit();
                Assert.Equal((int)PipeMsgType.LOGIN_EXIT, client.Next().Type);
                var reply = server.Next();
                // The client's Answer returns JSON with "type":1 and "to" set to the incoming
                // type. The server receives it flagged with 0x1000 as LOGIN, with "to" naming the
                // exit it replies to.
                Assert.Equal(0x1000 | (int)PipeMsgType.LOGIN, reply.Type);
                Assert.Equal((int)PipeMsgType.LOGIN_EXIT, (int)reply.Msg["to"]);
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }
    }
}
