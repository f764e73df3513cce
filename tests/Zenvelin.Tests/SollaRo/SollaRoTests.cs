/*
 * Hosts the SollaRo add-in inside the test process. The fixture points Constants.BaseFolder at a
 * fresh temporary folder and starts the add-in's shared pipe client on a unique name. It then
 * starts ThisAddIn with an Application service and opens a three-slide presentation, and only
 * after that starts a LoginMain pipe server that records every message as JSON. Tests read that
 * record through All, Notices and ForMateAddin, which spin for up to ten seconds until something
 * matches; everything sent since startup stays in the record, so the order in which the tests run
 * does not matter. Dispose shuts the add-in down, stops the server, restores the base folder and
 * deletes the temporary folder.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.NamedPipe;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SollaRo;
using SollaRo.Applications;
using SollaRo.Models;
using Xunit;

namespace Zenvelin.Tests.SollaRo
{
    /// <summary>
    /// The add-in as the host loads it (ThisAddIn through the VSTO stand-in, started on the test's
    /// thread, where it goes without the WPF App), on a PowerPoint stand-in with one open
    /// presentation, linked to a LoginMain pipe server of the test.
    /// </summary>
    public class SollaRoFixture : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// BaseFolder is static, so its old value is kept here and put back in Dispose.
        /// </summary>
        private readonly string oldBase = Constants.BaseFolder;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "zv-sollaro-" + Guid.NewGuid().ToString("N"));
        public readonly LoginMain Server = new LoginMain();
        public readonly Application App = new Application();
        public readonly Presentation Lesson;
        public readonly ThisAddIn AddIn;

        public class LoginMain : PipeInterfaces
        {
            public readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();

            public LoginMain()
            {
                // Every message is parsed and queued, whatever its type, and answered with an
                // empty string. A ConcurrentQueue is used because the tests read it while the pipe
                // adds to it.
                Register((sender, type, msg) => { Received.Enqueue(JObject.Parse(msg)); return ""; });
            }

            public void Close() => Stop();
        }

        public SollaRoFixture()
        {
            // Set before startup so the add-in's files and folders land under the temporary
            // folder.
            Constants.BaseFolder = Folder;
            // the add-in's pipe goes to the test's LoginMain: its own start on "LoginMainPipe" is
            // then a later start, which does nothing
            string name = "ZenvelinTest" + Guid.NewGuid().ToString("N");
            PipeInterfaces.Instances().Start(name, false);
            // The add-in gets the Application through this container, registered under its own
            // type.
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(Application), App);
            AddIn = new ThisAddIn(new Factory(), services);
            AddIn.PerformStartup();
            Lesson = App.Presentations.Open(Path.Combine(Folder, "lesson.pptx"));
            for (int i = 0; i < 3; i++)
            {
                Lesson.Slides.Add(new Slide());
            }
            // The server starts last, so the messages the add-in sent during startup wait for the
            // connection and then all land in Received.
            Server.Start(name, true);
        }

        /// <summary>
        /// The messages LoginMain got that match, in order, once there is one.
        /// </summary>
        public JObject[] All(Func<JObject, bool> match)
        {
            JObject[] found = null;
            // Each spin re-filters the whole queue. found holds the last snapshot, so the array
            // returned holds every match received up to that point, in arrival order.
            Assert.True(SpinWait.SpinUntil(() => (found = Server.Received.Where(match).ToArray()).Length > 0, Wait), "LoginMain got no such message");
            return found;
        }

        /// <summary>
        /// The add-in's notices about its presentations, as LoginMain reads them (Send2LoginMsg,
        /// under "PPT"), in order, once one matches.
        /// </summary>
        public Info4Pipe[] Notices(Func<Info4Pipe, bool> match)
        {
            Info4Pipe[] notices = null;
            All(m =>
            {
                // Only flagged Send2LoginMsg messages that carry a PPT field count. The returned
                // array holds all such notices, not just the matching ones; one match only ends
                // the wait, which lets callers look for other action types in the same array.
                if ((int)m["type"] != (0x1000 | (int)PipeMsgType.Send2LoginMsg) || m["PPT"] == null)
                    return false;
                notices = Server.Received.Where(r => (int)r["type"] == (0x1000 | (int)PipeMsgType.Send2LoginMsg) && r["PPT"] != null).Select(r => r["PPT"].ToObject<Info4Pipe>()).ToArray();
                return notices.Any(match);
            });
            return notices;
        }

        /// <summary>
        /// The next PPTToMateAddinMsgModel of that type, read as LoginMain reads it.
        /// </summary>
        public PPTToMateAddinMsgModel ForMateAddin(PPTToMateAddinMsgTypes type, Func<PPTToMateAddinMsgModel, bool> match = null)
        {
            PPTToMateAddinMsgModel found = null;
            All(m =>
            {
                // These messages come unflagged as OPEN_PPTMATE, and the model is stored as a JSON
                // string under PPTMateAddinMsgType.
                if ((int)m["type"] != (int)PipeMsgType.OPEN_PPTMATE)
                    return false;
                var model = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(m["PPTMateAddinMsgType"].ToString());
                if (model.PPTMsgType != type || (match != null && !match(model)))
                    return false;
                // Where(...).ToArray() runs this predicate over the whole queue, so found ends as
                // the last matching model received so far, not the first.
                found = model;
                return true;
            });
            return found;
        }

        public PPTVariableInfo LessonInfo
        {
            // Read afresh on every access through the OfficeApplication singleton, so it reflects
            // the current slide show state.
            get { return OfficeApplication.GetInstance().GetPPTVarInfo(Lesson); }
        }

        public void Dispose()
        {
            // The add-in shuts down while the server is still up, and only then is the server
            // closed.
            AddIn.PerformShutdown();
            Server.Close();
            Constants.BaseFolder = oldBase;
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }

    /// <summary>
    /// Tests in the BaseFolder collection do not run in parallel with each other, so no other test
    /// there changes BaseFolder while this fixture uses it.
    /// </summary>
    [Collection("BaseFolder")]
    public class SollaRoTests : IClassFixture<SollaRoFixture>
    {
        private readonly SollaRoFixture addIn;

        public SollaRoTests(SollaRoFixture addIn)
        {
            this.addIn = addIn;
        }

        [Fact]
        public void ConnectingTellsLoginMainAboutThePresentationAndStartsMateAddin()
        {
            // no user yet: LoginMain is asked for its sign-in
            addIn.All(m => (int)m["type"] == (int)PipeMsgType.REGISTER_AUTOSTART);
            // The wait ends on ResoponseInfo, but the array holds every PPT notice received, which
            // is why PipeConnected can be looked for in it.
            Info4Pipe[] notices = addIn.Notices(n => n.InfoActionType == PPTActionType.ResoponseInfo);
            Assert.Contains(notices, n => n.InfoActionType == PPTActionType.PipeConnected);
            Info4Pipe basic = notices.First(n => n.InfoActionType == PPTActionType.ResoponseInfo);
            Assert.Equal(addIn.Lesson.FullName, basic.FullName);
            // The fixture added three slides to the presentation.
            Assert.Equal(3, basic.TotalPageCount);
            addIn.All(m => (int)m["type"] == (int)PipeMsgType.GET_TOKEN);
            // The play-start message carries an empty string as its key.
            Assert.Equal("", addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPTPLAYSTART).Key);
        }

        [Fact]
        public void SlideShowGoesToMateAddinAndThePhonesRemoteAndLogoutEndsIt()
        {
            SlideShowWindow show = addIn.Lesson.SlideShowSettings.Run();
            PPTToMateAddinMsgModel begin = addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_BEGIN);
            Assert.Equal(addIn.LessonInfo.PresentationMD5, begin.Key);
            Assert.Equal(3, JsonConvert.DeserializeObject<PPTSlideShowModel>(begin.Message).SlideCount);
            show.View.Next();
            // After one Next from the first slide, the add-in message has SlideIndex 1, while the
            // notice to LoginMain below has CurPageIndex 2.
            addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_NEXT_SLIDE, m => JsonConvert.DeserializeObject<PPTSlideShowModel>(m.Message).SlideIndex == 1);
            // LoginMain's PPTControlExecuter tells the phone: opened, then the slide (from 1)
            Info4Pipe[] notices = addIn.Notices(n => n.InfoActionType == PPTActionType.Paged && n.CurPageIndex == 2);
            Assert.Contains(notices, n => n.InfoActionType == PPTActionType.Played && n.MD5 == addIn.LessonInfo.PresentationMD5);
            Assert.Equal(3, notices.Last(n => n.InfoActionType == PPTActionType.Paged).TotalPageCount);

            addIn.Server.SendLogout(null, false);
            Assert.Equal(addIn.LessonInfo.PresentationMD5, addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_END).Key);
            // Ending the show clears the stored slide show window.
            Assert.Null(addIn.LessonInfo.PPTSlideShowWindow);
            Assert.Equal(addIn.Lesson.FullName, addIn.Notices(n => n.InfoActionType == PPTActionType.StopPlayed).Last().FullName);
        }

        [Fact]
        public void UserConfigFromLoginMainIsKeptForTheUserLoginMainSignedIn()
        {
            addIn.Server.SendUserInfo("{\"Id\":42}");
            addIn.Server.SendSetUserConfig("oneStroke", true);
            // The key is the config name with the id of the user LoginMain sent, so "oneStroke"
            // for Id 42 is stored as "oneStroke42".
            Assert.True(SpinWait.SpinUntil(() => true.Equals(GlobalConfig.GetParams("oneStroke42")), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void SetConfigKeepsWhatWasWrittenToTheIniSinceStart()
        {
            // ConfigFolder lies under the temporary BaseFolder, so this ini file belongs to this
            // test run.
            string ini = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            Directory.CreateDirectory(Constants.ConfigFolder);
            // The ini is written directly and not through DataLayer, so SetConfig has to keep the
            // "other" entry that it did not write.
            File.WriteAllText(ini, "[Config]\r\nother=1\r\n");

            DataLayer.Instance.SetConfig("shown", "yes");

            Assert.Equal("yes", DataLayer.Instance.GetConfig("shown"));
            Assert.Equal("1", DataLayer.Instance.GetConfig("other"));
            // A key that is not there reads as an empty string, not null.
            Assert.Equal("", DataLayer.Instance.GetConfig("missing"));
            Assert.Contains("other=1", File.ReadAllText(ini));
        }
    }
}
