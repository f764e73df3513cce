/*
 * Shared base for the pages that use SMS codes. It checks the phone number, asks for a code and
 * runs a 60-second countdown that blocks repeat requests. GetCode sets the countdown before the
 * request is sent. GetCodeEnd then either resets it to 0 on failure or starts a one-second timer
 * whose Tick counts it down.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// The phone number, SMS code and error of the sign-in, registration and password pages; a code
    /// can be asked for again when CountDown (seconds) is back at 0.
    /// </summary>
    public class CodeViewModel : NotifyProperty
    {
        /// <summary>
        /// A 1 followed by ten digits, eleven in all: 13800000000 matches, while 23800000000 or a
        /// number with a + prefix does not.
        /// </summary>
        private static readonly Regex PhoneRegex = new Regex("^1[0-9]{10}$");

        private string phone;
        private string code;
        private string errorMsg;
        private int countDown;
        private System.Timers.Timer timer;

        public virtual string Phone
        {
            get { return phone; }
            // IsPhone is derived from Phone, so both changes are announced.
            set { phone = value; SetPropretyChanged("Phone"); SetPropretyChanged("IsPhone"); }
        }

        public bool IsPhone
        {
            get { return PhoneRegex.IsMatch(Phone ?? ""); }
        }

        public string Code
        {
            get { return code; }
            set { code = value; SetPropretyChanged("Code"); }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; SetPropretyChanged("ErrorMsg"); }
        }

        public int CountDown
        {
            get { return countDown; }
            set { countDown = value; SetPropretyChanged("CountDown"); }
        }

        /// <summary>
        /// Sends an SMS code of a kind (AuthInterfaces.CodeLogin ...) to Phone.
        /// </summary>
        protected void GetCode(string type)
        {
            if (!IsPhone)
            {
                ErrorMsg = "请输入正确的手机号";
                return;
            }
            // While counting down, a repeated request is dropped without any message.
            if (CountDown > 0)
            {
                return;
            }
            // Set before the request is sent, so a second click while it is pending also returns
            // above.
            CountDown = 60;
            AuthInterfaces.Main.GetCode(Phone, type).ContinueWith(GetCodeEnd);
        }

        private void GetCodeEnd(Task<ResultBase<object>> task)
        {
            ResultBase<object> result = task.Result;
            if (!result.Success)
            {
                ErrorMsg = result.Message;
                CountDown = 0;
                return;
            }
            // One timer is created on first use and restarted for later codes.
            if (timer == null)
            {
                timer = BasicUtil.SetTimers(Tick, 1000, true);
            }
            timer.Start();
        }

        private void Tick()
        {
            // From 60, ticks 1 to 59 each subtract one down to 1, and tick 60 sets 0 and stops the
            // timer, so a new code is allowed after 60 seconds.
            if (CountDown <= 1)
            {
                CountDown = 0;
                timer.Stop();
                return;
            }
            CountDown--;
        }
    }
}
