/*
 * Drives sign-in by password, SMS code and QR code. Password and code sign-in check their input,
 * call LoginTask and finish in LoginEnd. LoginEnd shows the error, or clears the secrets and
 * switches windows on the dispatcher. Turning ScaningQrCode on starts a background loop and
 * turning it off stops it. Each start first cancels the previous loop through its own
 * CancellationTokenSource, so only the newest loop acts. The loop fetches a code, renders it, and
 * polls until it gets a token, the code expires, an error comes back or it is cancelled.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Web.Model;
using QRCoder;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// Sign-in by password, SMS code or QR code. While ScaningQrCode is on, a QR code of the
    /// authorization service is shown and polled until the phone has scanned it, it expires
    /// (NeedManualRefresh) or scanning is turned off.
    /// </summary>
    public class LoginViewModel : CodeViewModel
    {
        /// <summary>
        /// The answer code that means the QR code has not been scanned yet; any other failing code
        /// ends polling.
        /// </summary>
        private const int NotScanned = 1601;

        private string password;
        private string qrMessage;
        private string headBgColor;
        private bool isInput;
        private bool isEnableViewbox;
        private bool isOpenResourceCodeSelect;
        private bool needManualRefresh;
        private bool scaningQrCode;
        private ImageSource qrImage;
        /// <summary>
        /// Cancels the running scan loop; each loop holds its own token, so replacing this field
        /// does not change which token an older loop watches.
        /// </summary>
        private CancellationTokenSource qrCancel;

        public LoginViewModel()
        {
            Phone = Global.Phone;
        }

        public GlobalProperty Global
        {
            get { return GlobalProperty.Instance; }
        }

        /// <summary>
        /// The resource-lock sign-in window, hidden once signed in.
        /// </summary>
        public Window LoginWindow { get; set; }

        public string Password
        {
            get { return password; }
            set { password = value; SetPropretyChanged("Password"); }
        }

        public string QrMessage
        {
            get { return qrMessage; }
            set { qrMessage = value; SetPropretyChanged("QrMessage"); }
        }

        public string HeadBgColor
        {
            get { return headBgColor; }
            set { headBgColor = value; SetPropretyChanged("HeadBgColor"); }
        }

        /// <summary>
        /// The phone number was typed, not picked from the accounts signed in before.
        /// </summary>
        public bool IsInput
        {
            get { return isInput; }
            set { isInput = value; SetPropretyChanged("IsInput"); }
        }

        public bool IsEnableViewbox
        {
            get { return isEnableViewbox; }
            set { isEnableViewbox = value; SetPropretyChanged("IsEnableViewbox"); }
        }

        public bool IsOpenResourceCodeSelect
        {
            get { return isOpenResourceCodeSelect; }
            set { isOpenResourceCodeSelect = value; SetPropretyChanged("IsOpenResourceCodeSelect"); }
        }

        /// <summary>
        /// The QR code expired or failed: a new one is only fetched on request.
        /// </summary>
        public bool NeedManualRefresh
        {
            get { return needManualRefresh; }
            set { needManualRefresh = value; SetPropretyChanged("NeedManualRefresh"); }
        }

        public ImageSource QrImage
        {
            get { return qrImage; }
            private set { qrImage = value; SetPropretyChanged("QrImage"); }
        }

        public bool ScaningQrCode
        {
            get { return scaningQrCode; }
            set
            {
                // Only a real change starts or stops scanning; QrCodeControl sets false and then
                // true to force a new code.
                if (scaningQrCode == value)
                {
                    return;
                }
                scaningQrCode = value;
                SetPropretyChanged("ScaningQrCode");
                if (value)
                {
                    StartQrCode();
                }
                else
                {
                    StopQrCode();
                }
            }
        }

        /// <summary>
        /// Signs in with Phone and Password; false when they are not filled in correctly.
        /// </summary>
        public bool BeginLogin()
        {
            if (!IsPhone)
            {
                ErrorMsg = "请输入正确的手机号";
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                ErrorMsg = "请输入密码";
                return false;
            }
            ErrorMsg = string.Empty;
            // Returns true once the request is sent; the outcome arrives later in LoginEnd.
            LoginTask.Instance().Login(Phone, Password).ContinueWith(LoginEnd);
            return true;
        }

        public void BeginCodeLogin()
        {
            if (!IsPhone)
            {
                ErrorMsg = "请输入正确的手机号";
                return;
            }
            if (string.IsNullOrEmpty(Code))
            {
                ErrorMsg = "请输入验证码";
                return;
            }
            ErrorMsg = string.Empty;
            LoginTask.Instance().CodeLogin(Phone, Code).ContinueWith(LoginEnd);
        }

        public void GetCode()
        {
            GetCode(AuthInterfaces.CodeLogin);
        }

        private void LoginEnd(Task<ResultBase<AccessToken>> task)
        {
            // A fault shows the base exception's message, a failed result the server's message;
            // Password and Code are kept so the user can retry.
            if (task.IsFaulted || !task.Result.Success)
            {
                ErrorMsg = task.IsFaulted ? task.Exception.GetBaseException().Message : task.Result.Message;
                return;
            }
            Password = string.Empty;
            Code = string.Empty;
            // The window work is queued on the UI thread, since this continuation may run on
            // another thread; without a current Application nothing happens.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Visibility is read before hiding: a visible resource-lock window means sign-in
                // started there and only that window is hidden; otherwise the main window is
                // shown.
                bool fromResource = LoginWindow != null && LoginWindow.IsVisible;
                LoginWindow?.Hide();
                if (!fromResource)
                {
                    UtilsTools.ShowWhiteMainWindow();
                }
            }));
        }

        private void StartQrCode()
        {
            // Cancels any earlier loop and its pending request before starting a new one.
            StopQrCode();
            NeedManualRefresh = false;
            CancellationTokenSource cancel = new CancellationTokenSource();
            qrCancel = cancel;
            // The loop gets the local token, not the field, so a later start that replaces
            // qrCancel cannot redirect it.
            Task.Run(() => ScanQrCode(cancel.Token));
        }

        private void StopQrCode()
        {
            qrCancel?.Cancel();
            qrCancel = null;
            try
            {
                // Also cancels the request in flight; the source may already be disposed, and that
                // exception is ignored.
                QRCodeAuthInterfaces.Main.TokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task ScanQrCode(CancellationToken cancel)
        {
            try
            {
                Auth2QrCode qrCode = await QRCodeAuthInterfaces.Main.GetQrCode().ConfigureAwait(false);
                // A stop during the fetch discards the code.
                if (cancel.IsCancellationRequested)
                {
                    return;
                }
                if (!qrCode.Success || string.IsNullOrEmpty(qrCode.DeviceCode))
                {
                    QrMessage = string.IsNullOrEmpty(qrCode.Message) ? "二维码获取失败，请刷新" : qrCode.Message;
                    NeedManualRefresh = true;
                    return;
                }
                QrImage = CreateQrImage(qrCode.VerificationUri);
                QrMessage = string.Empty;
                // Expiry uses the server's ExpiresIn in seconds, or 300 when it is not positive;
                // ExpiresIn 120 stops polling after two minutes.
                DateTime expire = DateTime.Now.AddSeconds(qrCode.ExpiresIn > 0 ? qrCode.ExpiresIn : 300);
                // Sent back with each poll and replaced by the answer's Last, kept when an answer
                // has none.
                string last = string.Empty;
                while (!cancel.IsCancellationRequested)
                {
                    if (DateTime.Now > expire)
                    {
                        QrMessage = "二维码已失效，请刷新";
                        NeedManualRefresh = true;
                        return;
                    }
                    Auth2QrCode answer = await QRCodeAuthInterfaces.Main.GetToken(qrCode.VerificationUri, qrCode.DeviceCode, last).ConfigureAwait(false);
                    if (answer == null || cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (answer.Success && answer.Content != null)
                    {
                        // The backing field is set directly so the setter's StopQrCode does not
                        // cancel this loop's token while the token sign-in is running.
                        scaningQrCode = false;
                        SetPropretyChanged("ScaningQrCode");
                        ResultBase<AccessToken> result = await LoginTask.Instance().TokenLogin(answer.Content, "").ConfigureAwait(false);
                        // Reuses LoginEnd by wrapping the result in a completed task.
                        LoginEnd(Task.FromResult(result));
                        if (!result.Success)
                        {
                            QrMessage = result.Message;
                            NeedManualRefresh = true;
                        }
                        return;
                    }
                    if (answer.Code != NotScanned)
                    {
                        QrMessage = answer.Message;
                        NeedManualRefresh = true;
                        return;
                    }
                    last = answer.Last ?? last;
                    // Waits Interval seconds, at least one (Interval 0 gives 1 s); a stop during
                    // the wait throws OperationCanceledException, which the catch below ends
                    // quietly.
                    await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, qrCode.Interval)), cancel).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the user is asked to refresh by hand.
                Log.Error("ScanQrCode", ex);
                QrMessage = "二维码获取失败，请刷新";
                NeedManualRefresh = true;
            }
        }

        /// <summary>
        /// Renders the text as a PNG QR code with medium error correction, 10 pixels per module.
        /// </summary>
        private static ImageSource CreateQrImage(string text)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text ?? string.Empty, QRCodeGenerator.ECCLevel.M))
            using (MemoryStream stream = new MemoryStream(new PngByteQRCode(data).GetGraphic(10)))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the using block may dispose it;
                // Freeze lets this image, built on a pool thread, be used by the UI.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
