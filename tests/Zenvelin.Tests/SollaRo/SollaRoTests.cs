using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.NamedPipe;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SollaRo;
using SollaRo.Applications;
using SollaRo.Models;
using Xunit;

namespace Zenvelin.Tests.SollaRo
{
    /// <summary>
    /// The add-in as ThisAddIn_Startup joins it (without the WPF App), on a PowerPoint stand-in
    /// with one open presentation, linked to a LoginMain pipe server of the test.
    /// </summary>
    public class SollaRoFixture : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly string oldBase = Constants.BaseFolder;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "zv-sollaro-" + Guid.NewGuid().ToString("N"));
        public readonly LoginMain Server = new LoginMain();
        public readonly Application App = new Application();
        public readonly Presentation Lesson;

        public class LoginMain : PipeInterfaces
        {
            public readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();

            public LoginMain()
            {
                Register((sender, type, msg) => { Received.Enqueue(JObject.Parse(msg)); return ""; });
            }

            public void Close() => Stop();
        }

        public SollaRoFixture()
        {
            Constants.BaseFolder = Folder;
            Lesson = App.Presentations.Open(Path.Combine(Folder, "lesson.pptx"));
            for (int i = 0; i < 3; i++)
            {
                Lesson.Slides.Add(new Slide());
            }
            OfficeApplication.GetInstance().Init(App);
            DataLayer.Instance.OfficApplication = OfficeApplication.GetInstance();
            DataLayer.Instance.Init();
            new MateAddinMsgDealHelper().Initial();
            string name = "ZenvelinTest" + Guid.NewGuid().ToString("N");
            Server.Start(name, true);
            PipeInterfaces.Instances().Start(name, false);
        }

        /// <summary>
        /// The messages LoginMain got that match, in order, once there is one.
        /// </summary>
        public JObject[] All(Func<JObject, bool> match)
        {
            JObject[] found = null;
            Assert.True(SpinWait.SpinUntil(() => (found = Server.Received.Where(match).ToArray()).Length > 0, Wait), "LoginMain got no such message");
            return found;
        }

        /// <summary>
        /// The next PPTToMateAddinMsgModel of that type, read as LoginMain reads it.
        /// </summary>
        public PPTToMateAddinMsgModel ForMateAddin(PPTToMateAddinMsgTypes type, Func<PPTToMateAddinMsgModel, bool> match = null)
        {
            PPTToMateAddinMsgModel found = null;
            All(m =>
            {
                if ((int)m["type"] != (int)PipeMsgType.OPEN_PPTMATE)
                    return false;
                var model = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(m["PPTMateAddinMsgType"].ToString());
                if (model.PPTMsgType != type || (match != null && !match(model)))
                    return false;
                found = model;
                return true;
            });
            return found;
        }

        public PPTVariableInfo LessonInfo
        {
            get { return OfficeApplication.GetInstance().GetPPTVarInfo(Lesson); }
        }

        public void Dispose()
        {
            PipeInterfaces.UnInstances();
            Server.Close();
            Constants.BaseFolder = oldBase;
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }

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
            // the notices come as LoginMain reads them: Send2LoginMsg, under "PPT"
            Info4Pipe[] notices = addIn.All(m => (int)m["type"] == (0x1000 | (int)PipeMsgType.Send2LoginMsg) && m["PPT"] != null).Select(m => m["PPT"].ToObject<Info4Pipe>()).ToArray();
            Assert.Equal(PPTActionType.PipeConnected, notices[0].InfoActionType);
            Info4Pipe basic = notices.First(n => n.InfoActionType == PPTActionType.ResoponseInfo);
            Assert.Equal(addIn.Lesson.FullName, basic.FullName);
            Assert.Equal(3, basic.TotalPageCount);
            addIn.All(m => (int)m["type"] == (int)PipeMsgType.GET_TOKEN);
            Assert.Equal("", addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPTPLAYSTART).Key);
        }

        [Fact]
        public void SlideShowGoesToMateAddinAndLogoutEndsIt()
        {
            SlideShowWindow show = addIn.Lesson.SlideShowSettings.Run();
            PPTToMateAddinMsgModel begin = addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_BEGIN);
            Assert.Equal(addIn.LessonInfo.PresentationMD5, begin.Key);
            Assert.Equal(3, JsonConvert.DeserializeObject<PPTSlideShowModel>(begin.Message).SlideCount);
            show.View.Next();
            addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_NEXT_SLIDE, m => JsonConvert.DeserializeObject<PPTSlideShowModel>(m.Message).SlideIndex == 1);

            addIn.Server.SendLogout(null, false);
            Assert.Equal(addIn.LessonInfo.PresentationMD5, addIn.ForMateAddin(PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_END).Key);
            Assert.Null(addIn.LessonInfo.PPTSlideShowWindow);
        }

        [Fact]
        public void UserConfigFromLoginMainIsKeptForTheUserLoginMainSignedIn()
        {
            addIn.Server.SendUserInfo("{\"Id\":42}");
            addIn.Server.SendSetUserConfig("oneStroke", true);
            Assert.True(SpinWait.SpinUntil(() => true.Equals(GlobalConfig.GetParams("oneStroke42")), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void SetConfigKeepsWhatWasWrittenToTheIniSinceStart()
        {
            string ini = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            Directory.CreateDirectory(Constants.ConfigFolder);
            File.WriteAllText(ini, "[Config]\r\nother=1\r\n");

            DataLayer.Instance.SetConfig("shown", "yes");

            Assert.Equal("yes", DataLayer.Instance.GetConfig("shown"));
            Assert.Equal("1", DataLayer.Instance.GetConfig("other"));
            Assert.Equal("", DataLayer.Instance.GetConfig("missing"));
            Assert.Contains("other=1", File.ReadAllText(ini));
        }
    }
}
