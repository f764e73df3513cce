/*
 * Manages a whiteboard canvas's tools, pen settings, edit-mode flags, zoom display, selection,
 * clipboard and per-atom commands (rotate, bring to front, delete, clone). Most commands act on
 * SelectAtom within CurPage and then call RefleshSeletion, which resyncs the size grip or resizing
 * context and re-raises ShowAtomMenu so the atom menu rebinds. Tool switching goes through
 * SetActiveTool, which falls back to the pointer tool, updates hit testing and reports the change
 * through GernerMethod.SendDotModel. Copy and paste share LastClipObject: a copied atom clone is
 * checked before the system clipboard, which can supply an image, image files or text. Per-user
 * settings (pen colour and size per pen type, the edit tip flag, one-stroke mode) are stored under
 * keys built from the user id.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Dot;
using log4net;
using Zenvelin.Extensions;
using Zenvelin.Internal.Ink;
using PenType = Com.Zenvelin.Internal.Ink.PenType;
using Zenvelin.Utils;
using RG.WPF.Chinese.Controls;
using RG.WPF.Chinese.Helpers;
using RG.WPF.Chinese.Model;
using RG.WPF.Letter.Controls;
using RG.WPF.Letter.Helpers;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.Toolkit.Controls;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate;
using Com.Zenvelin.Interaction;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Component;
using System.Web;
using Com.Zenvelin.Extensions;
using RG.WPF.Toolkit.Extensions;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.UIComponent;
using System.Windows.Markup;
using Com.Zenvelin.Language;

using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Constant.HUP;
using Com.Zenvelin.Login.TimeSynchronizer;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.MsgCore.Impl;

using WinImage = System.Windows.Controls.Image;

using Texts = Com.Zenvelin.MateFiles.Texts;
using Alone = Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using System.Data;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Com.Zenvelin.Plugin.Document;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Models;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Util;
using RG.WPF.Toolkit.Contracts;
#endregion
namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// WhiteBoardCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardCanvas : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 工具生成的控件，公共的
        /// </summary>
        /// <param name="toolElement"></param>
        internal void AddToolControl(UIElement toolElement, bool isAdd = true)
        {
            // The same method both attaches and detaches; callers remove an element by passing it
            // again with isAdd false.
            if (isAdd)
            {
                ToolCanvas.Children.Add(toolElement);
            }
            else
            {
                ToolCanvas.Children.Remove(toolElement);
            }
        }

        /// <summary>
        /// A null or empty sequence is ignored, so the recognizer keeps whatever gestures it
        /// already had enabled.
        /// </summary>
        public void SetEnabledGestures(IEnumerable<ApplicationGesture> applicationGestures)
        {
            if (applicationGestures == null)
            {
                return;
            }
            if (applicationGestures.Count() == 0)
            {
                return;
            }
            Recognizer.SetEnabledGestures(applicationGestures);
        }

        #region set

        /// <summary>
        /// Raises a change notice on every set, even when the value does not change.
        /// </summary>
        public bool IsShowSixiansangeEditTip
        {
            get => isShowSixiansangeEditTip;
            set
            {
                isShowSixiansangeEditTip = value;
                SetPropretyChanged(this, nameof(IsShowSixiansangeEditTip));
            }
        }
        #endregion set

        /// <summary>
        /// Parses a saved "colour_size" string, e.g. "FF0000FF_4" becomes colour "#FF0000FF" and
        /// size 4; an empty config falls back to yellow size 7 for the highlighter and red size 2
        /// for other pens.
        /// </summary>
        public void SetPenSizeAndColorWithConfig(string config)
        {
            if (string.IsNullOrEmpty(config))
            {
                // Both fallback colours are read from application resources as SolidColorBrush.
                PenColor = InkConstants.PenType == PenType.HighlightPen ? ((SolidColorBrush)Application.Current.TryFindResource("Brushes.Pen.Yellow")).Color : ((SolidColorBrush)Application.Current.TryFindResource("Brushes.Pen.Red")).Color;
                PenSize = InkConstants.PenType == PenType.HighlightPen ? 7 : 2;
                log.Info($"这个模式={Constants.SavePenMode}没有记录，设置颜色为{PenColor},PenSize ={PenSize}");
            }
            else
            {
                try
                {
                    // Only the first two parts are used; anything after a second '_' is ignored.
                    var colors = config.Split('_');
                    if (!string.IsNullOrEmpty(colors[0]))
                    {
                        // ColorConverter needs the leading '#' to read a hex value, so a bare
                        // "FF0000" is turned into "#FF0000".
                        if (!colors[0].StartsWith("#"))
                        {
                            colors[0] = "#" + colors[0];
                        }
                        PenColor = (Color)ColorConverter.ConvertFromString(colors[0]);
                        // PenColor is already assigned at this point, so a bad size or a missing
                        // '_' part changes the colour but leaves the size; the exception is caught
                        // and logged below.
                        PenSize = double.Parse(colors[1]);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("WhiteBoardTool  SetPenSizeAndColorWithConfig Error:" + ex);
                }
            }
            // Only the first open PenSettingWindow is told to reload, so its controls show the
            // values just applied.
            foreach (Window w in Application.Current.Windows)
            {
                if (w is PenSettingWindow)
                {
                    (w as PenSettingWindow).penSettingControl.ReLoadPenMode();
                    break;
                }
            }
        }
        /// <summary>
        /// Stores colour and size under a key of SavePenMode + user id + "_" + pen type number,
        /// e.g. user 42 with pen type 1 gives "&lt;SavePenMode&gt;42_1" mapped to "#FFFF0000_2";
        /// that value uses the "colour_size" form read back by SetPenSizeAndColorWithConfig.
        /// </summary>
        public void SavePenKindMode()
        {
            var penType = ((int)InkConstants.PenType).ToString() ?? "";
            var value = PenColor.ToString();
            string size = PenSize.ToString();

            string dId = "";

            // The user id comes from the header's UserModel when one is bound, otherwise from the
            // global "UserId" parameter.
            if (UserHead?.DataContext is UserModel)
            {
                dId = (UserHead.DataContext as UserModel).Id.ToString() ?? "";
            }
            else
            {
                dId = GlobalConfig.GetParams("UserId")?.ToString() ?? "";
            }

            // With no known user, settings are still saved, under id "-1".
            if (string.IsNullOrEmpty(dId))
            {
                dId = "-1";
            }
            var keyndMod = Constants.SavePenMode;

            string kindMode = keyndMod + dId + "_" + penType;
            var kindModeValue = value + "_" + size;

            // Skips the write when this instance last saved the same key and value, so repeated
            // calls with unchanged settings do not touch the config store.
            if (kindMode == lastSavePenMode && kindModeValue == lastSavePenModeValue)
            {
                return;
            }

            DataLayer.Instance.SetConfig(kindMode, kindModeValue);
            LogUtil.Log.Info(string.Format(@"记住笔迹选择:   " + keyndMod + dId + "_" + penType + "  :  " + value + "_" + size));
            lastSavePenMode = kindMode;
            lastSavePenModeValue = kindModeValue;
        }

        #region menu
        /// <summary>
        /// True only while the flag is set and an atom is selected.
        /// </summary>
        public bool ShowAtomMenu
        {
            get
            {
                // Reading the property has a side effect: it may compute and persist the edit-tip
                // state through CheckEditTipCanShow, so any binding read can trigger that.
                if (showAtomMenu && SelectAtom != null)
                {
                    CheckEditTipCanShow();
                }
                return showAtomMenu && SelectAtom != null;
            }
            set
            {
                if (showAtomMenu != value)
                {
                    showAtomMenu = value;
                    SetPropretyChanged(this, nameof(ShowAtomMenu));
                }
            }
        }

        #endregion menu

        #region onedown

        /// <summary>
        /// True only when pen writing is on and the selected atom is a LetterControl.
        /// </summary>
        public bool AtomCaptureTouch => IsPenWriting && SelectAtom is LetterControl;

        /// <summary>
        /// Pen writing and keyboard input are mutually exclusive: turning this on clears the
        /// keyboard backing field directly and switches class tools to Penwriting mode; turning it
        /// off always sets Default mode.
        /// </summary>
        public bool IsPenWriting
        {
            get => isPenWriting;
            set
            {
                isPenWriting = value;
                if (value)
                {
                    isKeyboardInput = false;
                    ChangeClassToolMode(ClassToolEditMode.Penwriting);
                }
                else
                {
                    ChangeClassToolMode(ClassToolEditMode.Default);
                }
                // Both notices are raised because the other flag may have been cleared through its
                // backing field.
                SetPropretyChanged(this, nameof(IsPenWriting));
                SetPropretyChanged(this, nameof(IsKeyboardInput));
            }
        }

        /// <summary>
        /// Mirror of IsPenWriting: turning this on clears pen writing and selects KeyboardInput
        /// mode; turning it off always sets Default mode.
        /// </summary>
        public bool IsKeyboardInput
        {
            get => isKeyboardInput;
            set
            {
                isKeyboardInput = value;
                if (value)
                {
                    isPenWriting = false;
                    ChangeClassToolMode(ClassToolEditMode.KeyboardInput);
                }
                else
                {
                    ChangeClassToolMode(ClassToolEditMode.Default);
                }
                SetPropretyChanged(this, nameof(IsPenWriting));
                SetPropretyChanged(this, nameof(IsKeyboardInput));
            }
        }
        /// <summary>
        /// Unlike the two flags above, a set to the current value returns early, so mode changes
        /// and the notice happen only on a real change; true clears the pen-writing field and
        /// selects Handwriting mode.
        /// </summary>
        public bool IsHanziEditing
        {
            get => isHanziEditing;
            set
            {
                if (isHanziEditing == value)
                {
                    return;
                }
                isHanziEditing = value;
                if (value)
                {
                    isPenWriting = false;
                    ChangeClassToolMode(ClassToolEditMode.Handwriting);
                }
                else
                {
                    ChangeClassToolMode(ClassToolEditMode.Default);
                }
                SetPropretyChanged(this, nameof(IsHanziEditing));
            }
        }

        /// <summary>
        /// True only while pen writing is on and the selected atom is a class tool.
        /// </summary>
        public bool CanSizeGripActionTouch => IsPenWriting && SelectAtom is IClassTool;

        #endregion onedown

        #region set

        /// <summary>
        /// While an atom is selected its own MenuType wins, so the stored value shows only when
        /// nothing is selected, even though the setter always stores and notifies.
        /// </summary>
        public Enums.MenuType MenuType
        {
            get => selectAtom == null ? menuType : selectAtom.MenuType;
            set
            {
                menuType = value;
                SetPropretyChanged(this, nameof(MenuType));
            }
        }



        #endregion set
        /// <summary>
        /// Formats the scale as a percentage, e.g. 1.25 gives "125%"; Math.Round rounds midpoints
        /// to even by default, so 0.125 gives "12%".
        /// </summary>
        public string StrSlideScal => $"{(Math.Round(SlideScal * 100))}%";
        #region methods

        /// <summary>
        /// The colour lives in the ink drawing attributes; setting it reports a colour change,
        /// except while IsGettingPenSizeAndColor is true.
        /// </summary>
        public Color PenColor
        {
            get => inkDA.Color;
            set
            {
                inkDA.Color = value;
                SetPropretyChanged(this, nameof(PenColor));
                if (!IsGettingPenSizeAndColor)
                {
                    GernerMethod.SendDotModel(DotOperaType.ToolChangeColor, PenColor);
                }
            }
        }

        /// <summary>
        /// Reads and writes the selected atom's font colour; with nothing selected the getter
        /// returns null and the setter only raises the notice.
        /// </summary>
        public Brush TextColor
        {
            get
            {
                return SelectAtom?.AtomAttr.FontAttr.Color;
            }
            set
            {
                if (SelectAtom != null)
                {
                    SelectAtom.AtomAttr.FontAttr.Color = value;
                }
                SetPropretyChanged(this, nameof(TextColor));
            }
        }

        /// <summary>
        /// 运行时临时存放
        /// </summary>
        /// <value>
        /// The active tool.
        /// </value>
        private IDrawTool ActiveTool => tempEraTool ?? ToolManager?.ActiveTool;

        /// <summary>
        /// A stored value of exactly 1 counts as unset: while a page exists the getter returns that
        /// page's horizontal scale instead.
        /// </summary>
        public double SlideScal
        {
            get
            {
                if (slideScal == 1 && CurPage != null)
                {
                    return CurPage.PagePara.Scal.Width;
                }
                return slideScal;
            }
            set
            {
                // NaN is logged with a stack trace and replaced by 1, which the getter then treats
                // as unset.
                if (double.IsNaN(value))
                {
                    log.ErrorFormat("SlideScal is NaN:{0}", new StackTrace());
                    value = 1;
                }

                slideScal = value;
                // Only the percentage text is notified, not SlideScal itself; the timer restart
                // and selection refresh keep dependent UI in step with the new scale.
                SetPropretyChanged(this, nameof(StrSlideScal));
                RestTimer();
                RefleshSeletion();
            }
        }

        public bool ShowScal
        {
            get => showScal;
            set
            {
                showScal = value;
                SetPropretyChanged(this, nameof(ShowScal));
            }
        }

        public Visibility LoadingVisibility
        {
            get => loadingVisibility;
            set
            {
                loadingVisibility = value;
                SetPropretyChanged(this, nameof(LoadingVisibility));
            }
        }

        /// <summary>
        /// The setter writes the new point to the console and raises no change notice.
        /// </summary>
        public Point? DownPoint
        {
            get => downPoint;
            set
            {
                downPoint = value;
                ("downPoint" + downPoint).WriteToConsoleLine();
            }
        }

        /// <summary>
        /// 设置激活工具
        /// </summary>
        /// <param name="name"></param>
        public void SetActiveTool(string name)
        {
            // Does nothing while ToolManager is null.
            if (ToolManager != null)
            {
                // An empty or null name selects the pointer tool, which is how UpdateEnd resets
                // the tool.
                if (string.IsNullOrEmpty(name))
                {
                    SetActiveTool(nameof(InkType.pointer));
                    return;
                }

                // Unknown names also fall back to the pointer tool rather than leaving the
                // previous tool active.
                if (ToolManager.Tools.ContainsKey(name))
                {
                    ToolManager.ActiveTool = ToolManager.Tools[name];
                    // Press-and-hold (the stylus right-click gesture) is turned off for the pen
                    // and eraser tools and on for every other tool.
                    canvas.SetValue(System.Windows.Input.Stylus.IsPressAndHoldEnabledProperty, name != (InkType.pen.ToString() ?? "") & name != (InkType.eraser.ToString() ?? ""));
                    SetPropretyChanged(this, nameof(IsPointer));
                    SetPropretyChanged(this, nameof(IsPen));
                    SetPropretyChanged(this, nameof(IsEraser));
                    SetPropretyChanged(this, nameof(IsLasso));
                    // Any tool other than the pointer drops the current selection.
                    if (!IsPointer)
                    {
                        canvas.SelectAtom = null;
                    }
                }
                else
                {
                    SetActiveTool(nameof(InkType.pointer));
                    return;
                }

                if (ToolManager.ActiveTool != null)
                {
                    InkType = ToolManager.ActiveTool.InkType;
                    // The eraser turns off hit testing on the page's UI atoms, and every other
                    // tool turns it back on.
                    if (InkType == InkType.eraser)
                    {
                        SetAtomMouseHitTest(false);
                    }
                    else
                    {
                        SetAtomMouseHitTest(true);
                    }
                    // The rectangle is shown only in PPT mode when the active tool does not let
                    // mouse input pass through the window.
                    rectangle.Visibility = (ToolManager.ActiveTool.WindowMousePenetration || !IsPPT) ? Visibility.Collapsed : Visibility.Visible;
                }
                // Reports the newly active tool's ink type.
                GernerMethod.SendDotModel(DotOperaType.ToolChange, ToolManager.ActiveTool.InkType);
            }
        }

        /// <summary>
        /// Releases the active tool, clears IsSelected on every shape in the page, and clears
        /// SelectAtom only if at least one shape was selected; with no page it returns before
        /// releasing the tool.
        /// </summary>
        public void CleanSelect()
        {
            if (CurPage == null)
            {
                return;
            }

            var _isSelected = false;
            ActiveTool.Release();
            for (int i = 0; i < CurPage.ShapeCount; i++)
            {
                // Reads the flag before clearing it so that any selected shape sets _isSelected.
                _isSelected = CurPage[i].IsSelected || _isSelected;
                CurPage[i].IsSelected = false;
            }
            if (_isSelected)
            {
                SelectAtom = null;
            }
            RefleshSeletion();
        }

        /// <summary>
        /// Finishes an atom update: refreshes selection, optionally returns to the pointer tool,
        /// and deselects the atom if it is still the selected one.
        /// </summary>
        internal void UpdateEnd(IAtom atom, bool resetTool = false)
        {
            RefleshSeletion();
            if (resetTool)
            {
                SetActiveTool(null);
            }

            if (SelectAtom == atom)
            {
                SelectAtom = null;
            }

        }

        /// <summary>
        /// Without a resizing context there is nothing to refresh.
        /// </summary>
        public void RefleshSeletion()
        {
            if (resizingContext == null)
            {
                return;
            }

            // A context owned by another canvas, or by none, is logged and taken over by this
            // canvas before use.
            if (resizingContext.OwnerCanvas == null || resizingContext.OwnerCanvas != this)
            {
                log.Error("RefleshSelection Owner Is Null:" + resizingContext.OwnerCanvas);
                resizingContext.OwnerCanvas = this;
            }

            // Plain geometry cards are framed by the shared SizeGrip, which needs the page matrix;
            // other atoms go through the resizing context.
            if (SelectAtom is BasePlainGeometryCard)
            {
                SizeGrip.Instance.Matrix = CurPage.PagePara.Matrix;
                SizeGrip.Instance.UpdateLayout();
            }
            else
            {
                resizingContext.OnSelectionChanged();
            }


            // The setter raises a notice only on change, so toggling false then true forces two
            // notices and makes bindings re-read the getter.
            this.ShowAtomMenu = false;
            this.ShowAtomMenu = true;
        }

        /// <summary>
        /// Routes a paste: nothing happens when the window's first WhiteBoardControl is an
        /// AltimeterWhiteBoardControl, the text tool pastes into its own editor, a class-tool clip
        /// object is refused, and everything else goes to PasteAtom.
        /// </summary>
        public void Paste(bool isCtrlV = false, System.Windows.Input.KeyEventArgs e = null)
        {
            if (Window.GetWindow(this).FindChildren<WhiteBoardControl>().FirstOrDefault() is AltimeterWhiteBoardControl)
            {
                log.Info("展台下屏蔽粘贴");
                return;
            }
            if (ToolManager.ActiveTool is TxtTool)
            {
                (ToolManager.ActiveTool as TxtTool).Paste();
            }
            else if (LastClipObject is ClassToolBase)
            {
                log.Info("学科工具屏蔽粘贴");
            }
            else
            {
                PasteAtom(isCtrlV, e);
            }
        }

        /// <summary>
        /// Tries LastClipObject first (atom, existing file path, or list of paths), then the system
        /// clipboard (bitmap, image files, text); the first match is pasted at the chosen location.
        /// </summary>
        public void PasteAtom(bool isCtrlV = false, System.Windows.Input.KeyEventArgs e = null)
        {
            try
            {
                // 白板下
                var location = isCtrlV ?

                                //居中
                                new Point(this.ActualWidth / 2, this.ActualHeight / 2) :

                                // 当前鼠标的位置
                                Mouse.GetPosition(this);

                // Converts the screen position into page coordinates with the inverse page matrix,
                // e.g. at scale 2 a centre of (800, 450) maps to (400, 225) when the matrix has no
                // offset.
                location = CurPage.PagePara.MatrixInvert.Transform(location);
                if (LastClipObject != null)
                {
                    if (LastClipObject is IAtom)
                    {
                        var _last = LastClipObject as IAtom;

                        #region 如果是ctrlv粘贴

                        if (isCtrlV)
                        {
                            // Above a 2.4 scale, the key event's timestamp is stored in
                            // lastKeyVTime.
                            if (this.SlideScal > 2.4)
                            {
                                if (e != null)
                                {
                                    lastKeyVTime = e.Timestamp;
                                }
                            }

                            // The clip object itself moves 16 units on each Ctrl+V, so repeated
                            // pastes cascade; CopyAtom parks copies at (300000, 300000), so the
                            // first Ctrl+V after a copy fails this test and is centred instead.
                            if (_last.Location.X < this.ActualWidth && _last.Location.Y < this.ActualHeight)
                            {
                                _last.Location += new System.Windows.Vector(16, 16); // 左上小偏移量
                                _last.Shape.UpdateGeometry();
                            } // 左上小偏移量
                            else
                            {
                                // Centres the atom on the target, e.g. a 200x100 bound at (400,
                                // 225) gets its top-left at (300, 175).
                                _last.Location = location - new System.Windows.Vector(_last.Bound.Width / 2, _last.Bound.Height / 2);
                                _last.Shape.UpdateGeometry();
                            }

                        }
                        else
                        {
                            // A mouse paste places the atom's location at the cursor without
                            // centring it.
                            _last.Location = location;
                        }

                        #endregion 如果是ctrlv粘贴

                        // Image atoms call CheckSlideScal(2.4) before the clone is added.
                        if (_last.Shape is Com.Zenvelin.MateFiles.Shapes.Image)
                        {
                            CheckSlideScal(2.4);
                        }
                        // The clone starts with an empty union list and IsFirstDraw false, then
                        // goes through OperaAtom as an add; it becomes selected only when the
                        // pointer tool is active.
                        IAtom _atom = _last.Clone() as IAtom;
                        _atom.Shape.UnionAtoms = new List<IAtom>();
                        _atom.IsFirstDraw = false;
                        this.OperaAtom(_atom, ActionType.add, null);
                        if (IsPointer)
                        {
                            this.SelectAtom = _atom;
                        }
                        return;
                    }
                    else if (LastClipObject is string)
                    {
                        // A string clip object is used only while the file exists; otherwise the
                        // clipboard branches below are tried.
                        if (System.IO.File.Exists(LastClipObject?.ToString() ?? ""))
                        {
                            PastImages(isCtrlV, new string[]
                                                {
                                                    LastClipObject?.ToString() ?? ""
                                                });
                            return;
                        }
                    }
                    else if (LastClipObject is string[])
                    {
                        PastImages(isCtrlV, LastClipObject as string[]);
                        return;
                    }
                }

                // Each bitmap paste writes a new file under a fresh GUID name in the download
                // folder, encoded by a JPEG encoder at quality 100, and pastes that path.
                if (Clipboard.ContainsImage()) // 如果这个剪贴对象是图片
                {
                    var bmp = (BitmapSource)Clipboard.GetDataObject().GetData(DataFormats.Bitmap);
                    JpegBitmapEncoder enc = new JpegBitmapEncoder();
                    enc.QualityLevel = 100;
                    enc.Frames.Add(BitmapFrame.Create(bmp));

                    string path = Constants.DownloadFolder + Guid.NewGuid().ToString() + ".png";
                    using (FileStream stream = new FileStream(path, FileMode.Create))
                    {
                        enc.Save(stream); 
                    }
                   
                    PastImages(isCtrlV, new string[] { path });
                }
                else if (Clipboard.ContainsFileDropList()) // 如果这个剪贴对象是文件
                {
                    var images = new List<string>();
                    // Only files whose lower-cased extension is in this list are pasted, so
                    // "Photo.PNG" passes and a ".webp" file is skipped.
                    var extensions = ".jpg;.jpeg;.gif;.bmp;.tif;.tiff;.png".Split(';').CloneToList();
                    foreach (var file in Clipboard.GetFileDropList())
                    {
                        if (extensions.Contains(Path.GetExtension(file).ToLower()))
                        {
                            images.Add(file);
                        }
                    }

                    if (this.SlideScal > 2.4)
                    {
                        if (e != null)
                        {
                            lastKeyVTime = e.Timestamp;
                        }
                    }
                    PastImages(isCtrlV, images.ToArray());
                    // With one image pasted, the selected pasted atom is kept as the clip object;
                    // with none, the previous clip object is kept.
                    if (images.Count == 1 && SelectAtom != null)
                    {
                        LastClipObject = SelectAtom.Clone();
                    }
                    else if (images.Count > 0)
                    {
                        LastClipObject = images.ToArray();
                    }
                }
                else if (Clipboard.ContainsText())//剪贴文本
                {
                    // The geometry is computed before reading Bound so centring uses the text's
                    // real size, e.g. a 200x40 text at (500, 300) gets its top-left at (400, 280).
                    var txt = CreateText(Clipboard.GetText());
                    var atom = new Atom { Shape = txt };
                    txt.UpdateGeometry();
                    txt.Location = location - new System.Windows.Vector(atom.Bound.Width / 2, atom.Bound.Height / 2);

                    this.OperaAtom(atom, ActionType.add, null);
                    // Keeping a clone as the clip object makes the next paste take the atom branch
                    // instead of reading the clipboard again.
                    LastClipObject = atom.Clone();
                }
                else
                {
                    log.Info($"PasteAtom Is Null");
                }
            }
            catch (Exception ex)
            {
                log.Error("PasteAtom", ex);
            }
            finally
            {
                // Runs even after a caught exception, so selection visuals always resync.
                this.RefleshSeletion();
            }
        }

        /// <summary>
        /// Images are also written to the system clipboard as a bitmap, and text as plain text;
        /// each write is followed by a 300 ms wait on the calling thread.
        /// </summary>
        public void CopyAtom()
        {
            try
            {
                if (SelectAtom == null)
                {
                    return;
                }
                if (SelectAtom.Name == "image")
                {
                    Clipboard.SetImage((SelectAtom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).ImageSource);
                    Thread.Sleep(300);
                }
                if (SelectAtom.Name == "text")
                {
                    LastClipObject = null;
                    Clipboard.SetText(((SelectAtom.Shape as Texts.Text).StrText));
                    Thread.Sleep(300);
                }
                // The copy is parked at (300000, 300000) so the first Ctrl+V in PasteAtom fails
                // the in-canvas test and centres it.
                LastClipObject = SelectAtom.Clone();
                (LastClipObject as IAtom).Location = new Point(300000, 300000);
            }
            catch (Exception ex)
            {
                log.Error("CopyAtom:", ex);
            }
        }

        /// <summary>
        ///  复制旋转
        /// </summary>
        public void CloneAtom()
        {
            // Only plain geometry cards can be cloned; other selections are ignored.
            try
            {
                if (SelectAtom == null)
                {
                    return;
                }
                if(SelectAtom is BasePlainGeometryCard _card)
                {
                    object info = _card.Info;
                    Random random = new Random();
                    int left = random.Next(Math.Max(0, (int)(this.ActualWidth - _card.Bound.Width)));
                    int top = random.Next(Math.Max(0, (int)(this.ActualHeight - _card.Bound.Height)));
                    // The clone is placed at a random offset around the original, between 4% and
                    // 10% of the canvas size away.
                    ClonePlainGeometryCard(GetRandomLocationGapInAtom(_card.Location,0.1f, 0.04f), info);
                }
            }
            catch (Exception ex)
            {
                log.Error("CloneAtom: ", ex);
            }
        }

        #region 复制随机位置
        /// <summary>
        /// Picks one of eight neighbour sectors around the atom (the 3x3 grid minus the centre): on
        /// the moving axis the offset lies between divAtom and divBase of the canvas size, and on
        /// the other axis within plus or minus divAtom.
        /// </summary>
        private Point GetRandomLocationGapInAtom(Point location, float divBase, float divAtom)
        {
            //随机数生成类
            Random random = new Random();
            //上下左右随机数
            int rowEdit = random.Next(8);
            // Negative left means left and negative top means up, so case 0 is up-left, 1 up, 2
            // up-right, 3 left, 4 right, 5 down-left, 6 down and 7 down-right.
            double left, top; //偏移量
            // Example: a 1000x800 canvas with 0.1 and 0.04 gives 100x80 and 40x32, so case 2
            // yields left in [40, 100) and top in (-80, -32].
            int widthBase = (int)(divBase * this.ActualWidth);
            int heightBase = (int)(divBase * this.ActualHeight);
            int widthAtom = (int)(divAtom * this.ActualWidth);
            int heightAtom = (int)(divAtom * this.ActualHeight);
            switch (rowEdit)
            {
                case 0:
                    left = -random.Next(widthAtom, widthBase);
                    top = -random.Next(heightAtom, heightBase);
                    break;
                case 1:
                    left = random.Next(-widthAtom, widthAtom);
                    top = -random.Next(heightAtom, heightBase);
                    break;
                case 2:
                    left = random.Next(widthAtom, widthBase);
                    top = -random.Next(heightAtom, heightBase);
                    break;
                case 3:
                    left = -random.Next(widthAtom, widthBase);
                    top = random.Next(-heightAtom, heightAtom);
                    break;
                case 4:
                    left = random.Next(widthAtom, widthBase);
                    top = random.Next(-heightAtom, heightAtom);
                    break;
                case 5:
                    left = -random.Next(widthAtom, widthBase);
                    top = random.Next(heightAtom, heightBase);
                    break;
                case 6:
                    left = random.Next(-widthAtom, widthAtom);
                    top = random.Next(heightAtom, heightBase);
                    break;
                case 7:
                    left = random.Next(widthAtom, widthBase);
                    top = random.Next(heightAtom, heightBase);
                    break;
                // random.Next(8) returns 0 to 7, so the default branch cannot be reached.
                default:
                    left = 0;
                    top = 0;
                    break;
            }
            Console.WriteLine($"baseSize={widthBase}x{heightBase} atomSize={widthAtom}x{heightAtom}");
            // Screen offsets become page units, e.g. at scale 2 a left of 60 becomes 30; a
            // zero-size canvas gives Next(0, 0), which returns 0, so the clone sits on the
            // original.
            left /= CurPage.PagePara.Scal.Width;
            top /= CurPage.PagePara.Scal.Height;
            Console.WriteLine($"index:{rowEdit} left:{left} top:{top}");
            return new Point(location.X + left, location.Y + top);
        }
        #endregion


        /// <summary>
        /// Each call adds 90 degrees with no wrap-around (270 becomes 360); a passed angle replaces
        /// the result instead of adding to it.
        /// </summary>
        internal void RotateAtom(double? angle = null)
        {
            var _atom = SelectAtom;
            if (_atom != null)
            {
                _atom.Rotate += 90;
                if (angle != null)
                {
                    _atom.Rotate = angle.Value;
                }

                Point centerPoint = _atom.Bound.Center();
                Matrix.Identity.RotateAt(_atom.Rotate, centerPoint.X, centerPoint.Y);
                // Re-positions the shape's contents for the new angle, then resets the scale
                // matrix before recording the update.
                RotateAtomUnionAtoms(_atom);
                _atom.ScaleMatrix = Matrix.Identity;
                OperaAtom(_atom, ActionType.update);

                RefleshSeletion();
                _atom.InvalidateVisual();

            }
        }

        /// <summary>
        /// Rotate 时候为解决粘贴框中的内容旋转后偏移的问题
        /// </summary>
        /// <param name="atom"></param>
        internal void RotateAtomUnionAtoms(IAtom atom)
        {
            // Hands the shape a zero offset, unit scale and the atom's bound centre as both
            // reference points together with the atom's total rotate angle; what Translate does
            // with them is defined by the shape.
            ICommentsFollow shape = atom.Shape;
            if (shape != null)
            {
                Point atomCenterPoint = atom.Bound.Center();
                shape.Translate(new System.Windows.Vector(0, 0), 1, atomCenterPoint, atomCenterPoint, 9, atom.Rotate);
            }
        }

        /// <summary>
        /// Moves the selected atom to the last index of the page's atom list, e.g. index 4 on a
        /// page with five atoms; failures are logged.
        /// </summary>
        internal void BringtofrontAtom()
        {
            try
            {
                if (SelectAtom == null)
                {
                    return;
                }

                CurPage.IndexOf(SelectAtom);
                int i = CurPage.Atoms.Count - 1;
                OperaAtom(SelectAtom, ActionType.move, i);
            }
            catch (Exception ex)
            {
                log.Error("BringtofrontAtom:", ex);
            }
        }

        /// <summary>
        /// Maps the selected atom's centre to screen space, applying the atom's scale matrix first
        /// and then the page matrix when it is not identity; SelectAtom must be set.
        /// </summary>
        internal void EditAtom()
        {
            Point _atomCenter = SelectAtom.Bound.Center();

            //建立和其他点的联系
            Matrix _curMatrix = SelectAtom.ScaleMatrix;
            if (!CurPage.PagePara.Matrix.IsIdentity)
            {
                _curMatrix.Append(CurPage.PagePara.Matrix);
            }
            _atomCenter = _curMatrix.Transform(_atomCenter);

            var _atom = CurPage.Hit(_atomCenter);
            _atom = SelectAtom;
            if (_atom != null)
            {
                // A text atom whose tool is registered switches to the text tool before the
                // mouse-down is sent.
                if (_atom.Name == (InkType.text.ToString() ?? "") && ToolManager.Tools.ContainsKey(_atom.Name))
                {
                    SelectAtom = _atom;
                    SetActiveTool((InkType.text.ToString() ?? ""));

                }
                // The active tool receives a mouse-down at the transformed centre with true as its
                // second argument, and the menu type is re-read.
                ToolManager.ActiveTool.MouseDown(_atomCenter, true);
                SetPropretyChanged(this, nameof(MenuType));
            }
        }

        /// <summary>
        /// Deletes through OperaAtom, then clears the selection so menus and grips no longer point
        /// at the removed atom.
        /// </summary>
        internal void DeleteAtom()
        {
            if (SelectAtom != null)
            {
                OperaAtom(SelectAtom, ActionType.delete);
                SelectAtom = null; // CE-6651 删除后把选中的对象清掉
                RefleshSeletion();
            }
        }

        /// <summary>
        /// 学科工具中文本选中处理
        /// </summary>
        internal void SelAllText()
        {
            // ActiveTool prefers the temporary eraser, so nothing happens while one is set.
            if (ActiveTool is TxtTool)
            {
                (ActiveTool as TxtTool).SelAllText();
            }
        }
        /// <summary>
        /// Marks the edit tip as seen for this user under "EditTipFirshShow_&lt;id&gt;"; a missing
        /// id or "-1" writes nothing.
        /// </summary>
        public void SaveEditTipFirstShow()
        {
            try
            {
                var dId = string.Empty;
                if (UserHead?.DataContext is UserModel)
                {
                    dId = (UserHead.DataContext as UserModel).Id.ToString();
                }
                else
                {
                    dId = GlobalConfig.GetParams("UserId")?.ToString() ?? "";

                }
                if (string.IsNullOrEmpty(dId) || dId == "-1")
                {
                    return;
                }

                string dayKey = "EditTipFirshShow_" + dId;
                DataLayer.Instance.SetConfig(dayKey, "1");
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns false only when the user's seen-key holds a value; missing ids, "-1" and any
        /// exception all return true.
        /// </summary>
        public bool GetEditTipCanShow()
        {
            try
            {
                var dId = string.Empty;
                if (UserHead?.DataContext is UserModel)
                {
                    dId = (UserHead.DataContext as UserModel).Id.ToString();
                }
                else
                {
                    // With no "UserId" parameter this throws, and the catch below returns true.
                    dId = GlobalConfig.GetParams("UserId").ToString();
                }
                if (string.IsNullOrEmpty(dId) || dId == "-1")
                {
                    return true;
                }

                string dayKey = "EditTipFirshShow_" + dId;
                var enableDot = DataLayer.Instance.GetConfig(dayKey);
                if (!string.IsNullOrEmpty(enableDot))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
                return true;
            }
            return true;
        }
        /// <summary>
        /// Stored as "1" or "0" under EnableOneStroke_&lt;UserID&gt;; errors are only logged.
        /// </summary>
        public void SaveIsEnableOneStroke(bool value)
        {
            try
            {
                string dayKey = $"EnableOneStroke_{Constants.UserID}";
                DataLayer.Instance.SetConfig(dayKey, value ? "1" : "0");
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the setting with default "0"; only the value "1" counts as enabled.
        /// </summary>
        public bool GetIsEnableOneStroke()
        {
            try
            {
                var value = GlobalConfig.GetConfigValue($"EnableOneStroke_{Constants.UserID}", "0");
                if (value.ToString() == "1")
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Only atoms that are UIElements are changed; with no page nothing happens.
        /// </summary>
        private void SetAtomMouseHitTest(bool isHitTestVisible = false)
        {
            if (CurPage == null)
            {
                return;
            }

            foreach (IAtom atom in CurPage.Atoms)
            {
                if (atom is UIElement)
                {
                    (atom as UIElement).IsHitTestVisible = isHitTestVisible;
                }
            }
        }

        /// <summary>
        /// Runs at most once per instance and only for Letter atoms; it reads whether the tip may
        /// show before saving it as seen, and the reverse order would always give false.
        /// </summary>
        private void CheckEditTipCanShow()
        {
            if (IsShowSixiansangeEditTipShown || !(SelectAtom is Tools.ClassTools.Letter))
            {
                return;
            }
            IsShowSixiansangeEditTip = GetEditTipCanShow();
            SaveEditTipFirstShow();
            IsShowSixiansangeEditTipShown = true;
        }
        #endregion methods

        #region 复制

        /// <summary>
        /// Copies the save info with a blank Id, builds the card class matching its geometry type,
        /// and records an undo entry, adds the atom, sends the cloud update and reports the add;
        /// unlisted types leave _card null and nothing is added.
        /// </summary>
        private void ClonePlainGeometryCard(Point location, object info)
        {
            if(info is BasePlainSaveInfo _info)
            {
                IAtom _card = null;
                _info = _info.Clone();
                _info.Id = "";
                DotOperaType operaType = DotOperaType.ToolSelect;
                switch (_info.Type)
                {
                    case PlainGeometryType.Line:
                        _card = new LineCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicLine;
                        break;
                    case PlainGeometryType.Triangle:
                        _card = new TriangleCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicTriangle;
                        break;
                    case PlainGeometryType.RightTriangle:
                        _card = new RightTriangleCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicRtriangle;
                        break;
                    case PlainGeometryType.Rectangle:
                        _card = new RectangleCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicRectangle;
                        break;
                    case PlainGeometryType.Pentagon:
                        _card = new PentagonCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicPentagon;
                        break;
                    case PlainGeometryType.Hexagon:
                        _card = new HexagonCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicHexagon;
                        break;
                    case PlainGeometryType.Ellipse:
                        _card = new EllipseCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicOval;
                        break;
                    case PlainGeometryType.Circle:
                        _card = new CircleCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicCircle;
                        break;
                    case PlainGeometryType.Polygon:
                        _card = new PolygonCard(_info, this, CurPage.PagePara, location);
                        operaType = DotOperaType.ToolGraphicCustom;
                        break;
                }

                // Selection waits for Loaded, so the size grip frames the clone only after it is
                // in the visual tree.
                if (_card as Control is Control control) control.Loaded += PlainGeometry_CloneLoaded;
                if (_card != null)
                {
                    this.PushNewUro2UndoList(this.CreateUndoObject(_card, ActionType.add));
                    AddIAtom(_card);
                    CloudUpdate(_card);
                    GernerMethod.SendDotModel(operaType, (int)DotAction.add);
                }
            }
        }

        /// <summary>
        /// The handler removes itself so each clone is selected just once, on its first load.
        /// </summary>
        private void PlainGeometry_CloneLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Control control) control.Loaded -= PlainGeometry_CloneLoaded;
            if (sender is IAtom atom)
            {
                SelectAtom = atom;
                RefleshSeletion();
                atom.InvalidateVisual();
            }
        }

        #endregion
    }
}
