/*
 * Calls DataLayer's JSON handlers directly and checks the static state they leave behind:
 * Constants.BaseService and MqHostPort, the token on GlobalProperty and MateWebInterfaces.Main,
 * the board-open flag, and per-user GlobalConfig entries. Because all of these are process-wide,
 * Dispose resets the service and puts back the port and user saved when the instance was built.
 */
using System;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Utils;
using Xunit;

namespace Zenvelin.Tests.MateAddin
{
    /// <summary>
    /// What MateAddin keeps from the JSON messages LoginMain passes on to it (the paths that raise
    /// no event: the event bus needs WPF's dispatcher). The service is the loopback address; the
    /// settings file's service is in force again afterwards.
    /// </summary>
    [Collection("BaseFolder")]
    public class DataLayerTests : IDisposable
    {
        private const string Service = "127.0.0.1:1";
        /// <summary>
        /// Saved per test instance before any handler runs, so Dispose can restore them.
        /// </summary>
        private readonly int oldPort = Constants.MqHostPort;
        private readonly UserModel oldUser = GlobalProperty.Instance.UserInfo;

        public void Dispose()
        {
            Constants.BaseService = null;
            Constants.MqHostPort = oldPort;
            GlobalProperty.Instance.UserInfo = oldUser;
        }

        [Fact]
        public void TokenMessageSetsTheBrokerAndTheToken()
        {
            DataLayer.Instance.GetToken("{\"type\":3,\"Token\":\"tok-1\",\"service\":\"" + Service + "\",\"port\":\"1884\"}");

            Assert.Equal(Service, Constants.BaseService);
            // The port arrives as the string 1884 and is stored as the int 1884.
            Assert.Equal(1884, Constants.MqHostPort);
            Assert.Equal("tok-1", GlobalProperty.Instance.Token);
            Assert.Equal("tok-1", MateWebInterfaces.Main.Token);
        }

        [Fact]
        public void TokenWithoutPortGivesPortZero()
        {
            DataLayer.Instance.GetToken("{\"type\":3,\"Token\":\"tok-2\",\"service\":\"" + Service + "\"}");

            // After a message with no port field, MqHostPort reads 0.
            Assert.Equal(0, Constants.MqHostPort);
        }

        [Fact]
        public void ClosedResourceWindowOutsideAShowMarksTheBoardClosed()
        {
            DataLayer.Instance.SetWhriteBoardBackground("{\"type\":44,\"IsOpen\":1,\"IsPPT\":false}");

            Assert.False(Constants.IsBoardOpend);
        }

        [Fact]
        public void OneStrokeSettingIsKeptForTheSignedInUser()
        {
            GlobalProperty.Instance.UserInfo = new UserModel { Id = 4711 };

            DataLayer.Instance.SetUserConfig("{\"type\":26,\"oneStroke\":true}");

            // The key is oneStroke followed by the user Id, so user 4711 gives oneStroke4711.
            Assert.Equal(true, GlobalConfig.GetParams("oneStroke4711"));
        }

        [Fact]
        public void OneStrokeSettingWithoutUserIsDropped()
        {
            GlobalProperty.Instance.UserInfo = null;

            DataLayer.Instance.SetUserConfig("{\"type\":26,\"oneStroke\":true}");

            // With no signed-in user, nothing is stored under the key oneStroke-1.
            Assert.Null(GlobalConfig.GetParams("oneStroke-1"));
        }
    }
}
