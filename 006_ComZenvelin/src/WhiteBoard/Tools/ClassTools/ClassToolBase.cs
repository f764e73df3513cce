/*
 * Defines the base control for whiteboard class tools and the shape object that serializes them. A
 * tool keeps a list of LineShape atoms that fall inside its OutLine. CheckUnion and AddAtom add
 * them to the list, Translate carries them along when the tool is moved, scaled or rotated, and
 * RemoveAllUnionAtom takes them off the canvas. Update combines ScaleMatrix with the page matrix
 * into the RenderTransform while Dirty is set. CloudAsync later renders the tool to a PNG through
 * SaveFile and reports the change through Owner.UpdateAtom. ClassToolSyncShape is the serialized
 * form, and it reads size, location, info and union ids from the tool attached to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RG.WPF.SolidGeometry.Constans;
using System.IO;
using System.Reflection;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Base UI element for class tools. Many members are virtual defaults (false, null, -1 or empty
    /// bodies), so a derived card overrides only what it needs. Union-atom handling, transform
    /// refresh and image export are shared here.
    /// </summary>
    public class ClassToolBase : UserControl, IClassTool, ICommentsFollow, IAtom
    {
        /// <summary>
        /// 周期云同步
        /// </summary>
        public bool IsCloudAsync = false;

        /// <summary>
        /// Serialized as "type" with the fixed value "subject" for every class tool, while
        /// SecondType carries the concrete kind as an enum name through StringEnumConverter.
        /// </summary>
        [JsonProperty("type")]
        public string Name => "subject";

        [JsonProperty("secondType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ShapeType SecondType { get; set; }

        /// <summary>
        /// Live atoms joined to this tool. AddAtom stores only LineShape atoms, and each one drops
        /// out of the list when its line is disposed outside RemoveAllUnionAtom.
        /// </summary>
        public List<IAtom> UnionAtoms { get; set; } = new List<IAtom>();

        private List<string> unionAtom;

        /// <summary>
        /// Serialized list of union ids. While UnionAtoms has entries, the getter rebuilds it from
        /// their Id values. When UnionAtoms is empty, it returns whatever was last assigned, for
        /// example ids set by deserialization.
        /// </summary>
        [JsonProperty("unionAtoms")]
        public List<string> UnionAtom
        {
            set => unionAtom = value;
            get
            {
                if (UnionAtoms.Count > 0)
                {
                    unionAtom = UnionAtoms.Select(p => p.Id).ToList();
                }
                return unionAtom;
            }
        }

        public virtual ClassToolEditMode ClassToolEditMode { get; set; }

        public virtual RectangleGeometry OutLine { get; set; }

        public bool IsDisposing { get; set; }

        public virtual WhiteBoardCanvas Owner { get; set; }
        public FrameworkElement ClassToolControl { get; set; }

        public int EditType { get; set; }

        public virtual object Info { get; set; }

        public virtual PageParameter PagePara { get; set; }

        public virtual Transform PageTransform { get; set; }

        public virtual bool IsFirstDraw { get; set; }

        public virtual AtomAttribute AtomAttr { get; set; }

        [JsonProperty("data")]
        public virtual Shape Shape { get; set; }

        public virtual MenuType MenuType { get; set; }

        [JsonProperty("shapeId")]
        public virtual string Id { get; set; }

        [JsonProperty("location")]
        public virtual Point Location { get; set; }

        public virtual Rect Bound { get; set; }

        public Dictionary<string, string> UpFiles { get; set; }

        public virtual Thickness MarginBound => new Thickness(0);

        public virtual bool IsSelected { get; set; }

        public virtual bool Dirty { get; set; }

        public virtual Matrix ScaleMatrix { get; set; }

        public virtual bool Resizable { get; set; }

        public virtual bool KeepScale { get; set; }

        public virtual bool CanRotate { get; set; }

        public virtual bool CanTransPoint { get; set; }

        [JsonProperty("rotate")]
        public virtual double Rotate { get; set; }

        [JsonProperty("width")]
        public virtual double RealWidth { get; set; }

        [JsonProperty("height")]
        public virtual double RealHeight { get; set; }

        /// <summary>
        /// Explicit IAtom implementation that forwards to the control's own Visibility, so hiding
        /// the atom hides the element.
        /// </summary>
        Visibility IAtom.Visibility
        {
            get => Visibility;
            set => Visibility = value;
        }

        /// <summary>
        /// Declared without override, so it takes the place of UIElement.InvalidateVisual only when
        /// called through this type or IAtom. It runs Update to refresh the RenderTransform instead
        /// of calling the base.
        /// </summary>
        public void InvalidateVisual()
        {
            Update();
        }


        /// <summary>
        /// Does nothing unless PagePara is set and Dirty is true. Dirty is not cleared here, so
        /// later calls recompute the same matrix.
        /// </summary>
        public void Update()
        {
            if (PagePara != null)
            {
                if (Dirty)
                {
                    // Matrix is a struct, so appending to this copy leaves ScaleMatrix unchanged.
                    // The tool's own scale applies first, then the page transform.
                    var matrix = ScaleMatrix;
                    matrix.Append(PagePara.Matrix);
                    // A non-identity result is wrapped by a +TopLeft translation that applies
                    // first and a −TopLeft translation that applies last. Example: a scale of 2
                    // with TopLeft (10,10) sends (0,0) to (10,10), then to (20,20), then back to
                    // (10,10).
                    if (!matrix.IsIdentity)
                    {
                        var p = Bound.TopLeft;
                        matrix.TranslatePrepend(p.X, p.Y);
                        matrix.Translate(-p.X, -p.Y);
                    }
                    // A new MatrixTransform is assigned only when the value has changed, so no new
                    // transform object is created on each call.
                    if (RenderTransform.Value != matrix)
                    {
                        this.RenderTransform = new MatrixTransform(matrix);
                    }
                }
            }
        }

        public virtual void CloudAsync(FrameworkElement control, bool update = false, bool isInnerOperation = false, bool pushUndoList = true)
        {
            // Queued at ContextIdle priority, so it runs after pending layout and rendering, and
            // the control's ActualWidth and ActualHeight are current when the snapshot is taken.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Only tools whose Shape is a ClassToolSyncShape and that have an Owner canvas
                // report changes. Other tools are skipped without notice.
                if (Shape is ClassToolSyncShape && Owner != null)
                {
                    // A new PNG is rendered only for update calls outside PPT mode. Otherwise the
                    // atom is reported with its existing image fields.
                    if (update && Constants.IsPPT == false)
                    {
                        SaveFile(control);
                    }
                    Owner.UpdateAtom(this, ActionType.update, null, isInnerOperation, pushUndoList);
                }
            }));
        }

        /// <summary>
        /// Parameterless hook for subclasses that does nothing here. The overload that takes a
        /// FrameworkElement does the rendering.
        /// </summary>
        public virtual void SaveFile()
        {
        }

        /// <summary>
        /// Renders ClassToolControl into a PNG under the temp thumbs folder and returns its path.
        /// It returns an empty string when there is no control or when any step throws.
        /// </summary>
        public virtual string CreateThumbnail()
        {
            if (ClassToolControl == null)
            {
                return "";
            }
            // Each call gets a new GUID, so each thumbnail has its own file, and the delete below
            // matters only on a name collision.
            var name = Guid.NewGuid() + ".png";
            var tempPath = Path.Combine(FileConstants.TempFolder, "thumbs", name);
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
            try
            {
                var thumbsPath = Path.GetDirectoryName(tempPath);
                FileUtil.CreateDirectory(thumbsPath);
                // The bitmap size is ActualWidth and ActualHeight truncated to int at 96 DPI,
                // which is one pixel per device-independent unit. A 120.7×80.2 control gives a
                // 120×80 bitmap.
                RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)ClassToolControl.ActualWidth,
                    (int)ClassToolControl.ActualHeight, 96, 96, PixelFormats.Default);
                renderTarget.Render(ClassToolControl);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                using (Stream stream = File.Open(tempPath,
                 FileMode.OpenOrCreate))
                {
                    pngEncoder.Save(stream);
                }
                FileUtil.SetAccessRule(thumbsPath);
            }
            catch (Exception)
            {
                if (!File.Exists(tempPath))
                {
                    FileUtil.DeleteFile(tempPath);
                }
                return "";
            }
            return tempPath;
        }

        /// <summary>
        /// Renders control into a new image file for the sync shape. Each call picks a new GUID as
        /// Href, so the file name changes every time. UpFiles is reset to that single Href → local
        /// path pair.
        /// </summary>
        public virtual void SaveFile(FrameworkElement control)
        {
            ClassToolSyncShape shape = Shape as ClassToolSyncShape;
            GeometryMode temp = 0;
            // Returns before touching UpFiles when Shape is not a ClassToolSyncShape or control is
            // null.
            if (shape == null || control == null)
                return;
            if (UpFiles == null)
            {
                UpFiles = new Dictionary<string, string>();
            }
            UpFiles.Clear();
            // Geometry cards are put into a neutral state before rendering. A solid card in
            // Stretch mode switches to Default, and a plain card is reset with SetDefault. The
            // finally block restores them, even after the early return from the catch.
            if (this is BaseSolidGeometryCard)
            {
                temp = (this as BaseSolidGeometryCard).Mode;
                if (temp == GeometryMode.Stretch)
                {
                    (this as BaseSolidGeometryCard).SetMode_Default();
                }
            }
            else if (this is BasePlainGeometryCard)
            {
                (this as BasePlainGeometryCard).SetDefault();
            }
            shape.Href = Guid.NewGuid().ToString();
            // The image name is derived from the new Href, e.g. Href "abc…" gives "abc….png" under
            // the temp images folder.
            var bakFile = shape.BakFile = shape.Href + ".png";
            // Clearing the stored MD5 makes the FileMd5 getter hash the new file on its next read.
            shape.FileMd5 = "";
            var file = Path.Combine(FileConstants.TempFolder, "images", bakFile);
            UpFiles.Add(shape.Href, file);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            try
            {
                var imagePath = Path.GetDirectoryName(file);
                FileUtil.CreateDirectory(imagePath);
                RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                    (int)control.ActualWidth,
                    (int)control.ActualHeight,
                    96, 96, PixelFormats.Default);
                renderTarget.Render(control);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                using (Stream stream = File.Open(file,
                 FileMode.OpenOrCreate))
                {
                    pngEncoder.Save(stream);
                }
                FileUtil.SetAccessRule(imagePath);
            }
            catch (Exception)
            {
                if (!File.Exists(file))
                {
                    FileUtil.DeleteFile(file);
                }
                return;
            }
            finally
            {
                if (this is BaseSolidGeometryCard)
                {
                    // Reapplies the mode captured before rendering. temp starts as 0 and is read
                    // only for solid cards. A card that was already in Default mode just gets
                    // SetMode_Default again.
                    switch (temp)
                    {
                        case GeometryMode.Default:
                            (this as BaseSolidGeometryCard).SetMode_Default();
                            break;
                        case GeometryMode.Stretch:
                            (this as BaseSolidGeometryCard).SetMode_Stretch();
                            break;
                        case GeometryMode.Rotate:
                            (this as BaseSolidGeometryCard).SetMode_Rotate();
                            break;
                        case GeometryMode.Fill:
                            (this as BaseSolidGeometryCard).SetMode_Fill();
                            break;
                        case GeometryMode.Expand:
                            (this as BaseSolidGeometryCard).SetMode_Expand();
                            break;
                    }
                }
                else if (this is BasePlainGeometryCard)
                {
                    (this as BasePlainGeometryCard).Restore();
                }
            }
        }


        /// <summary>
        /// Carries every LineShape union atom along with an edit of the tool, and index selects the
        /// edit. For 6 it returns at once after recording EditType. For 9 it scales and rotates
        /// about the given centres without moving, for 11 it also shifts by vector, and for 5 it
        /// moves by vector. Other values leave the geometry as it is but still mark the atom dirty
        /// and refresh it.
        /// </summary>
        public virtual void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index, double angle = 0)
        {
            try
            {
                EditType = index;
                if (index == 6)
                {
                    return;
                }
                foreach (var atom in UnionAtoms)
                {
                    if (atom.Shape is LineShape lineShape)
                    {
                        // Rotation is measured from the line's BaseAngle and rounded to five
                        // decimals, so tiny leftovers count as zero. Example: angle 30.000001 with
                        // BaseAngle 30 gives 0, so with scale 1 an index-9 edit becomes a move.
                        var rotateA = Math.Round(angle - lineShape.BaseAngle, 5);
                        // With no scale and no rotation the edit becomes a plain move. This applies
                        // to the current stroke only.
                        var strokeIndex = index;
                        if (scale == 1 && rotateA == 0)
                        {
                            strokeIndex = 5;
                        }
                        switch (strokeIndex)
                        {
                            case 9:
                                lineShape.Scale(scale, scale, scaleCenter, rotateCenter, new Vector(), rotateA);
                                break;
                            case 11:
                                lineShape.Scale(scale, scale, scaleCenter, rotateCenter, vector, rotateA);
                                break;
                            case 5:
                                lineShape.MoveTo(vector.X, vector.Y);
                                break;
                            default:
                                break;
                        }
                        // Every line atom is marked dirty and has its geometry rebuilt, whichever
                        // branch ran.
                        atom.Dirty = true;
                        lineShape.UpdateGeometry();
                        atom.InvalidateVisual();
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception ends the whole loop and only its stack trace is logged. Atoms
                // handled before it keep their changes.
                LogUtil.Log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes each LineShape union atom from the owning canvas. UnionAtoms itself is not
        /// cleared.
        /// </summary>
        public virtual void RemoveAllUnionAtom()
        {
            //移除
            if (Owner != null)
            {
                if (UnionAtoms?.Count > 0)
                {
                    foreach (var atom in UnionAtoms)
                    {
                        if (atom.Shape is LineShape lineShape)
                        {
                            // IsDisposing is raised around the removal so that if the line's
                            // DisposedEvent fires, the handler from AddAtom does not remove the
                            // atom from UnionAtoms while this loop iterates it.
                            lineShape.IsDisposing = true;
                            Owner.RemoveIAtom(atom);
                            lineShape.IsDisposing = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins a LineShape atom whose geometry touches OutLine. With OutLine null, detail is null
        /// and the result is false. Any detail other than Empty counts, NotCalculated included. An
        /// atom that is already joined returns true without being added twice.
        /// </summary>
        public virtual bool CheckUnion(IAtom atom)
        {
            var result = false;
            if (atom.Shape is LineShape lineShape)
            {
                var detail = OutLine?.FillContainsWithDetail(lineShape.Geometry);
                if (detail.HasValue && detail != IntersectionDetail.Empty)
                {
                    if (UnionAtoms.Find(p => p.Id == atom.Id) == null)
                    {
                        AddAtom(atom);
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// add a atom.
        /// </summary>
        /// <param name="atom"></param>
        public virtual bool AddAtom(IAtom atom)
        {
            try
            {
                var tepShape = atom.Shape;
                // Only LineShape atoms are stored, but other atoms still return true. This method
                // does not check for duplicates, and CheckUnion does that before calling it.
                if (tepShape is LineShape line)
                {
                    UnionAtoms.Add(atom);
                    // When the line is disposed on its own, its atom is removed from UnionAtoms.
                    line.DisposedEvent += delegate
                    {
                        if (!line.IsDisposing)
                        {
                            UnionAtoms.Remove(atom);
                        }
                    };
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("ClassToolBase AddAtom", ex);
            }
            return false;
        }
        /// <summary>
        /// Default no-op implementations: ChangeColor and EqualAtom report false, Clone returns
        /// null, HitShape returns -1 for no hit, and MoveTo, Dispose, UpdateData and SizeChangeEnd
        /// do nothing unless overridden.
        /// </summary>
        public virtual bool ChangeColor(Color color)
        {
            return false;
        }
        public virtual bool EqualAtom(IAtom atom)
        {
            return false;
        }
        public virtual IBaseAtom Clone()
        {
            return null;
        }
        public virtual int HitShape(Point point)
        {
            return -1;
        }
        public virtual void MoveTo(Rect newRect, int index = 0)
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {

        }

        public virtual void SizeChangeEnd()
        {

        }
    }


    /// <summary>
    /// Serializable shape that stands for a class tool on a page. Size, location, info and union
    /// ids are read from the attached tool on each access. url, bakFile and md5 describe the
    /// rendered image file.
    /// </summary>
    public class ClassToolSyncShape : Shape
    {
        private string href;
        private string bakFile;
        private string fileMd5 = "";
        private ShapeType name;

        private ClassToolBase classTool;

        /// <summary>
        /// Logger keyed to the declaring type, resolved through reflection once per instance.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override ShapeType Name => name;

        public override bool KeepScale => true;

        public override bool Resizable => false;
        /// <summary>
        /// Height, Width and Location use classTool without a null check, so they need a tool
        /// attached through the two-argument constructor or SetClassToolBase. Info and UnionAtom
        /// return null when none is attached.
        /// </summary>
        [JsonProperty("height")]
        public override double Height => classTool.RealHeight;
        [JsonProperty("width")]
        public override double Width => classTool.RealWidth;
        [JsonProperty("location")]
        public override Point Location => classTool.Location;

        [JsonProperty("url")]
        public string Href
        {
            get => href;
            set
            {
                if (href != value)
                {
                    href = value;
                }
            }
        }
        [JsonProperty("bakFile")]
        public string BakFile
        {
            get
            {
                if (string.IsNullOrEmpty(bakFile))
                {
                    // When no name has been set, it falls back to the hash code, e.g.
                    // "12345678.png", and keeps that name for later reads.
                    bakFile = GetHashCode() + ".png";
                }
                return bakFile;
            }
            set
            {
                if (bakFile != value)
                {
                    bakFile = value;
                }
            }
        }

        [JsonProperty("md5")]
        public string FileMd5
        {
            get
            {
                // Computed lazily from the image in the temp images folder. If that file does not
                // exist yet, the value stays empty and the next read tries again.
                if (string.IsNullOrEmpty(fileMd5))
                {
                    var tempPath = Path.Combine(FileConstants.TempFolder, "images", BakFile);
                    if (File.Exists(tempPath))
                    {
                        fileMd5 = FileUtil.GetFileMD5(tempPath);
                    }
                }
                return fileMd5;
            }
            set => fileMd5 = value;
        }

        [JsonProperty("info")]
        public object Info
        {
            get
            {
                return classTool?.Info;
            }
        }

        public override List<string> UnionAtom
        {
            get
            {
                return classTool?.UnionAtoms.Select(p => p.Id).ToList();
            }
        }

        public ClassToolSyncShape() : base()
        {
        }

        public ClassToolSyncShape(ShapeType name, ClassToolBase classTool)
        {
            this.name = name;
            this.classTool = classTool;
        }

        /// <summary>
        /// Returns this same instance rather than a copy, so a clone shares all state with the
        /// original.
        /// </summary>
        public override Shape Clone()
        {
            return this;
        }

        /// <summary>
        /// Renders the tool's CharacterControl into BakFile under the temp images folder. Only a
        /// HanziCard tool can be rendered here; for other tools the cast yields null and the error
        /// is logged.
        /// </summary>
        public void SaveFile()
        {
            var tempPath = Path.Combine(FileConstants.TempFolder, "images", BakFile);
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
            try
            {
                var imagePath = Path.GetDirectoryName(tempPath);
                FileUtil.CreateDirectory(imagePath);
                // The cast gives null when the tool is not a HanziCard, and the exception that
                // follows is caught and logged below.
                var card = classTool as HanziCard;
                RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                   (int)card.CharacterControl.ActualWidth, (int)card.CharacterControl.ActualHeight,
                   96, 96, PixelFormats.Default);
                renderTarget.Render(card.CharacterControl);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                using (Stream stream = File.Open(tempPath,
                FileMode.OpenOrCreate))
                {
                    pngEncoder.Save(stream);
                }
                FileUtil.SetAccessRule(imagePath);
            }
            catch (Exception ex)
            {
                log.Error("Image SaveFile", ex);
                if (!File.Exists(tempPath))
                {
                    FileUtil.DeleteFile(tempPath);
                }
            }
        }

        /// <summary>
        /// Attaches the shape to a tool after construction, e.g. for instances made with the
        /// parameterless constructor.
        /// </summary>
        public void SetClassToolBase(ShapeType name, ClassToolBase classTool)
        {
            this.name = name;
            this.classTool = classTool;
        }
    }
}
