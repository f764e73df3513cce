/*
 * Keeps the whiteboard canvas's pages and their on-screen atoms in step, and produces page
 * thumbnails. UpdatePageAtom either swaps the displayed page (OnCleanAtoms, then OnLoadAtoms) or
 * merges a page fetched from the server into the current page. Before it adds, replaces or deletes
 * any atom, it checks the pending upload queues. OnCleanAtoms calls CreateThumb for the page being
 * left, and CreateThumbNow renders a cloned page in which class tool shapes are replaced by cached
 * images; both draw on the offscreen thumbCanvas built in InitFile. CreateImage and SaveImage copy
 * inserted pictures into the temp images folder, while fields such as curPage, isSlideChanged,
 * isCreatingThumb and the subject thumbnail dictionaries are shared across these methods.
 */
using Com.Zenvelin.Component.BottomMiddleControls;
using Com.Zenvelin.Component.Dialogs;
using Com.Zenvelin.Component.LeftEditTool;
using Com.Zenvelin.Component.ProgressBox;
using Com.Zenvelin.Component.RightBtnsControl;
using Com.Zenvelin.Component.SleepControl;
using Com.Zenvelin.Component.TopLeftControls;
using Com.Zenvelin.Component.TopRightControls;
using Com.Zenvelin.Component.TopRightSetting;
using Com.Zenvelin.Component.TopToolButtons;
using Com.Zenvelin.Component.UpDownSlideCtrl.View;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Internal;
using PenType = Com.Zenvelin.Internal.Ink.PenType;
using Com.Zenvelin.Interaction;
using Com.Zenvelin.Login.Excel;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Zenvelin.Extensions;
using SC.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Constant;
using Com.Zenvelin.WhiteBoard.Msgs;
using Zenvelin.Component.MessageNotification;
using Com.Zenvelin.Component.SpeechToText;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using System.Windows.Ink;
using Com.Zenvelin.WhiteBoard.Tools;
using System.Windows.Threading;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Com.Zenvelin.Component.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Resources.Component;
using RG.WPF.Toolkit.MouseHelper;
using Com.Zenvelin.Component.OpenFiles;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, System.IDisposable, IPageCanvas
    {
        /// <summary>
        /// With isFromHttp false this is a page switch: the old page's atoms are cleared and the
        /// page at SlideIndex is loaded. With isFromHttp true, the server copy passed in page is
        /// merged into the displayed page, but only when the two page ids match. Exceptions are
        /// logged and swallowed, and the finally block still runs.
        /// </summary>
        private void UpdatePageAtom(bool isFromHttp = false, SlidePage page = null)
        {
            //bug31135 【台式机-电子桌面-课堂活动】使用符号笔、文本工具新建白板后，切换其他分类的模板再切回，不会自动弹出新建白板或者展示模板库内容
            try
            {
                // Guarantees at least one page, except while pages are being deleted from the
                // server (isDeletePagesFromHttp), when an empty file is allowed.
                if (CurFile.SlidePages.Count < 1 && !isDeletePagesFromHttp)
                {
                    AddPage(-1);
                }
                // Clamps the index to the last page; for example, 3 pages and SlideIndex 5 give 2,
                // and with zero pages the index becomes -1.
                if (SlideIndex >= CurFile.SlidePages.Count)
                {
                    SlideIndex = CurFile.SlidePages.Count - 1;
                }
                if (!isFromHttp)
                {
                    // If the cached curPage is already the page at SlideIndex, nothing is cleared
                    // or reloaded, so repeated calls for the same page cost nothing.
                    if (SlideIndex > -1 && curPage == CurFile.SlidePages[SlideIndex])
                    {
                        return;
                    }
                    // OnCleanAtoms returns at once when curPage is null, so it has to run while
                    // curPage still refers to the page being left, and before curPage is reset.
                    OnCleanAtoms();
                    curPage = null;

                    // Loading is gated on curIndex, a separate field from SlideIndex.
                    if (curIndex > -1)
                        OnLoadAtoms();
                }
                else if (CurPage.Id == CurFile.SlidePages[SlideIndex].Id)
                {
                    SlidePage TempPage = page;
                    // The server's zoom/pan matrix is adopted only when it differs from the local
                    // one and is not identity, so an identity value from the server never wipes
                    // out a local zoom or pan.
                    if(TempPage.Ext.PageMatrix!=CurPage.PagePara.Matrix&&TempPage.Ext.PageMatrix != Matrix.Identity)
                    {
                        CurPage.PagePara.Matrix = TempPage.Ext.PageMatrix;
                        Console.WriteLine(string.Format("更新页面缩放漫游值 : {0}　  ", TempPage.Ext.PageMatrix));
                    }
                    foreach (IAtom atom in TempPage.Atoms)
                    {
                        // Geometry atoms whose Geometry is null are skipped and never added; the
                        // cast assumes every atom named "geometry" carries a GeometryShape.
                        if (atom.Name == "geometry"
                            && ((GeometryShape)atom.Shape).Geometry == null
                            )
                        {
                            log.Debug(string.Format("Atom ID：{0}：是一笔画 geometry　并且 BaseGeometry 为 null 脏数据无需加入。  ", atom.Id));
                            continue;
                        }
                        // Server and local atoms are matched by Id alone.
                        IAtom curAtom = CurPage.Atoms.FirstOrDefault(x => x.Id == atom.Id);
                        // The server has an atom that is missing locally. If its id is still in
                        // the push queue, or appears in any MsgInterfaceDic key, the local side
                        // has deleted it and that deletion is still uploading, so the atom is not
                        // brought back.
                        if (curAtom == null)
                        {
                            //新加的:也可能是有些图元丢失的地方应该删除了但是有漏网之鱼，通过 Mqtt 收到了  
                            if (Com.Zenvelin.Login.Msgs.MsgInterfaces.Instances().CheckIsPushing(atom.Id))
                            {
                                log.Debug("本地没有 云端有，本地MQ队列里也有，应该是删除了。");
                                continue;
                            }
                            else if (GlobalConfig.MsgInterfaceDic.Keys.Count() > 0
                                && (GlobalConfig.MsgInterfaceDic.Keys.Where(x => x.Contains(atom.Id))).Count() > 0)
                            {
                                log.Debug("本地没有 但 Mate  队列数据还在上传中，应该是删除了");
                                continue;
                            }

                            log.Debug(string.Format("Atom ID：{0}：本地没有　重新加载并渲染  ", atom.Id));
                            // The atom shares the current page's PagePara, so it is drawn with the
                            // same zoom and pan as the rest of the page.
                            atom.PagePara = CurPage.PagePara;

                            UIElement element = atom as UIElement;
                            // A WPF element can have only one visual parent, so the atom is taken
                            // out of any panel it still sits in before Children.Add; the cast
                            // assumes that parent is a Panel.
                            DependencyObject dp = System.Windows.Media.VisualTreeHelper.GetParent(element);
                            if (dp != null)
                            {
                                Panel panel = dp as Panel;
                                panel.Children.Remove(element);
                            }

                            // Server-loaded atoms arrive without an Owner, so the owner is set
                            // before the atom joins the canvas.
                            UpdateCommentOwner(atom);
                            Children.Add(element);
                            CurPage.Atoms.Add(atom);
                            // Dirty plus InvalidateVisual force the newly added atom to redraw.
                            atom.Dirty = true;
                            atom.InvalidateVisual();
                        }
                        else if (curAtom.EqualAtom(atom))
                        {
                            log.Debug(string.Format("Atom ID：{0}：相同　无需重新渲染  ", atom.Id));
                            // The server already holds an identical atom, so one queued text
                            // message whose text contains this id counts as delivered and is
                            // removed. The break means only the first match is dropped.
                            if(GlobalConfig.MqttTextMsgs != null && Enumerable.Count(GlobalConfig.MqttTextMsgs)>0)
                            {
                                List<string> mateMq = GlobalConfig.MqttTextMsgs.Where(m => m.Contains(atom.Id)).ToList();
                                if(Enumerable.Count(mateMq)>0)
                                {
                                    foreach(string s in mateMq)
                                    {
                                        GlobalConfig.MqttTextMsgs.Remove(s);
                                        break;
                                    }
                                    log.Debug("云端已经有了 ，清除对应Mate队列中的元素");
                                }
                            }
                            continue;
                        }
                        else
                        {
                            // The atoms differ. While a local upload for this id is still pending,
                            // the local version is kept and the server version is ignored.
                            if(Com.Zenvelin.Login.Msgs.MsgInterfaces.Instances().CheckIsPushing(atom.Id))
                            {
                                log.Debug("Mqtt 队列数据还在上传中，此时使用本地数据");
                                continue;
                            }

                            if (GlobalConfig.MsgInterfaceDic.Keys.Count() > 0
                                && (GlobalConfig.MsgInterfaceDic.Keys.Where(x => x.Contains(atom.Id))).Count() > 0)
                            {
                                log.Debug("Mate  队列数据还在上传中，此时使用本地数据");
                                continue;
                            }

                            log.Debug(string.Format("Atom ID：{0}：不同　 , 本地 {1} 云端 {2}  ", atom.Id, curAtom.ToString(), atom.ToString()));
                            var index = Children.IndexOf(curAtom as UIElement);
                            // The replacement keeps the old atom's position in CurPage.Atoms. For
                            // example, an old atom at index 2 of 5 is removed, and the new one is
                            // inserted back at 2, so stacking order does not change.
                            index = CurPage.Atoms.IndexOf(curAtom);
                            Children.Remove(curAtom as UIElement);
                            // The old atom is taken off the canvas, disposed and removed from the
                            // page before the server copy is inserted, so the id never appears
                            // twice.
                            curAtom.Dispose();
                            CurPage.Atoms.Remove(curAtom);

                            atom.PagePara = CurPage.PagePara;
                            UIElement element = atom as UIElement;
                            DependencyObject dp = System.Windows.Media.VisualTreeHelper.GetParent(element);
                            if (dp != null)
                            {
                                Panel panel = dp as Panel;
                                panel.Children.Remove(element);
                            }


                            UpdateCommentOwner(atom);
                            InsertIAtom(index, atom);
                            atom.Dirty = true;
                            atom.InvalidateVisual();
                        }
                    }

                    // Atoms to delete are collected first and removed after the loop, because
                    // removing from CurPage.Atoms while it is being enumerated would throw.
                    List<IAtom> atomsToDel = new List<IAtom>();
                    foreach (IAtom atom in CurPage.Atoms)
                    {
                        // Every local atom passes through CheckDrawAbove, whether it is later
                        // deleted or not.
                        CheckDrawAbove(atom);
                        if (TempPage.Atoms.FirstOrDefault(x => x.Id == atom.Id) == null)
                        {
                            // Atoms that exist only locally are kept while their id is still being
                            // pushed, since the server may not have received them yet.
                            if (Com.Zenvelin.Login.Msgs.MsgInterfaces.Instances().CheckIsPushing(atom.Id))
                            {
                                log.Debug("Mqtt 队列数据还在上传中，云端还在处理？");
                                continue;
                            }


                            // A queued text message naming this atom also keeps it, and one such
                            // message is consumed, so the next merge without a message would
                            // delete the atom.
                            if (GlobalConfig.MqttTextMsgs != null && Enumerable.Count(GlobalConfig.MqttTextMsgs) > 0)
                            {
                                List<string> mateMq = GlobalConfig.MqttTextMsgs.Where(m => m.Contains(atom.Id)).ToList();
                                if (Enumerable.Count(mateMq) > 0)
                                {
                                    foreach (string s in mateMq)
                                    {
                                        GlobalConfig.MqttTextMsgs.Remove(s);
                                        break;
                                    }
                                    log.Debug("云端没有但本地MQ马上上传了所以也不删除");
                                    continue;
                                }
                            }
                            atomsToDel.Add(atom);
                        }
                    }
                    foreach (IAtom atom in atomsToDel)
                    {
                        // Image atoms with IsAppImage set are never deleted here, even when the
                        // server lacks them; every other unmatched atom is removed from the
                        // canvas, disposed and dropped from the page.
                        Com.Zenvelin.MateFiles.Shapes.Image disImage = atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image;
                        if (disImage != null)
                        {
                            if (disImage.IsAppImage == false)
                            {
                                Children.Remove(atom as UIElement);
                                atom.Dispose();
                                CurPage.Atoms.Remove(atom);
                                Console.WriteLine(string.Format("Atom ID：{0}：在Http中未找到，删除图元　  ", atom.Id));
                            }
                        }
                        else
                        {
                            Children.Remove(atom as UIElement);
                            atom.Dispose();
                            CurPage.Atoms.Remove(atom);
                            Console.WriteLine(string.Format("Atom ID：{0}：在Http中未找到，删除图元　  ", atom.Id));
                        }
                    }
                    // App images that remain have their flag cleared and are moved to the last
                    // index. They are gathered into a list first, so the moves do not run inside
                    // the enumeration of CurPage.Atoms.
                    List<IAtom> appImageList = new List<IAtom>();
                    foreach (IAtom atom in CurPage.Atoms)
                    {
                        Com.Zenvelin.MateFiles.Shapes.Image appImage = atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image;
                        if (appImage != null)
                        {
                            if (appImage.IsAppImage)
                            {
                                appImageList.Add(atom);
                                appImage.IsAppImage = false;
                            }
                        }
                    }

                    foreach (IAtom atom in appImageList)
                    {
                        // The target index is recomputed for each atom as the last position in the
                        // page list, for example 5 when the page holds 6 atoms.
                        int index = CurPage.Atoms.Count - 1;
                        OperaAtom(atom, UndoRedo.ActionType.move, index, false);
                    }
                    // The background colour comes from the merged page, and the canvas is redrawn
                    // once after all additions, replacements and deletions.
                    BgColor = CurPage.BgColor;

                    UpdateCanvas(true);
                }
            }
            catch (Exception ex)
            {
                log.Error("UpdatePageAtom:" + ex.ToString());
            }
            finally
            {
                //主要是因为上下页接口加载，会把数据库的 数据重新加载一遍, 返回true 表示 服务端的数据全部加载完了 可以保存了
                if (this.CurFile.Owner != null && this.CurFile.Owner != "-1")
                {
                    // This runs even after the early return for an unchanged page and after a
                    // logged exception. It uses the same owner test (not null, not "-1") that
                    // gates the matrix upload in OnBeforeSlideChanged.
                    IsLoadAtom = true;
                }
            }
        }
        /// <summary>
        /// 原来云端加载的批注工具的对象Owner 是 null 终于找到啦！
        /// </summary>
        /// <param name="atom"></param>
        private void UpdateCommentOwner(MateFiles.Pages.IAtom atom)
        {
            // The atom itself and its Shape are checked separately, and each one that follows
            // comments gets this canvas as Owner.
            ICommentsFollow atomFollow = atom as ICommentsFollow;
            if (atomFollow != null)
            {
                atomFollow.Owner = this;
            }
            // Shape converts to ICommentsFollow without a cast, so any non-null shape receives the
            // owner.
            ICommentsFollow shapeFollow = atom.Shape;
            if (shapeFollow != null)
            {
                shapeFollow.Owner = this;
            }
        }
        #region 文件接口.

        /// <summary>
        /// Rebuilds the offscreen thumbnail canvas and, only when no file exists yet, creates a
        /// file with count blank pages and selects the first one.
        /// </summary>
        private void InitFile(int count = 0)
        {
            try
            {
                bgColor = Colors.Transparent;
                // thumbCanvas is replaced on every call, even when CurFile already exists; ZIndex
                // -99 puts it behind siblings in whatever panel hosts it.
                thumbCanvas = new Canvas();
                Panel.SetZIndex(thumbCanvas, -99);
                if (CurFile == null)
                {
                    // Zero or negative counts still give one page; InitFile() gives one page and
                    // InitFile(3) gives three, each taking the current BgColor.
                    if (count < 1)
                        count = 1;
                    CurFile = new FileContent();
                    for (int i = 0; i < count; ++i)
                    {
                        CurFile.SlidePages.Add(new SlidePage() { BgColor = BgColor });
                    }
                    SlideIndex = 0;
                }
            }
            catch (Exception ex)
            {
                log.Error("InitFile", ex);
            }
        }

        /// <summary>
        /// Sets up the ink overlay: its size follows the canvas, and the default pen is a red brush
        /// of size 2.
        /// </summary>
        private void InitInk()
        {
            inkControl.EnableGesture = true;

            // One-way bindings to ActualWidth/ActualHeight keep the ink layer exactly covering the
            // canvas as it resizes.
            inkControl.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
            inkControl.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });
            inkDA = inkControl.DefaultDrawingAttributes;
            inkDA.UseQuad = false;
            PenSize = 2;
            inkDA.Color = (Color)SR.GetValue("Color.Pen.Red");
            // The pen type is written both to the default drawing attributes and to the shared
            // InkConstants.PenType, so the two stay equal.
            inkDA.PenType = InkConstants.PenType = PenType.Brush;
            inkDA.StylusTipTransform = new Matrix(1, 0.7, 0, 1, 0, 0);

            // ReleaseInkControl is subscribed on the event bus under id 201.
            EventCore.EventBus.GetInstance().Register(201L, ReleaseInkControl);

        }
        private void OnSlideChanged(int curIndex)
        {
            // Setting Hidden first means the next assignment is a real change, even when the ink
            // layer was already Visible or Collapsed before.
            inkControl.Visibility = Visibility.Hidden;
            inkControl.Visibility = IsPen ? Visibility.Visible : Visibility.Collapsed;
            // Page event 103 is raised asynchronously with the new page index.
            EventCore.EventBus.GetInstance().AsycTriggerId(new PageEventMsg(103L, null) { PageIndex = curIndex });
        }
        /// <summary>
        /// Uploads the current page's zoom/pan matrix before leaving the slide. It returns without
        /// uploading when there is no page or PagePara, when the file has no real owner, when the
        /// matrix is identity, or when the matrix is corrupt.
        /// </summary>
        public void OnBeforeSlideChanged()
        {
            if(CurPage==null)
            {
                return;
            }
            if(CurPage.PagePara==null)
            {
                return;
            }
            // Files whose Owner is null or "-1" never upload their matrix.
            if(CurFile.Owner==null||CurFile.Owner=="-1")
            {
                return;
            }
            if (CurPage.PagePara.Matrix == Matrix.Identity)
            {
                log.Debug(string.Format("当前缩放漫游值 pageID: {0}  Matrix is Matrix.Identity  不上传了", CurPage.Id));
                return;
            }
            string a = CurPage.PagePara.Matrix.ToString();
            // The matrix is checked through its string form: any NaN component resets it to
            // identity, and nothing is uploaded.
            if(a.Contains("NaN"))
            {
                CurPage.PagePara.Matrix=Matrix.Identity;
                log.Debug(string.Format("当前缩放漫游值 错误， 已恢复为 Matrix.Identity pageID: {0} 原 Matrix: {1}", CurPage.Id, a));
                return;
            }
            // Event 119 carries the page id mapped to the matrix string, in the same UpFiles shape
            // used for thumbnail paths.
            PageEventMsg pageEvent = new PageEventMsg(119L, CurPage, this, null) { PageIndex = SlideIndex };
            pageEvent.UpFiles.Add(CurPage.Id, a);
            log.Debug(string.Format("上传当前缩放漫游值 pageID: {0}  Matrix: {1}", CurPage.Id, a));
            EventCore.EventBus.GetInstance().AsycTriggerId(pageEvent);
        }
        /// <summary>
        /// Takes the current page's atoms off the canvas and, when needed, queues a thumbnail for
        /// that page; it does nothing when curPage is null.
        /// </summary>
        public void OnCleanAtoms()
        {
            if (curPage == null)
            {
                return;
            }
            // Walks backwards so removals do not shift the indices still to be visited; only
            // IBaseAtom children are removed, and the ink control and other children stay.
            for (int i = Children.Count - 1; i >= 0; --i)
            {
                UIElement element = Children[i];
                if (element is IBaseAtom)
                {
                    if (Children.IndexOf(element) > -1)
                        Children.Remove(element);
                }
            }
            GC.Collect();
            // A thumbnail is made for the page being left when the slide changed or when it has no
            // thumbnail path yet. The flag is cleared first, and CreateThumb itself only queues
            // the work on the dispatcher.
            if (isSlideChanged || (curPage != null && string.IsNullOrEmpty(curPage.SnapThumbsFilePath)))
            {
                isSlideChanged = false;
                CreateThumb(curPage);
            }

        }

        /// <summary>
        /// Puts every atom of CurPage on the canvas with the page's PagePara, then applies the
        /// background and redraws once.
        /// </summary>
        private void OnLoadAtoms(bool isFromLoading = false)
        {
            // The isFromLoading path checks the curPage field; every call then also needs the
            // CurPage property to be non-null.
            if (isFromLoading && curPage == null)
            {
                return;
            }
            if (CurPage == null)
            {
                return;
            }
            // Atoms are read by index up to ShapeCount through the page indexer, in page order, so
            // later atoms are added later and end up drawn above earlier ones.
            for (int i = 0; i < CurPage.ShapeCount; ++i)
            {
                IAtom atom = CurPage[i];
                atom.PagePara = CurPage.PagePara;

                UIElement element = atom as UIElement;
                // The atom may still sit in another panel, such as thumbCanvas, from a previous
                // render, so it is detached before being added here.
                DependencyObject dp = System.Windows.Media.VisualTreeHelper.GetParent(element);
                if (dp != null)
                {
                    Panel panel = dp as Panel;
                    panel.Children.Remove(element);
                }

                Children.Add(element);
                ICommentsFollow follow= element as ICommentsFollow;
                if(follow!=null)
                {
                    var follower = follow.UnionAtom;
                }
                log.Debug(string.Format("Atom ID：{0}：本地加载  ", atom.Id));
            }
            BgColor = CurPage.BgColor;
            UpdateCanvas(true);
        }
        #endregion

        #region 图片插入接口
        /// <summary>
        /// Returns null when the file is missing, when decoding fails, or on any exception.
        /// Otherwise it copies the picture into the temp images folder and returns an Image sized
        /// to fit the limits without enlarging it.
        /// </summary>
        private MateFiles.Shapes.Image CreateImage(String fileName, int maxWidth = -1, int maxHeight = -1, bool isAppPic = false)
        {
            try
            {
                if (maxWidth < 0)
                {
                    // Negative limits default to 56% of the canvas; a 1600x900 canvas gives
                    // 896x504.
                    maxWidth = (int)(ActualWidth * 0.56);
                }
                if (maxHeight < 0)
                {
                    maxHeight = (int)(ActualHeight * 0.56);
                }
                if (!File.Exists(fileName))
                {
                    return null;
                }
                // 生成图片文件.
                ImageInfo ii = new ImageInfo(fileName, (int)MateFiles.Shapes.Image.PixelMaxSize.Width, (int)MateFiles.Shapes.Image.PixelMaxSize.Height);
                BitmapImage bmp = null;
                try
                {
                    // Ordinary pictures are decoded through GetLimitBitmap, which uses the pixel
                    // maximum passed into ImageInfo.
                    if (!isAppPic)
                    {
                        //小于最大尺寸，否则根据当前窗口大小取最大尺寸图片
                        bmp = (BitmapImage)(ImageUtil.GetLimitBitmap(ii));
                    }
                    else
                    {
                        //判断手机是否直接拍照保存，让图片旋转正确
                        double angle = GetRotation(ii);
                        // Pictures flagged isAppPic get their rotation corrected from the file's
                        // orientation tag before decoding.
                        ii.Angle += angle;
                        bmp = (BitmapImage)ImageUtil.GetBitmap(ii);
                        System.Drawing.Size size = ImageUtil.GetSize(ii);
                        var wr = (double)(size.Width) / ii.MaxWidth;
                        // The larger of the two ratios sets the size. For example, 4000x3000 with
                        // maxima 2000x2000 gives ratios 2 and 1.5, so 2000x1500; a 1000x500 source
                        // gives ratio 0.5, so it is scaled up to 2000x1000.
                        var ration = Math.Max((double)(size.Height) / ii.MaxHeight, wr);
                        ii.Height = (int)Math.Round((double)(size.Height) / ration);
                        ii.Width = (int)Math.Round((double)(size.Width) / ration);
                    }

                }
                catch (Exception ex)
                {
                    log.Error("CreateImage", ex);
                    // If the first decode fails, the plain source bitmap is tried, and its pixel
                    // size replaces the computed width and height.
                    bmp = (BitmapImage)(ImageUtil.GetSource(fileName, 0));
                    if (bmp == null)
                    {
                        log.Error("CreateImage GetSource Is Null");
                        return null;
                    }
                    ii.Width = bmp.PixelWidth;
                    ii.Height = bmp.PixelHeight;
                }
                if (bmp == null) { return null; }
                String ext = Path.GetExtension(fileName);

                if (isAppPic)
                {
                    // App pictures with no extension, or with .plist, are stored as .jpg;
                    // SaveImage also falls back to Jpeg for those source extensions, so the name
                    // and the saved format agree.
                    if (string.IsNullOrEmpty(ext))
                    {
                        ext = ".jpg";
                    }
                    else if (ext.ToLower() == ".plist")
                    {
                        ext = ".jpg";
                    }
                }
                // The stored name is a 32-hex-digit GUID plus the extension; Path.Combine with a
                // single element returns it unchanged.
                string fn = Path.Combine(new string[] { Guid.NewGuid().ToString("N") + ext });

                string locbackFile = Path.Combine(FileConstants.TempFolder, "images", fn);
                // The output format is chosen from the source file's extension, not from the
                // generated name.
                SaveImage(bmp, fileName, locbackFile);

                // With limits of 896x504, a 1792x504 image gives min(0.5, 1) = 0.5, so 896x252. A
                // 400x300 image gives 1.68, which is capped to 1, so it stays 400x300.
                double zoom = Math.Min(maxWidth / (double)ii.Width, maxHeight / (double)ii.Height);
                zoom = Math.Min(1.0f, zoom);

                // Href is the full temp path of the copy, BakFile is just its file name, and the
                // MD5 is taken from the original file.
                var img = new MateFiles.Shapes.Image
                {
                    BakFile = fn,
                    IsDownLoading = false,
                    Href = locbackFile,
                    FileMd5 = FileUtil.GetFileMD5(fileName),
                    Width = ii.Width * zoom,
                    Height = ii.Height * zoom,
                    ImageSource = bmp,
                    Owner = this,
                };
                return img;

            }
            catch (Exception ex)
            {
                log.Error("CreateImage", ex);
            }
            return null;
        }

        /// <summary>
        /// 获取图片角度
        /// </summary>
        /// <param name="imageInfo">文件属性信息</param>
        /// <returns></returns>
        private double GetRotation(ImageInfo imageInfo)
        {
            double Angle = 0;
            try
            {
                // Orientation values follow the EXIF convention: 3 gives 180, 6 gives 90 and 8
                // gives 270. Every other value, the mirrored ones included, gives 0, and a read
                // failure is logged and also gives 0.
                int orientation = ImageUtil.GetImageOrientation(imageInfo.Filename);
                switch (orientation)
                {
                    case 3:   //PHOTO_ORIENTATION_UPSIDE_DOWN
                        Angle += 180;
                        break;
                    case 6:   //PHOTO_ORIENTATION_90_DEGREE_RIGHT  
                        Angle += 90;
                        break;
                    case 8:   //PHOTO_ORIENTATION_90_DEGREE_LEFT 
                        Angle += 270;
                        break;
                    case 1:   //NORMAL 
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Debug("图片旋转角度：" + Angle);
            return Angle;
        }
        #endregion

        #region 文本插入接口
        /// <summary>
        /// Creates a Text owned by this canvas. When the text is long enough, its initial
        /// ActualWidth is measured from a GB2312 prefix of the string.
        /// </summary>
        private Text CreateText(String szText)
        {
            Text text = new Text { StrText = szText, Owner = this };
            if (szText.Length >= MaxUndoListCount)
            {
                byte[] bytes = System.Text.Encoding.GetEncoding("GB2312").GetBytes(szText);
                // Only texts longer than 40 GB2312 bytes get a width: the first 40 bytes are
                // decoded back, trimmed and measured with the text's font, plus 2.
                if (bytes.Length > 40)
                {
                    string s = System.Text.Encoding.GetEncoding("GB2312").GetString(bytes, 0, 40).Trim();
                    text.ActualWidth = ControlsTool.GetStringWidth(s,
                    text.FontAttr.Font_size,
                    text.FontAttr.Font_family) + 2;
                }
            }
            return text;
        }

        /// <summary>
        /// The list index is cast to ControlsTool.ImageFormat, so the list order has to match the
        /// enum's numeric values. For example, ".PNG" lowercases to index 2, and an unknown
        /// extension keeps Jpeg.
        /// </summary>
        public void SaveImage(BitmapSource img, String fileName, string locbackFile)
        {
            ControlsTool.ImageFormat format = ControlsTool.ImageFormat.Jpeg;
            List<String> extFilter = new List<string> { ".jpg", ".bmp", ".png", ".gif", ".tif" };
            int extIndex = extFilter.IndexOf(Path.GetExtension(fileName).ToLower());
            if (extIndex > -1)
            {
                format = (ControlsTool.ImageFormat)extIndex;
            }

            // The target directory is created before saving, so the first image works even when
            // the temp images folder does not exist.
            FileUtil.CreateDirectory(Path.GetDirectoryName(locbackFile));
            ImageUtil.SaveImage(img, locbackFile, format);
        }
        #endregion

        /// <summary>
        /// Queues a dispatcher task that renders the live page on thumbCanvas with a fit-all
        /// matrix, saves a 640x360 image and sends an upload notification. It returns when there is
        /// no application, when thumbnails are disabled, when page is null, or when the page is not
        /// in the file.
        /// </summary>
        private void CreateThumb(SlidePage page)
        {
            if (Application.Current == null)
            {
                return;
            }
            if (!NeedUpdateThums || page == null)
            {
                return;
            }
            // The page index is captured before the task is queued, and that captured value is
            // sent in the event.
            int index = CurFile.SlidePages.IndexOf(page);
            if (index < 0)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // While it is rendered, the page is parented to thumbCanvas, and its own
                    // matrix is temporarily replaced by the fit-all one; both are restored after
                    // saving.
                    page.Parent = thumbCanvas;
                    var matrix = page.PagePara.Matrix;
                    page.PagePara.Matrix = GetMostBigMatrix(page);
                    page.Render(true);

                    var size = new Size(1920, 1080);
                    thumbCanvas.Measure(size);
                    thumbCanvas.Arrange(new Rect(new Point(0, 0), size));
                    thumbCanvas.UpdateLayout();

                    // The control is laid out at 1920x1080 and captured at 640x360, the same 16:9
                    // ratio.
                    System.IO.MemoryStream ms = ControlsTool.GetImageMsFromControl(thumbCanvas, 640, 360);
                    if (ms == null)
                    {
                        log.Error("ControlsTool.GetImageMsFromControl is null");
                        return;
                    }
                    var filePath = CloudHelper.Instances().SaveSliderThumbWithMemoryStream(ms, page);

                    page.SnapThumbsFilePath = filePath;
                    page.PagePara.Matrix = matrix;
                    page.Parent = null;
                    // FileUploadNotify carries the page id mapped to the saved thumbnail path.
                    PageEventMsg pageEvent = new PageEventMsg((long)MsgType.FileUploadNotify, page, this, null) { PageIndex = index };
                    pageEvent.UpFiles.Add(page.Id, page.SnapThumbsFilePath);
                    EventCore.EventBus.GetInstance().AsycTriggerId(pageEvent);


                }
                catch (Exception exx)
                {
                    log.Error("CreateThumb", exx);
                }
            }));

        }
        /// <summary>
        /// Builds a matrix that centres the page's atom bounds on (960,540) and shrinks them to fit
        /// the canvas. A null page or a page without atoms gets identity.
        /// </summary>
        public Matrix GetMostBigMatrix(SlidePage page)
        {
            if (page == null)
            {
                return Matrix.Identity;
            }
            if (page.Atoms.Count == 0)
            {
                return Matrix.Identity;
            }
            page.UpdateMostBound();
            double xfill = page.AtomMostRight - page.AtomMostLeft;
            double yfill = page.AtomMostBottom - page.AtomMostTop;
            double xmiddle = (page.AtomMostRight + page.AtomMostLeft) / 2.0;
            double ymiddle = (page.AtomMostBottom + page.AtomMostTop) / 2.0;
            // Example: with bounds 100..3300 by 0..900 on a 1600x900 canvas, the zoom is min(0.5,
            // 1) = 0.5, minus 0.001, so 0.499. A zero extent on one axis divides to infinity, and
            // the other axis then decides the zoom.
            double minzoom = Math.Min(ActualWidth / xfill, ActualHeight / yfill);
            // The small subtraction leaves a margin; the zoom is then clamped to 0.01..1, so
            // content is shrunk but never enlarged.
            minzoom -= 0.001;
            minzoom = minzoom < 0.01 ? 0.01 : minzoom;
            minzoom = minzoom > 1 ? 1 : minzoom;
            Matrix mym = Matrix.Identity;
            Point center = new Point(960, 540);
            // Example: a bounds middle of (300,300) gives a pan of (-660,-240), so the translation
            // by (660,240) moves the middle onto (960,540).
            Vector pan = new Point(xmiddle, ymiddle) - center;
            mym.Translate(-pan.X, -pan.Y);
            // Scaling about (960,540) after the translation keeps the content centred while
            // shrinking it.
            mym.ScaleAt(minzoom, minzoom, 960, 540);

            return mym;
        }
        /// <summary>
        /// Renders a thumbnail from a clone of the page, with class tool shapes replaced by cached
        /// images, then saves it at 320x180. It notifies upload once per page version unless
        /// isFirst is set.
        /// </summary>
        public void CreateThumbNow(SlidePage page, bool isFirst = false)
        {
            // Returns at once while a capture is running; the flag is set inside the dispatched
            // action and cleared in its finally block.
            if (isCreatingThumb)
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            if (!NeedUpdateThums || page == null)
            {
                Console.WriteLine("无需生成缩略图");
                return;
            }
            int index = CurFile.SlidePages.IndexOf(page);
            if (index < 0)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    isCreatingThumb = true;
                    // Working on a clone means the live page's atoms and matrix are not touched by
                    // the thumbnail render.
                    var page1 = page.CloneUsedByCreatThumb();
                    foreach (var atom in page.Atoms)
                    {
                        ClassToolSyncShape shape = atom.Shape as ClassToolSyncShape;
                        // Only class tool shapes with a valid location are turned into images; all
                        // other atoms stay as the clone holds them.
                        if (shape != null
                            && !double.IsNaN(shape.Location.X)
                            && !double.IsNaN(shape.Location.Y))
                        {
                            Com.Zenvelin.MateFiles.Shapes.Image image = null;
                            Boolean isContinue = false;
                            // tempSubjectThumbDic caches the image per atom id, together with the
                            // shape's string form. A matching string reuses the image, and a
                            // changed one drops the stale entry so the thumbnail is regenerated
                            // below.
                            if (tempSubjectThumbDic.ContainsKey(atom.Id))
                            {
                                if (shape.ToString() == tempSubjectThumbDic[atom.Id].Json)
                                {
                                    image = tempSubjectThumbDic[atom.Id].Image;
                                    isContinue = true;
                                }
                                else
                                {
                                    tempSubjectThumbDic.Remove(atom.Id);
                                }

                            }
                            else
                            {
                                var info = shape.Info.ToString();
                                // When this id has no cached image, another atom with the same
                                // Info string may have one; its image is cloned under this id so
                                // the tool is not rendered again.
                                var tempInfo = tempSubjectInfoDic.Where(q => q.Value == info).Select(q => q.Key).FirstOrDefault();
                                if (tempInfo != null && tempSubjectThumbDic.ContainsKey(tempInfo))
                                {
                                    tempSubjectThumbDic.Add(atom.Id,
                                        new SubjectToolTempThumbClass() { Image = tempSubjectThumbDic[tempInfo].Image.Clone() as MateFiles.Shapes.Image, Json = shape.ToString() });

                                    image = tempSubjectThumbDic[atom.Id].Image;
                                    isContinue = true;
                                }
                                else
                                {
                                    // No match was found, so this atom's Info is recorded and
                                    // later atoms with the same Info can reuse its thumbnail.
                                    tempSubjectInfoDic[atom.Id] = info;
                                }
                            }
                            // A fresh image comes from the tool's own thumbnail file. When no file
                            // exists, the atom is left out of the thumbnail.
                            if (image == null || !isContinue)
                            {
                                var fileName = (atom as ClassToolBase)?.CreateThumbnail();
                                if (!File.Exists(fileName))
                                {
                                    continue;
                                }
                                image = CreateImage(fileName);
                            }
                            if (image != null)
                            {
                                // The Add cannot collide: a stale entry was removed above, and the
                                // info-match branch only runs when the id was absent.
                                if (!isContinue)
                                {
                                    tempSubjectThumbDic.Add(atom.Id,
                                        new SubjectToolTempThumbClass() { Image = image, Json = shape.ToString() });
                                }

                                // The cached Image instance itself is positioned and inserted, so
                                // its Location, Rotate, ScaleMatrix and size are overwritten on
                                // each capture to match the current atom.
                                image.Location = atom.Location;
                                image.Rotate = atom.Rotate;
                                image.ScaleMatrix = atom.ScaleMatrix;
                                image.Width = shape.Width;
                                image.Height = shape.Height;

                                image.Dirty = false;
                                var index1 = page.IndexOf(atom);
                                var atom1 = new Com.Zenvelin.MateFiles.Pages.Atom() { Shape = image };
                                // The image goes into the clone at the atom's index in the
                                // original page, keeping its stacking position.
                                page1.InsertShape(atom1, index1);
                            }
                        }
                    }
                    page1.BgColor = page.BgColor;
                    // The fit-all matrix is computed for the clone, so it includes the substituted
                    // images.
                    page1.PagePara.Matrix = GetMostBigMatrix(page1);
                    page1.Render(true);
                    page1.Parent = thumbCanvas; //尝试加 parent
                    // Laid out at 1920x1080 and captured at 320x180, which matches the 960,540
                    // center used in GetMostBigMatrix.
                    var size = new Size(1920, 1080);
                    thumbCanvas.Measure(size);
                    thumbCanvas.Arrange(new Rect(new Point(0, 0), size));
                    thumbCanvas.UpdateLayout();

                    System.IO.MemoryStream ms =
                        ControlsTool.GetImageMsFromControl(thumbCanvas, 320, 180);
                    if (ms == null)
                    {
                        log.Error("ControlsTool.GetImageMsFromControl is null");
                        return;
                    }
                    var filePath = CloudHelper.Instances().SaveSliderThumbWithMemoryStream(ms, page1);
                    isSlideChanged = false;
                    // The live page and the clone both record the same saved path; isSlideChanged
                    // is also cleared here.
                    page.SnapThumbsFilePath = filePath;
                    page1.SnapThumbsFilePath = filePath;
                    // Clearing thumbCanvas releases the clone's elements so the next render starts
                    // empty.
                    thumbCanvas.Children.Clear();
                    // Adding 10 to PageVer limits the notification to once: PageVer 3 notifies and
                    // becomes 13, and later captures of that page skip it. A first capture
                    // (isFirst) never notifies or bumps the version.
                    if (page.PageVer < 10 && isFirst == false)
                    {
                        PageEventMsg pageEvent = new PageEventMsg((long)MsgType.FileUploadNotify, page, this, null) { PageIndex = index };
                        pageEvent.UpFiles.Add(page.Id, filePath);
                        EventCore.EventBus.GetInstance().AsycTriggerId(pageEvent);
                        page.PageVer += 10;
                    }

                }
                catch (Exception exx)
                {
                    log.Error("CreateThumbNow", exx);
                }
                finally
                {
                    // The guard flag is released even after an exception or after the early return
                    // when the capture stream is null.
                    isCreatingThumb = false;
                    GC.Collect();
                }
            }));
        }

    }
}
