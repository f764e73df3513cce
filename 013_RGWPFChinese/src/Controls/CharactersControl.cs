/*
 * Hosts a row of CharacterStrokes items, one per Chinese character, that can be edited, shown,
 * spoken and saved as a single element on a canvas. Plain text is split per char, then segmented
 * with Jieba; each word's pinyin comes from a phrase table opened through DbAddress. Saved JSON
 * (SaveCharacterInfo) is restored item by item instead. Every child reports user actions through
 * MultiInput, which Character_MultiInput turns into inserts, deletes, cursor moves, selection and
 * speech. Playback downloads one audio file per syllable into a temp cache and plays it through
 * the shared HanziManager.MediaPlayer, falling back to the speech synthesizer on a WebException.
 */
using log4net;
using Newtonsoft.Json;
using RG.WPF.Chinese.Model;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Actions;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Plugin;
using RG.WPF.Chinese.BLL;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// Tells style tooling that ItemContainerStyle applies to CharacterStrokes, the same type
    /// GetContainerForItemOverride creates.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(CharacterStrokes))]
    public class CharactersControl : ItemsControl, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type, resolved once per instance through reflection on
        /// the constructor.
        /// </summary>
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// AddBtn, ImageGird and SpeekBtn stay null until Init or InitButton assigns them, which is
        /// why ChangSpeekVisibility and OnCharacterModeChanged check AddBtn for null first.
        /// </summary>
        private StylusPlugInButton AddBtn;
        private Grid ImageGird;
        private StylusPlugInButton SpeekBtn;
        /// <summary>
        /// Replaced by CanclePlayAudio before each playback; PlayAudio reads its Token, so
        /// CanclePlayAudio has to run first or this field is still null.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Position of the last left-button press, compared with the release point in
        /// OnPreviewMouseUp to decide whether the control was clicked.
        /// </summary>
        Point pressPoint;
        /// <summary>
        /// Both data-access objects are null while DbAddress does not name an existing file, and
        /// are handed to every item by AttachHandlers and OnDbAddressChanged.
        /// </summary>
        private BLLChineseCharacter bllChineseCharacter;
        private BLLChinesePhrases bllChinesePhrases;
        /// <summary>
        /// Holds the last restored or saved state; InitCharacters and GetInfo replace it, and the
        /// screenshot methods write the image path into it.
        /// </summary>
        SaveCharacterInfo info = new SaveCharacterInfo();
        /// <summary>
        /// Sets up the synthesizer, commands and data path, then adds one blank item, so a new
        /// control is never empty.
        /// </summary>
        public CharactersControl()
        {
            // If creating or configuring the synthesizer throws, the error is only logged and
            // construction continues; speech may then be null, which every later use allows for
            // with ?.
            try
            {
                speech = new SpeechSynthesizer();
                speech.Volume = 100;
                // SpeechSynthesizer.Rate runs from -10 to 10 with 0 as normal, so -3 speaks slower
                // than the default.
                speech.Rate = -3;
                speech.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Child);
                // The gender/age hint gives a fallback voice; if a voice with this exact installed
                // name exists, it replaces the hinted one.
                foreach (var item in speech.GetInstalledVoices())
                {
                    if (item.VoiceInfo.Name.Equals("Microsoft Huihui Desktop"))
                    {
                        speech.SelectVoice("Microsoft Huihui Desktop");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("初始化声音失败：", e);
            }

            // The Loaded handler does nothing; Unloaded closes the popup.
            Loaded += CharacterControl_Loaded;
            Unloaded += CharacterControl_Unloaded;
            // Each command ignores its parameter and forwards to a private method that raises the
            // matching routed event or plays speech.
            SpeekCommand = new SimpleCommand(null, (a) =>
            {
                SpeechAll();
            });
            InsertCommand = new SimpleCommand(null, (a) =>
            {
                Insert();
            });
            CancelCommand = new SimpleCommand(null, (a) =>
            {
                Cancel();
            });
            // Appends a blank box already in TextInput mode and raises TextChanged so listeners
            // re-read Text.
            AddCommand = new SimpleCommand(null, (a) =>
            {
                Add(this, CharacterMode.TextInput);
                this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            });
            // Assigning DbAddress runs OnDbAddressChanged, which builds the data-access objects
            // when the file exists; items added later receive them in AttachHandlers.
            DbAddress = Path.Combine(Constants.LocalFolder, "ChineseCharactersLite.db");
            // A fresh Id per control; InitCharacters and SetInfo overwrite it with a saved one,
            // and it is the screenshot file name.
            Id = Guid.NewGuid().ToString();
            // Mode still holds its default (Default) here, so the starting blank box is in Default
            // mode.
            Add(this, Mode);
        }

        /// <summary>
        /// With json true, character is a serialized SaveCharacterInfo; otherwise it is plain text
        /// with one item per char. The parameterless constructor runs first, so a blank item is
        /// already present.
        /// </summary>
        public CharactersControl(string character, CharacterMode mode = CharacterMode.Show, bool json = true) : this()
        {
            try
            {
                // Mode is set before building items because the plain-text path reads the Mode
                // property rather than the mode argument.
                Mode = mode;
                if (json)
                {
                    // If the JSON holds no characters, InitCharacters returns before clearing, so
                    // the constructor's blank item remains.
                    InitCharacters(character, mode);
                }
                else
                {
                    SetText(character, mode);
                }

                // HasText reflects whether any item holds a character; for the plain-text path it
                // is read right after the items are added, before pinyin arrives.
                HasText = !string.IsNullOrEmpty(Text);
                ChangSpeekVisibility();
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Returns at once when the text is unchanged; otherwise rebuilds all items. An empty or
        /// null value leaves one blank box, so the control always keeps at least one item. The json
        /// flag picks JSON restore or per-character text.
        /// </summary>
        public void SetText(string character, CharacterMode mode = CharacterMode.Show, bool json = false)
        {
            if (Text == character)
            {
                return;
            }

            Items.Clear();
            if (string.IsNullOrEmpty(character))
            {
                var item = new CharacterStrokes();
                item.Character = character;
                item.Mode = mode;
                item.ApplyTemplate();
                Items.Add(item);
                return;
            }

            // The JSON branch passes mode to InitCharacters, while the plain-text branch uses the
            // current Mode property and ignores the mode argument.
            if (json)
            {
                InitCharacters(character, mode);
            }
            else
            {
                InitCharacters(character);
            }
        }

        /// <summary>
        /// Boxes are added synchronously before the first await, so they exist when SetText
        /// returns; pinyin is filled in later when GetPinyin completes, and callers cannot await
        /// that step.
        /// </summary>
        private async void InitCharacters(string character)
        {
            // Splits by UTF-16 char, so a character outside the basic plane would become two
            // boxes.
            for (int i = 0; i < character.Length; i++)
            {
                var item = new CharacterStrokes();
                item.Character = character[i].ToString();
                item.ApplyTemplate();
                Items.Add(item);
                // Mode is assigned after the item is in Items, the same order the Add helper uses.
                item.Mode = Mode;
            }

            var pinyin = await GetPinyin(character);
            // Pinyin is applied only when there is one entry per box; on a count mismatch the
            // boxes keep no pinyin from this step.
            if (pinyin.Count == Items.Count)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    var item = Items[i] as CharacterStrokes;
                    if (item != null)
                    {
                        item.Pinyin = pinyin[i].Pinyin;
                        item.UpdatePinyin();
                    }
                }
            }
        }

        /// <summary>
        /// Segments the text into words, looks those words up in the phrase table, and expands the
        /// results back to one entry per character.
        /// </summary>
        private async Task<List<PinyinExact>> GetPinyin(string input)
        {
            var cuts = new JiebaNet.Segmenter.JiebaSegmenter().Cut(input, false, true);
            List<Phrases> phrases;
            // With no phrase table the list stays empty, so every character later gets an empty
            // pinyin.
            if (bllChinesePhrases == null)
            {
                phrases = new List<Phrases>();
            }
            else if (HanziManager.IsPPT)
            {
                phrases = bllChinesePhrases.FindAll("Phrase", cuts.ToArray());
            }
            else
            {
                phrases = await bllChinesePhrases.FindAllAsync("Phrase", cuts.ToArray());
            }
            return ExtractPinyinExact(cuts.ToList(), phrases);
        }

        /// <summary>
        /// Spreads each word's space-separated pinyin over its characters by position. Example: a
        /// two-character word stored as "ni3 hao3" yields "ni3" for the first character and "hao3"
        /// for the second. A word missing from phrases gives empty pinyin for each of its
        /// characters, and extra syllables are ignored. Two phrases rows with the same Phrase make
        /// ToDictionary throw.
        /// </summary>
        public List<PinyinExact> ExtractPinyinExact(List<string> cuts, List<Phrases> phrases)
        {
            List<PinyinExact> exacts = new List<PinyinExact>();
            var phraseDic = phrases?.ToDictionary(it => it.Phrase, it => it.Pinyin);
            cuts.ForEach(cut =>
            {
                var pinyins = phraseDic.ContainsKey(cut) ? phraseDic[cut] : string.Empty;
                for (int pIndex = 0; pIndex < cut.ToArray().Length; pIndex++)
                {
                    var exact = new PinyinExact
                    {
                        Phrase = cut,
                        Character = cut.ToArray()[pIndex].ToString(),
                        Pinyin = pinyins.Split(' ').Length > pIndex ? pinyins.Split(' ')[pIndex] : string.Empty
                    };
                    exacts.Add(exact);
                }
            });
            return exacts;
        }

        /// <summary>
        /// Restores boxes from a serialized SaveCharacterInfo and adopts its Id, so later
        /// screenshots reuse the same file name. Null entries become blank boxes; the others keep
        /// their saved pinyin, character and full CharacterInfo.
        /// </summary>
        private void InitCharacters(string character, CharacterMode mode)
        {
            Mode = mode;
            if (string.IsNullOrEmpty(character))
            {
                return;
            }

            info = JsonConvert.DeserializeObject<SaveCharacterInfo>(character);
            Id = info.Id;
            List<CharacterInfo> characters = info.Characters;
            // An empty or missing list returns before Items.Clear, leaving the existing boxes
            // untouched while Id and info have already been replaced.
            if (characters == null || characters.Count == 0)
            {
                return;
            }
            Items.Clear();
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i] == null)
                {
                    Add(this, Mode);
                }
                else
                {
                    Add(this, Mode, characters[i].SelectedPinyin, characters[i].Character, characters[i]);
                }
            }
        }

        /// <summary>
        /// Resolved lazily and cached in locationPath; the setter overrides it.
        /// </summary>
        public string LocalFolder
        {
            get
            {
                if (string.IsNullOrEmpty(locationPath))
                {
                    try
                    {
                        // GetEntryAssembly can return null, for example when the process entry
                        // point is not managed; the resulting exception falls through to the catch
                        // below.
                        locationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                        // Fallback takes the type of the calling frame and uses its assembly's
                        // file location.
                        Type type = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().ReflectedType;

                        locationPath = Assembly.GetAssembly(type).Location;
                    }

                    // Any value that is not an existing directory, such as an assembly file path,
                    // is reduced to its containing directory.
                    if (!string.IsNullOrEmpty(locationPath) && !Directory.Exists(locationPath))
                    {
                        locationPath = Path.GetDirectoryName(locationPath);
                    }
                }

                return locationPath;
            }
            set
            {
                locationPath = value;
            }
        }
        private string locationPath;

        /// <summary>
        /// Optional values are copied only when non-empty, so a blank box keeps the defaults of
        /// CharacterStrokes. The template is applied before insertion, and Mode is set only after
        /// the item is in the collection.
        /// </summary>
        private CharacterStrokes Add(CharactersControl control, CharacterMode mode, string Pinyin = "", string Character = "", CharacterInfo characterInfo = null)
        {
            CharacterStrokes item = new CharacterStrokes();
            if (!string.IsNullOrEmpty(Pinyin))
            {
                item.Pinyin = Pinyin;
            }

            if (!string.IsNullOrEmpty(Character))
            {
                item.Character = Character;
            }

            if (characterInfo != null)
            {
                item.CharacterInfo = characterInfo;
            }
            item.ApplyTemplate();

            control.Items.Add(item);
            item.Mode = mode;
            return item;
        }

        private void CharacterControl_Loaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing the popup on unload keeps a reopened control from showing a stale popup.
        /// </summary>
        private void CharacterControl_Unloaded(object sender, EventArgs e)
        {
            IsPopupOpen = false;
        }

        /// <summary>
        /// Cancel, Insert and SpeechBubble only raise bubbling routed events; the behaviour lives
        /// in whatever handles them up the tree.
        /// </summary>
        private void Cancel()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }

        private void Insert()
        {
            this.RaiseEvent(new RoutedEventArgs(CharactersControl.InsertClickEvent, this));
        }

        private void SpeechBubble()
        {
            this.RaiseEvent(new RoutedEventArgs(CharactersControl.SpeechClickEvent, this));
        }

        /// <summary>
        /// Raises SpeechClick, stops any earlier playback, then gathers each item's phoneme in
        /// order, skipping blank ones, and plays the sequence.
        /// </summary>
        private void SpeechAll()
        {
            SpeechBubble();
            CanclePlayAudio();
            List<ReadModel> phonemes = new List<ReadModel>();
            // The foreach casts each item to CharacterStrokes, which holds because the control
            // only ever adds that type.
            foreach (CharacterStrokes item in Items)
            {
                string phoneme = item.GetPhoneme();
                if (string.IsNullOrEmpty(phoneme))
                {
                    continue;
                }

                phonemes.Add(new ReadModel { Character = item.Character, Phoneme = phoneme });
            }

            PlayAudio(phonemes);
        }

        /// <summary>
        /// Cancels the token that earlier PlayAudio work is watching and always leaves a fresh,
        /// uncancelled source for the next call; it also silences the synthesizer if it is still
        /// speaking from a previous fallback.
        /// </summary>
        private void CanclePlayAudio()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }
            else
            {
                tokenSource = new CancellationTokenSource();
            }
            if (speech?.State == SynthesizerState.Speaking)
            {
                speech?.SpeakAsyncCancelAll();

            }
        }

        /// <summary>
        /// Remains null if the constructor failed to create a synthesizer.
        /// </summary>
        private SpeechSynthesizer speech = null;

        /// <summary>
        /// Runs off the UI thread. It first resets the shared player on the dispatcher, then
        /// resolves each phoneme to a cached audio file, downloading any that are missing, and
        /// queues the paths. Finally it opens and plays the first queued file on the dispatcher;
        /// later paths stay in HanziManager.PlayList.
        /// </summary>
        private void PlayAudio(List<ReadModel> phonemes)
        {
            CancellationToken token = tokenSource.Token;
            var playTask = Task.Run(() =>
            {
                // MediaPlayer is a dispatcher object, so creating, stopping and clearing it is
                // done through Dispatcher.Invoke; an existing player is reused and its queue
                // emptied so old syllables do not play.
                Dispatcher.Invoke(new Action(() =>
                {
                   if (HanziManager.MediaPlayer != null)
                    {
                        HanziManager.MediaPlayer.Stop();
                        HanziManager.PlayList.Clear();
                    }
                    else
                    {
                        HanziManager.MediaPlayer = new System.Windows.Media.MediaPlayer();
                    }
                }));
                try
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this changes TLS
                    // for every later request in the application.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Cancellation is checked here, before any download starts; Task.Run with the
                    // same token also skips the whole body if it was cancelled before starting.
                    token.ThrowIfCancellationRequested();
                    foreach (var item in phonemes)
                    {
                        // Spaces and every '5' are removed from the phoneme before it becomes the
                        // query value and the cache key.
                        var py = item.Phoneme.Replace(" ", "").Replace("5", "");
                        string url = Constants.BaseUrl + "/service-file/piny/d?word=" + py;
                        // The cache name is the encrypted syllable, so a syllable is only
                        // downloaded once while the same file is still present. The folder string
                        // is concatenated directly, so Constants.TempFolder must end with a path
                        // separator.
                        var filePath = Constants.TempFolder + EncryptString(py) + ".wav";
                        if (!System.IO.File.Exists(filePath))
                        {
                            DownloadFile(url, filePath);
                        }

                        HanziManager.PlayList.Enqueue(filePath);
                    }
                }
                catch (Exception ex)
                {
                    // A WebException, including the one DownloadFile throws when offline or on a
                    // bad content type, switches to local speech. A cancellation stops the player.
                    // Any other exception is only logged and falls through to the play step.
                    log.Error(ex.Message);
                    if (ex is WebException)
                    {
                        PromptBuilder builder = new PromptBuilder();
                        foreach (ReadModel phoneme in phonemes)
                        {
                            // Builds SSML phoneme elements with the SAPI phone alphabet so the
                            // synthesizer uses the stored pronunciation instead of guessing one
                            // from the character.
                            builder.AppendSsmlMarkup("<phoneme alphabet=\"sapi\" ph=\"" + phoneme.Phoneme + "\">" + phoneme.Character + "</phoneme>");
                        }
                        speech?.SpeakAsync(builder);
                        return;
                    }

                    if (ex is OperationCanceledException)
                    {
                        HanziManager.MediaPlayer.Stop();
                        return;
                    }
                }
                // Only reached when no return happened above; it takes the first queued path and
                // starts playback on the UI thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    HanziManager.MediaPlayer.Open(new Uri(HanziManager.PlayList.Dequeue()));
                    HanziManager.MediaPlayer.Play();
                }));
            }, token);
        }

        /// <summary>
        /// Throws immediately when the global network-error flag is set, otherwise downloads and
        /// then checks that Content-Type equals "audio/mpeg" exactly, deleting the file and
        /// throwing WebException when it does not.
        /// </summary>
        private void DownloadByWebClient(string url, string savePath)
        {
            if (GlobalNotifyProperty.NetError)
            {
                throw new WebException("网络异常");
            }
            using (WebClient client = new WebClient())//创建WebClient webrequest不支持手动设置Content-Type
            {
                client.DownloadFile(url, savePath);
                if (client.ResponseHeaders["Content-Type"] != "audio/mpeg")
                {
                    if (File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }

                    throw new WebException("下载文件失败");
                }
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="savePath"></param>
        public void DownloadFile(string url, string savePath)
        {
            // Raising WebException here, instead of trying the request, sends PlayAudio straight
            // to its synthesizer fallback when the network is known to be down.
            if (GlobalNotifyProperty.NetError)
            {
                throw new WebException("网络异常");
            }
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            // HttpWebRequest.Timeout is in milliseconds, so GetResponse gives up after one second.
            req.Timeout = 1000;
            HttpWebResponse res = req.GetResponse() as HttpWebResponse;
            // The header must equal "audio/mpeg" exactly; any other value deletes an existing file
            // at savePath and throws, which also leads PlayAudio to speak through the synthesizer.
            if (res.Headers["Content-Type"] != "audio/mpeg")
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }

                throw new WebException("下载文件失败");
            }
            using (System.IO.Stream stream = res.GetResponseStream())
            {
                // FileMode.Create truncates an existing file, and the body is copied in 1024-byte
                // chunks until Read returns 0.
                using (System.IO.Stream sw = new System.IO.FileStream(savePath, System.IO.FileMode.Create))
                {
                    byte[] nbytes = new byte[1024];
                    int nReadSize = stream.Read(nbytes, 0, nbytes.Length);
                    while (nReadSize > 0)
                    {
                        sw.Write(nbytes, 0, nReadSize);
                        
                        nReadSize = stream.Read(nbytes, 0, nbytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The cache lookup in PlayAudio finds an earlier file only if SecurityUtil.Encrypt returns
        /// the same text for the same syllable each time.
        /// </summary>
        private string EncryptString(string str)
        {
            return SecurityUtil.Encrypt(str, "<ENCRYPTION_KEY>");
        }

        private string DecryptString(string str)
        {
            return SecurityUtil.Decrypt(str, "<ENCRYPTION_KEY>");
        }

        #region 播放以及查看
        /// <summary>
        /// Marks the event handled so the button does nothing further with it; e is null when the
        /// call comes through InvokeAction.
        /// </summary>
        private void SpeekBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SpeechAll();
            if (e != null)
            {
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Appends a blank box in the current Mode (AddCommand forces TextInput instead) and raises
        /// TextChanged; MaxLength is not checked here, only enforced by hiding AddBtn in
        /// ChangSpeekVisibility.
        /// </summary>
        private void AddBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Add(this, Mode);
            this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shown by both insert cases when the typed text plus the current text exceeds MaxLength;
        /// the insert still proceeds up to the limit.
        /// </summary>
        private void RaiseGreaterThanMaximumLength()
        {
            var notify = new NotificationContent() { Title = "", Message = "最多输入7个汉字" };
            NotificationManager.Show(notify, "");
        }

        /// <summary>
        /// The template must contain StylusPlugInButton parts named AddBtn and SpeekBtn, because
        /// Init subscribes to them without null checks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        #region  重写事件

        /// <summary>
        /// Items that are CharacterStrokes act as their own containers; any other item would be
        /// wrapped in a new CharacterStrokes.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CharacterStrokes();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is CharacterStrokes);
        }

        /// <summary>
        /// The cast is sound because every container is a CharacterStrokes, whether the item itself
        /// or one created above.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AttachHandlers((CharacterStrokes)element);
        }

        /// <summary>
        /// Subscribes to the item's events and hands it the current database path and data-access
        /// objects, so items added after a DbAddress change still receive them.
        /// </summary>
        private void AttachHandlers(CharacterStrokes element)
        {
            element.CharacterChanged += Element_CharacterChanged;
            element.MultiInput += Character_MultiInput;
            element.DbAddress = this.DbAddress;
            element.bllChineseCharacter = this.bllChineseCharacter;
            element.bllChinesePhrases = this.bllChinesePhrases;
        }

        /// <summary>
        /// HasText becomes false only when the sole box is emptied and true whenever the changed
        /// box holds a character; clearing one box among several leaves HasText as it was.
        /// </summary>
        private void Element_CharacterChanged(object sender, RoutedEventArgs e)
        {
            var s = sender as CharacterStrokes;
            if (Items.IndexOf(s) == 0 && Items.Count == 1 && string.IsNullOrEmpty(s.Character))
            {
                HasText = false;
            }
            else if (!string.IsNullOrEmpty(s.Character))
            {
                HasText = true;
            }

            ChangSpeekVisibility();
        }

        /// <summary>
        /// The empty override does not call the base method, so the base left-button handling is
        /// skipped for this control.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Central handler for every child request. index is the sender's position, and e must be a
        /// MultiInputMessages. itemMode is the mode boxes take when they are not being edited: Show
        /// when the control is in TextInput or Show, Default otherwise.
        /// </summary>
        private void Character_MultiInput(object sender, RoutedEventArgs e)
        {
            CharacterStrokes strokes = sender as CharacterStrokes;
            var messages = e as MultiInputMessages;

            var index = Items.IndexOf(strokes);
            CharacterMode itemMode = CharacterMode.Default;
            if (Mode == CharacterMode.TextInput || Mode == CharacterMode.Show)
            {
                itemMode = CharacterMode.Show;
            }

            CharacterStrokes newItem = null;
            var eventMode = messages.EventMode;

            switch (eventMode)
            {
                // Inserts the typed characters before the sender. Example: MaxLength 7, five
                // boxes, sender at 2, four characters typed: inserts at 2 and 3 until Items.Count
                // reaches 7, then stops, and the notice was already shown because 4 plus the text
                // length exceeds 7.
                case CharacterEventMode.InsertLeft:
                    if (messages.InputString.Length + Text.Length > MaxLength)
                    {
                        RaiseGreaterThanMaximumLength();
                    }

                    for (int i = 0; i < messages.InputString.Length; i++)
                    {
                        if (index + i >= MaxLength || Items.Count >= MaxLength)
                        {
                            break;
                        }

                        newItem = new CharacterStrokes { Mode = itemMode, Width = strokes.Width, Height = strokes.Height };
                        newItem.ApplyTemplate();
                        // Whitespace makes a blank box; messages.exacts is read at the same index
                        // as InputString, so it must hold an entry for every non-whitespace
                        // position.
                        if (!string.IsNullOrWhiteSpace(messages.InputString[i].ToString()))
                        {
                            newItem.Pinyin = messages.exacts[i].Pinyin;
                            newItem.Character = messages.InputString[i].ToString();
                        }

                        Items.Insert(index + i, newItem);
                    }
                    this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    // The last inserted box switches to TextInput so editing continues there; when
                    // nothing was inserted newItem stays null.
                    if (newItem != null)
                    {
                        newItem.Mode = CharacterMode.TextInput;
                    }
                    break;
                // Same as InsertLeft but inserting after the sender, so the limit check uses index
                // + 1 + i.
                case CharacterEventMode.InsertRigth:
                    if (messages.InputString.Length + Text.Length > MaxLength)
                    {
                        RaiseGreaterThanMaximumLength();
                    }

                    for (int i = 0; i < messages.InputString.Length; i++)
                    {
                        if (index + 1 + i >= MaxLength || Items.Count >= MaxLength)
                        {
                            break;
                        }

                        newItem = new CharacterStrokes { Mode = itemMode, Width = strokes.Width, Height = strokes.Height };
                        newItem.ApplyTemplate();
                        if (!string.IsNullOrWhiteSpace(messages.InputString[i].ToString()))
                        {
                            newItem.Pinyin = messages.exacts[i].Pinyin;
                            newItem.Character = messages.InputString[i].ToString();
                        }

                        Items.Insert(index + 1 + i, newItem);
                    }
                    this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    if (newItem != null)
                    {
                        newItem.Mode = CharacterMode.TextInput;
                    }

                    break;
                // Removes the sender unless it is the only box; the neighbour is picked before
                // removal because indices shift, preferring the left one and using the right one
                // only when the sender is first.
                case CharacterEventMode.Backspace:
                    if (Items.Count == 1)
                    {
                        break;
                    }

                    CharacterStrokes stroke = null;
                    if (index >= 1)
                    {
                        stroke = Items[index - 1] as CharacterStrokes;
                    }
                    else
                    {
                        stroke = Items[index + 1] as CharacterStrokes;
                    }

                    Items.Remove(strokes);
                    stroke.CursorLeft = false;
                    stroke.Mode = CharacterMode.TextInput;
                    break;
                // Moves editing to the previous box and drops the sender back to Default; nothing
                // happens at the first box.
                case CharacterEventMode.MoveLeft:
                    if (Items.Count == 1 || index == 0)
                    {
                        break;
                    }

                    if (index > 0)
                    {
                        strokes.SelectedVisibility = Visibility.Collapsed;
                        strokes.Mode = CharacterMode.Default;
                        stroke = Items[index - 1] as CharacterStrokes;
                        stroke.Mode = CharacterMode.TextInput;
                    }
                    break;
                // Moves editing to the next box with the cursor at its left edge and its selection
                // index reset; nothing happens at the last box.
                case CharacterEventMode.MoveRight:
                    if (Items.Count == 1 || index == Items.Count - 1)
                    {
                        break;
                    }

                    strokes.SelectedVisibility = Visibility.Collapsed;
                    strokes.Mode = CharacterMode.Default;
                    stroke = Items[index + 1] as CharacterStrokes;
                    stroke.CursorLeft = true;
                    stroke.Mode = CharacterMode.TextInput;
                    stroke.SelectedIndex = 0;
                    break;
                // selectIndex 1 means the previous box and 2 the next, clamped at the ends;
                // example: sender at 0 with selectIndex 1 keeps 0. Exactly one box then shows its
                // selection in TextInput while the rest take itemMode; Mode is only reassigned
                // where it differs.
                case CharacterEventMode.Selected:
                    int selecetIndex = index;
                    if (messages.selectIndex == 1 && index != 0)
                    {
                        selecetIndex--;
                    }
                    if (messages.selectIndex == 2 && index < Items.Count - 1)
                    {
                        selecetIndex ++;
                    }
                    for (int i = 0; i < Items.Count; i++)
                    {
                        (Items[i] as CharacterStrokes).SelectedVisibility = i == selecetIndex ? Visibility.Visible : Visibility.Collapsed;
                        CharacterMode playMode = i == selecetIndex ? CharacterMode.TextInput : itemMode;
                        if ((Items[i] as CharacterStrokes).Mode != playMode)
                        {
                            (Items[i] as CharacterStrokes).Mode = playMode;
                        }
                    }
                    break;
                // With several boxes the sender is removed; with only one left, the enclosing
                // window, if any, is closed after disposing this control. TextChanged is raised
                // either way.
                case CharacterEventMode.Deleting:
                    if (Items.Count > 1)
                    {
                        Items.Remove(strokes);
                    }
                    else
                    {
                        var window = TreeHelper.TryFindParent<Window>(this);
                        if (window != null)
                        {
                            Dispose();
                            window.Close();
                        }
                    }
                    this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    break;
                // Removes the box Offset places after the sender when it exists; example: sender
                // at 2 with Offset 1 removes index 3 if there are at least four boxes.
                case CharacterEventMode.DeletingBack:
                    if (Items.Count == 1 && messages.Offset == 0)
                    {
                        break;
                    }

                    if (index + messages.Offset < Items.Count)
                    {
                        Items.Remove(Items[index + messages.Offset]);
                    }
                    break;
                // Plays only the sender's pronunciation, after the same cancel-then-play sequence
                // as SpeechAll.
                case CharacterEventMode.Speech:
                    SpeechBubble();
                    CanclePlayAudio();
                    string phoneme = strokes.GetPhoneme();

                    List<ReadModel> phonemes = new List<ReadModel>();
                    phonemes.Add(new ReadModel { Character = strokes.Character, Phoneme = phoneme });
                    PlayAudio(phonemes);
                    break;
                // Calls HoldAnimation on every box except the sender.
                case CharacterEventMode.PlayAnimation:
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (index != i)
                        {
                            (Items[i] as CharacterStrokes).HoldAnimation();
                        }
                    }
                    break;
                case CharacterEventMode.TextChanged:                   
                    this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    break;
                // Focus changes need no action here.
                case CharacterEventMode.GotFocus:
                    break;                
                case CharacterEventMode.LostFocus:
                    break;
            }
        }

        /// <summary>
        /// On Backspace the first box showing its selection is handled: a sole box is emptied and
        /// deselected; otherwise it is removed and a neighbour, left one preferred, takes
        /// TextInput. The key is then marked handled; other keys are left alone.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if ((Items[i] as CharacterStrokes).SelectedVisibility == Visibility.Visible)
                    {
                        if (Items.Count == 1)
                        {
                            (Items[i] as CharacterStrokes).Character = "";
                            (Items[i] as CharacterStrokes).CharacterNullOrEmpty();
                            (Items[i] as CharacterStrokes).SelectedVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            CharacterStrokes stroke;
                            if (i >= 1)
                            {
                                stroke = Items[i - 1] as CharacterStrokes;
                            }
                            else
                            {
                                stroke = Items[i + 1] as CharacterStrokes;
                            }
                            Items.Remove(Items[i]);
                            stroke.Mode = CharacterMode.TextInput;
                        }
                        e.Handled = true;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// When a container is cleared, for example after removal, its MultiInput subscription is
        /// dropped so the removed box no longer drives this control.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            RemoveHandlers((CharacterStrokes)element);
        }


        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Records the press point only for the left button; other buttons reset it to (0,0).
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(this) : new Point();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            var releasePoint = Mouse.GetPosition(this);
            // The control counts as clicked only when the release point equals the press point
            // exactly and lies within its bounds; press at (10,10) and release at (10,11) gives
            // false.
            this.IsSelected = pressPoint.X == releasePoint.X && pressPoint.Y == releasePoint.Y && releasePoint.X >= 0 && releasePoint.X <= this.ActualWidth && releasePoint.Y >= 0 && releasePoint.Y <= this.ActualHeight;
        }
        private void RemoveHandlers(CharacterStrokes element)
        {
            element.MultiInput -= Character_MultiInput;
        }
        #endregion
        /// <summary>
        /// Each insert or removal reschedules the button and delete-button visibility update.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ChangSpeekVisibility();
        }

        /// <summary>
        /// Each call starts its own one-shot timer at Render priority that runs 0.2 s later. It
        /// shows the speak control only when Text has more than one character, hides AddBtn at
        /// MaxLength boxes, and collapses every delete button when just one box is left.
        /// </summary>
        public void ChangSpeekVisibility()
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                SpeekVisibility = Text.Length > 1 ? Visibility.Visible : Visibility.Hidden;
                if (AddBtn != null)
                {
                    AddBtn.Visibility = Items.Count < MaxLength ? Visibility.Visible : Visibility.Hidden;
                }

                foreach (CharacterStrokes item in Items)
                {
                    if (item.delectBtn != null)
                    {
                        (item.delectBtn as StylusPlugInButton).Visibility = Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            };
            timer.Start();
        }

        #region public 方法/属性
#region HasText

        /// <summary>
        /// Concatenates every box's character; blank boxes add nothing, so Text.Length can be
        /// smaller than Items.Count.
        /// </summary>
        public string Text
        {
            get
            {
                var text = "";
                foreach (var item in Items)
                {
                    text += (item as CharacterStrokes).Character;
                }

                return text;
            }
        }

        /// <summary>
        /// Kept up to date by the constructor and Element_CharacterChanged; the change callback
        /// does nothing.
        /// </summary>
        public bool HasText
        {
            get => (bool)GetValue(HasTextProperty);
            set => SetValue(HasTextProperty, value);
        }

        public static readonly DependencyProperty HasTextProperty =
            DependencyProperty.Register("HasText", typeof(bool), typeof(CharactersControl),
                new PropertyMetadata(false, OnHasTextChanged));

        private static void OnHasTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Defaults to Hidden and is only changed by the timer in ChangSpeekVisibility.
        /// </summary>
        public Visibility SpeekVisibility
        {
            get => (Visibility)GetValue(SpeekVisibilityProperty);
            set => SetValue(SpeekVisibilityProperty, value);
        }

        public static readonly DependencyProperty SpeekVisibilityProperty =
            DependencyProperty.Register("SpeekVisibility", typeof(Visibility), typeof(CharactersControl),
                new PropertyMetadata(Visibility.Hidden, OnSpeekChanged));

        private static void OnSpeekChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
        }

        /// <summary>
        /// OnCharacterModeChanged makes this true exactly when Mode is Default; Unloaded sets it
        /// false.
        /// </summary>
        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(CharactersControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 7 boxes and limits inserts, AddBtn visibility and the overflow notice.
        /// </summary>
        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(CharactersControl),
                new PropertyMetadata(7));

        public string DbAddress
        {
            get => (string)GetValue(DbAddressProperty);
            set => SetValue(DbAddressProperty, value);
        }

        public static readonly DependencyProperty DbAddressProperty =
            DependencyProperty.Register("DbAddress", typeof(string), typeof(CharactersControl),
                new PropertyMetadata(string.Empty,OnDbAddressChanged));

        /// <summary>
        /// A path that does not exist clears both data-access objects and hands items an empty
        /// address; an existing file gets the shared character instance and a new phrase object
        /// built on a connection string containing the path. The result is pushed to all current
        /// boxes.
        /// </summary>
        private static void OnDbAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CharactersControl;
            var address = e.NewValue.ToString();
            if (!File.Exists(address))
            {
                control.bllChineseCharacter = null;
                control.bllChinesePhrases = null;
                address = string.Empty;
            }else
            {
                control.bllChineseCharacter = BLLChineseCharacter.Instance;
                control.bllChinesePhrases = new BLLChinesePhrases("data source=" + address + ";version=3;");
            }
            foreach (CharacterStrokes item in control.Items)
            {
                item.DbAddress = address;
                item.bllChineseCharacter = control.bllChineseCharacter;
                item.bllChinesePhrases = control.bllChinesePhrases;
            }
        }

        /// <summary>
        /// Renders the whole control at 96 DPI at its current size, with sizes cast to int, then
        /// saves it as a PNG named by Id under the mirror folder of Constants.BaseFolder. It
        /// rebuilds the character list from the boxes, records the image path, and returns the
        /// state as JSON.
        /// </summary>
        public string CreateElementScreenshot()
        {
            RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)this.RenderSize.Width, (int)this.RenderSize.Height, 96, 96, PixelFormats.Default);
            // Measure and Arrange at the current size run right before rendering the bitmap.
            this.Measure(this.RenderSize);
            this.Arrange(new Rect(this.RenderSize));
            bmpCopied.Render(this);
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bmpCopied));
            var path = Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (info == null)
            {
                info = new SaveCharacterInfo();
            }
            using (FileStream wf = System.IO.File.Open(Path.Combine(path, Id + ".png"), FileMode.OpenOrCreate))
            {
                pngEncoder.Save(wf);
                info.Path = wf.Name;
            }
            info.Characters.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                info.Characters.Add((Items[i] as CharacterStrokes).CharacterInfo);
            }

            info.Id = Id;
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// After a 1.5 s delay at Render priority, renders only the ImageGird template part and
        /// saves it under the mirror folder of Constants.LocalFolder. Only info.Path is updated and
        /// nothing is returned; ImageGird must already be set by Init.
        /// </summary>
        public void GenElementBitmap()
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(1.5);
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)ImageGird.RenderSize.Width, (int)ImageGird.RenderSize.Height, 96, 96,
                    PixelFormats.Default);
                ImageGird.Measure(ImageGird.RenderSize);
                ImageGird.Arrange(new Rect(ImageGird.RenderSize));
                bmpCopied.Render(ImageGird);
                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(bmpCopied));
                var path = Path.Combine(Constants.LocalFolder, "mirror");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (FileStream wf = File.Open(Path.Combine(path, Id + ".png"), FileMode.OpenOrCreate))
                {
                    pngEncoder.Save(wf);
                    info.Path = wf.Name;
                }
            };
            timer.Start();
        }
        /// <summary>
        /// Scales each box by a quarter of the drag distance while keeping its proportions. Example
        /// with the left handle: width 100, height 120, HorizontalChange 40 gives width 110, ratio
        /// 1.1 and height 132. Each new size is only applied when above the box's minimum.
        /// </summary>
        public void SizeChange(ControlResizeEventArgs e)
        {
            foreach (CharacterStrokes item in Items)
            {
                if (e.LeftDirection != null)
                {
                    var width = item.ActualWidth + e.HorizontalChange / 4;

                    var radio = width / item.ActualWidth;

                    if (width > item.MinWidth)
                    {
                        item.Width = width;
                    }

                    var height = item.ActualHeight * radio;
                    if (height > item.MinHeight)
                    {
                        item.Height = height;
                    }
                }
                else if (e.TopDirection != null)
                {
                    // For the top handle the height changes first and the width follows by the
                    // same ratio.
                    var height = item.ActualHeight + e.VerticalChange / 4;
                    if (height > item.MinHeight)
                    {
                        item.Height = height;
                    }

                    var radio = height / item.ActualHeight;

                    var width = item.ActualWidth * radio;
                    if (height > item.MinWidth)
                    {
                        item.Width = width;
                    }
                }
            }
        }

        /// <summary>
        /// 设置工具栏源数据，仅对工具栏有效
        /// </summary>
        /// <param name="toolData">初始化工具栏的源数据</param>
        public void SetToolData(string toolData)
        {
        }

        /// <summary>
        /// Returns an empty string; this control carries no toolbar data.
        /// </summary>
        public string GetToolData()
        {
            return "";
        }

        /// <summary>
        /// 获取工具栏操作后的投影数据， 用于在投影端初始化
        /// 工具栏操作后，获取工具栏的当前状态数据信息，用于恢复投影端的工具栏数据。
        /// 在投影端初始化工具栏时，SetToolData可以传入此信息
        /// </summary>
        /// <returns>操作后的投影数据，主黑板对应的插件投影端初始化的很窗口构造函数传入的参数</returns>
        public SaveCharacterInfo GetInfo()
        {
            return JsonConvert.DeserializeObject<SaveCharacterInfo>(Dispatcher.Invoke(() =>
            {
                info = new SaveCharacterInfo();
                info.Characters.Clear();
                for (int i = 0; i < Items.Count; i++)
                {
                    info.Characters.Add((Items[i] as CharacterStrokes).CharacterInfo);
                }

                info.Id = Id;
                return JsonConvert.SerializeObject(info);
            }));
        }

        /// <summary>
        /// Restores boxes like the JSON constructor path but always in Show mode and without
        /// replacing the info field. A null argument changes nothing; an empty list changes Mode
        /// and Id but keeps the current boxes.
        /// </summary>
        public void SetInfo(SaveCharacterInfo info)
        {
            if (info == null)
            {
                return;
            }

            Mode = CharacterMode.Show;
            Id = info.Id;
            List<CharacterInfo> characters = info.Characters;
            if (characters == null || characters.Count == 0)
            {
                return;
            }
            Items.Clear();
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i] == null)
                {
                    Add(this, Mode);
                }
                else
                {
                    Add(this, CharacterMode.Show, characters[i].SelectedPinyin, characters[i].Character, characters[i]);
                }
            }
        }

        /// <summary>
        /// No thumbnail is provided.
        /// </summary>
        public ImageSource GetToolThumb()
        {
            return null;
        }

        /// <summary>
        /// 在工具栏容器创建完成后，调用该接口进行工具栏本身的初始化，如创建TreeView，菜单等内容
        /// </summary>
        public bool Init()
        {
            AddBtn = this.GetTemplateChild("AddBtn") as StylusPlugInButton;
            ImageGird = this.GetTemplateChild("ImageGird") as Grid;
            SpeekBtn = this.GetTemplateChild("SpeekBtn") as StylusPlugInButton;
            AddBtn.PreviewMouseDown += AddBtn_PreviewMouseDown;
            SpeekBtn.PreviewMouseDown += SpeekBtn_PreviewMouseDown;
            AddBtn.InvokeAction = new Action(() =>
            {
                AddBtn_PreviewMouseDown(null, null);
            });
            SpeekBtn.InvokeAction = new Action(() =>
            {
                SpeekBtn_PreviewMouseDown(null, null);
            });
            ChangSpeekVisibility();

            return false;
        }

        /// <summary>
        /// Same wiring as Init, for buttons that live outside this control's template.
        /// </summary>
        public void InitButton(StylusPlugInButton addBtn, StylusPlugInButton speekBtn)
        {
            AddBtn = addBtn;
            SpeekBtn = speekBtn;
            AddBtn.PreviewMouseDown += AddBtn_PreviewMouseDown;
            SpeekBtn.PreviewMouseDown += SpeekBtn_PreviewMouseDown;
            AddBtn.InvokeAction = new Action(() =>
            {
                AddBtn_PreviewMouseDown(null, null);
            });
            SpeekBtn.InvokeAction = new Action(() =>
            {
                SpeekBtn_PreviewMouseDown(null, null);
            });
            ChangSpeekVisibility();
        }

        /// <summary>
        /// 设置插件的父窗口句柄，用于surface上弹出非模态的对话框
        /// </summary>
        /// <param name="handle">真实父窗口的句柄</param>
        public void SetPopupParent(nint handle)
        {
        }

        /// <summary>
        /// 在工具栏容器析构之前，调用改接口进行工具栏本身的析构操作
        /// </summary>
        public void UnInit()
        {
        }

        /// <summary>
        /// This string overload does nothing; restoring goes through the SaveCharacterInfo
        /// overload.
        /// </summary>
        public void SetInfo(string info)
        {
        }

        public void SetPropretyChanged(object sender, string eas)
        {
        }

        /// <summary>
        /// True as soon as any box reports its text as focused.
        /// </summary>
        public bool GetIsTextFocus()
        {
            bool isTextFocus = false;
            foreach (var item in Items)
            {
                if ((item as CharacterStrokes).IsTestFocused)
                {
                    isTextFocus = true;
                    break;
                }
            }

            return isTextFocus;
        }

        /// <summary>
        /// Focuses the last box; does nothing when there are none.
        /// </summary>
        public void FocusToCharacter()
        {
            if (Items.Count < 1)
            {
                return;
            }

            (Items[Items.Count - 1] as CharacterStrokes).FocusText();
        }

        /// <summary>
        /// Returns every box to the control's Mode, re-applies it through UpdateMode, and moves
        /// keyboard focus off any focused text box to the next element.
        /// </summary>
        public void ReleaseFocus()
        {
            foreach (CharacterStrokes item in Items)
            {
                item.Mode = Mode;
                item.UpdateMode();
                if (item.IsTestFocused)
                {
                    item.inputTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// The four command properties are filled in the constructor and each forwards to one
        /// private action.
        /// </summary>
        public ICommand SpeekCommand
        {
            get { return (ICommand)GetValue(SpeekCommandProperty); }
            set { SetValue(SpeekCommandProperty, value); }
        }

        public static readonly DependencyProperty SpeekCommandProperty =
            DependencyProperty.Register("SpeekCommand", typeof(ICommand), typeof(CharactersControl), new PropertyMetadata(null));

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(CharactersControl), new PropertyMetadata(null));

        /// <summary>
        /// 插入事件
        /// </summary>
        public ICommand InsertCommand
        {
            get { return (ICommand)GetValue(InsertCommandProperty); }
            set { SetValue(InsertCommandProperty, value); }
        }

        public static readonly DependencyProperty InsertCommandProperty =
            DependencyProperty.Register("InsertCommand", typeof(ICommand), typeof(CharactersControl), new PropertyMetadata(null));

        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        public static readonly DependencyProperty AddCommandProperty =
            DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(CharactersControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to Default; every change is pushed to all boxes by OnCharacterModeChanged.
        /// </summary>
        public CharacterMode Mode
        {
            get { return (CharacterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CharacterMode), typeof(CharactersControl),
                new PropertyMetadata
                (
                    CharacterMode.Default,
                    OnCharacterModeChanged
                ));

        /// <summary>
        /// The popup is open only in Default mode, and AddBtn shows only below MaxLength and
        /// outside Default. The new mode is copied to every box, and the last box gets focus when
        /// entering TextInput or Default.
        /// </summary>
        private static void OnCharacterModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CharactersControl;
            if (control == null)
            {
                return;
            }

            control.IsPopupOpen = control.Mode == CharacterMode.Default;
            if (control.AddBtn != null)
            {
                control.AddBtn.Visibility = control.Items.Count < control.MaxLength && !control.Mode.Equals(CharacterMode.Default) ? Visibility.Visible : Visibility.Hidden;
            }

            foreach (var item in control.Items)
            {
                if (item is CharacterStrokes)
                {
                    (item as CharacterStrokes).Mode = control.Mode;
                }
            }

            var newMode = (CharacterMode)e.NewValue;
            if (newMode == CharacterMode.TextInput || newMode == CharacterMode.Default)
            {
                control.FocusToCharacter();
            }
        }

        /// <summary>
        /// The six routed events below all bubble from this control.
        /// </summary>
        public event RoutedEventHandler InsertClick
        {
            add { AddHandler(CharactersControl.InsertClickEvent, value); }
            remove { RemoveHandler(CharactersControl.InsertClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        public event RoutedEventHandler SpeechClick
        {
            add { AddHandler(SpeechClickEvent, value); }
            remove { RemoveHandler(SpeechClickEvent, value); }
        }

        public event RoutedEventHandler TextGotFocus
        {
            add { AddHandler(TextGotFocusEvent, value); }
            remove { RemoveHandler(TextGotFocusEvent, value); }
        }

        public event RoutedEventHandler TextLostFocus
        {
            add { AddHandler(TextLostFocusEvent, value); }
            remove { RemoveHandler(TextLostFocusEvent, value); }
        }
        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent(
            "InsertClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent(
          "CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent SpeechClickEvent = EventManager.RegisterRoutedEvent(
         "SpeechClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent TextGotFocusEvent = EventManager.RegisterRoutedEvent(
         "TextGotFocus", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));
        public static readonly RoutedEvent TextLostFocusEvent = EventManager.RegisterRoutedEvent(
       "TextLostFocus", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
      "TextChanged", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));
        #endregion

        /// <summary>
        /// Makes the control use its own default style, which must provide the template parts Init
        /// reads.
        /// </summary>
        static CharactersControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CharactersControl), new FrameworkPropertyMetadata(typeof(CharactersControl)));
        }

        public string Id { get; set; }
        /// <summary>
        /// Writing the field directly does not move the control; only the Location setter updates
        /// the Canvas position.
        /// </summary>
        public Point _location;
        /// <summary>
        /// Positions the control through the Canvas attached properties, so it only has effect when
        /// the parent is a Canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        /// <summary>
        /// Built from Location and the rendered size, not from the layout slot.
        /// </summary>
        public Rect Bound => new Rect(Location.X, Location.Y, ActualWidth, ActualHeight);

        /// <summary>
        /// Set on every mouse-up from the click test in OnPreviewMouseUp.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool Dirty { get; set; }

        public Matrix ScaleMatrix { get; set; }

        public bool Resizable => true;

        public bool KeepScale => true;

        public bool CanRotate => false;

        public bool CanTransPoint => false;

        public double Rotate { get; set; }

        public Thickness MarginBound => new Thickness(0);

        /// <summary>
        /// The copy shares DbAddress and MaxLength, gets its own Id, and adds each box's pinyin and
        /// character in Default mode; saved CharacterInfo is not copied.
        /// </summary>
        public IBaseAtom Clone()
        {
            var clone = new CharactersControl { DbAddress = DbAddress, MaxLength = MaxLength };
            for (int i = 0; i < this.Items.Count; i++)
            {
                var item = Items[i] as CharacterStrokes;
                clone.Add(clone, CharacterMode.Default, item.Pinyin, item.Character);
            }
            return clone;
        }

        /// <summary>
        /// Returns 1 when the point lies inside the rectangle at Location with the rendered size,
        /// edges included, and -1 otherwise.
        /// </summary>
        public int HitShape(Point point)
        {
            if (Location.X <= point.X && point.X <= Location.X + ActualWidth &&
                Location.Y <= point.Y && point.Y <= Location.Y + ActualHeight)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Moves through Location and fixes an explicit Width and Height from the rectangle.
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
            Location = new Point(newRect.X, newRect.Y);
            this.Width = newRect.Width;
            this.Height = newRect.Height;
        }

        #region Dispose

        /// <summary>
        /// The finalizer path releases nothing itself; it only marks the instance disposed.
        /// </summary>
        ~CharactersControl()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool disposed;
        /// <summary>
        /// Cleans up only when called from Dispose(): stops the shared player, which also stops
        /// audio started by any other control, disposes boxes that implement IDisposable, and
        /// disposes the synthesizer. The disposed flag makes later calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    HanziManager.MediaPlayer?.Stop();
                    foreach (var item in Items)
                    {
                        (item as IDisposable)?.Dispose();
                    }

                    speech?.Dispose();
                }
            }

            disposed = true;
        }
        #endregion
    }
}
