/*
 * Turns saved JSON into geometry save info and drives the card's runtime behaviour: rendering,
 * undo and redo, selection, placement and upload. The JSON is first passed through HandleJson to
 * turn a decimal "Type" value into an integer, then deserialized, and in some cases the stored
 * type is changed based on how many points it has. Init wires the wrapped geometry's events to the
 * card, so operating on a shape raises it above other items, finishing selects it, and any change
 * is synced through CloudAsync. Undo and Redo replay geometry operations, refresh the render
 * transform for transform-type steps, and upload the shape together with its index on the current
 * page.
 */
#region

using System.Windows;
using Com.Zenvelin.Utils;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using Com.Zenvelin.WhiteBoard.Msgs;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;
using Com.Zenvelin.MateFiles.Pages;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Extensions;

#endregion

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public partial class BasePlainGeometryCard : IPlainGeometryContainer
    {
        public static BasePlainSaveInfo GetSaveInfo(string json)
        {
            try
            {
                // HandleJson runs before deserialization so that a "Type" stored as a decimal such
                // as 2.0 can still bind to the enum.
                var saveInfo = JsonConvert.DeserializeObject<BasePlainSaveInfo>(HandleJson(json));
                switch (saveInfo.Type)
                {
                    case PlainGeometryType.Line:
                        // A Line stored with exactly two points is read back as a Segment. With a
                        // null list or any other count, the type stays Line.
                        if (saveInfo.Points?.Count == 2)
                        {
                            saveInfo.Type = PlainGeometryType.Segment;
                        }
                        break;
                    case PlainGeometryType.Triangle:
                        if(saveInfo.Points?.Count == 3)
                        {
                            var a = saveInfo.Points[0];
                            var b = saveInfo.Points[1];
                            var c = saveInfo.Points[2];
                            var v1 = (a - b);
                            var v2 = (a - c);
                            // Each vertex is tested in turn for a right angle. The absolute angle
                            // is rounded to the nearest whole degree, so 89.6 becomes 90 (a match)
                            // and 89.4 becomes 89 (no match). The type becomes Line only when none
                            // of the three vertices rounds to 90.
                            if ((int)(Math.Abs(Vector.AngleBetween(v1, v2)) +0.5) != 90)
                            {
                                v1 = (b - a);
                                v2 = (b - c);
                                if ((int)(Math.Abs(Vector.AngleBetween(v1, v2)) + 0.5) != 90)
                                {
                                    v1 = (c - a);
                                    v2 = (c - b);
                                    if ((int)(Math.Abs(Vector.AngleBetween(v1, v2)) + 0.5) != 90)
                                    {
                                        saveInfo.Type = PlainGeometryType.Line;
                                    }
                                }
                            }
                        }
                        break;
                    case PlainGeometryType.Circle:
                        // A Circle stored with three points is read back as a Triangle.
                        if (saveInfo.Points?.Count == 3)
                        {
                            saveInfo.Type = PlainGeometryType.Triangle;
                        }
                        break;
                }
                return saveInfo;
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
                Console.WriteLine(e);
                return null;
            }
            
        }

        public static BasePlainSaveInfo GetSaveInfo(string json,PlainGeometryType type)
        {
            try
            {
                // Only the listed geometry types are deserialized. Any other type value returns
                // null without reading the JSON.
                switch (type)
                {
                    case PlainGeometryType.Point:
                    case PlainGeometryType.Segment:
                    case PlainGeometryType.Line:
                    case PlainGeometryType.Ray:
                    case PlainGeometryType.Arc:
                    case PlainGeometryType.Triangle:
                    case PlainGeometryType.Rectangle:
                    case PlainGeometryType.Circle:
                    case PlainGeometryType.Polygon:
                        return JsonConvert.DeserializeObject<BasePlainSaveInfo>(HandleJson(json));
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// 矫正类型被记为小数点问题
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string HandleJson(string json)
        {
            //Type 
            var separater = "\"Type\":";
            // Only the first "Type": key is rewritten. Example: {"Type":2.0,"Points":[...]} splits
            // into "{", then "2.0" up to the next comma, then the rest, and is rebuilt as
            // {"Type":2,"Points":[...]}.
            var index = json.IndexOf(separater);
            var json1 = json.Substring(0, index);
            var json2 = json.Substring(index + separater.Length);
            var index2 = json2.IndexOf(",");
            var json3 = json2.Substring(index2);
            // The invariant culture keeps "." as the decimal separator whatever the machine locale
            // is. The cast below truncates, so 2.9 would become 2.
            double i = double.Parse(json2.Substring(0, index2), CultureInfo.InvariantCulture);
            json = json1 + separater + ((int)i).ToString() + json3;
            return json;
        }

        public void InvalidateVisual()
        {
            // This hides the base method rather than overriding it. Update runs only when the call
            // is made through this card type.
            Update();
            base.InvalidateVisual();
        }

        public void Update()
        {
            // The transform is rebuilt only while the card is marked Dirty and has page
            // parameters. Otherwise the existing RenderTransform is kept.
            if(PagePara != null && Dirty)
            {
                var matrix = ScaleMatrix;
                matrix.Append(PagePara.Matrix);
                if(!matrix.IsIdentity)
                {
                    // When the combined scale-and-page matrix is not identity, it is wrapped
                    // between a shift by the card's top-left and a shift back. Local points are
                    // transformed as if placed at that page position, then expressed again
                    // relative to the card's canvas position.
                    var p = Bound.TopLeft;
                    matrix.TranslatePrepend(p.X, p.Y);
                    matrix.Translate(-p.X, -p.Y);
                }
                RenderTransform = new MatrixTransform(matrix);
            }
        }

        public void Undo()
        {
            geometry.Undo(o =>
            {
                // Move, rotate, scale and transform steps change placement, so the render
                // transform and the selection frame are refreshed. Every replayed step, including
                // these, is then uploaded.
                switch (o.Type)
                {
                    case OperationType.Move:
                    case OperationType.Rotate:
                    case OperationType.Scale:
                    case OperationType.Trans:
                        InvalidateVisual();
                        Owner.RefleshSeletion();
                        break;
                }
                Upload(Owner.CurPage.IndexOf(this));
            });
        }
        public void Redo()
        {
            geometry.Redo(o =>
            {
                switch (o.Type)
                {
                    case OperationType.Move:
                    case OperationType.Rotate:
                    case OperationType.Scale:
                    case OperationType.Trans:
                        InvalidateVisual();
                        Owner.RefleshSeletion();
                        break;
                }
                Upload(Owner.CurPage.IndexOf(this));
            });
        }

        public void SetDefault()
        {
            geometry.HidePoints();
        }

        public void Restore()
        {
            if (IsSelected)
            {
                // The handles are shown again only for a selected card. SetDefault hides them
                // unconditionally.
                geometry.ShowPoints();
            }
        }

        private void Init(IBasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter)
        {
            this.geometry = geometry;
            control = geometry as Control;
            Owner = owner;
            Content = control;
            ClassToolControl = control;
            PagePara = parameter;
            if (Owner != null)
            {
                SizeGrip.Instance.Owner = Owner.ToolCanvas;
            }
            // When the user starts operating on the shape, the card is lifted to z-index 10 and
            // the canvas selection is cleared. Once the operation ends, the card selects itself
            // without syncing.
            geometry.OnOperating += (sender, e) =>
            {
                SetValue(Panel.ZIndexProperty, 10);
                Owner.CleanSelect();
            };
            geometry.OnOperated += (sender, e) =>
            {
                Select(false,true);
            };
            geometry.AdjustLocationAction = p =>
            {
                // In ActualSize mode the offset is divided by the page scale before it is applied,
                // and the geometry is translated around its own centre. In other modes the offset
                // moves only Location.
                if(geometry.Mode == PlainGeometryMode.ActualSize)
                {
                    p = new Point(p.X / PagePara.Scal.Height, p.Y / PagePara.Scal.Width);
                    Location = new Point(Location.X + p.X, Location.Y + p.Y);
                    Translate((Vector)p, 1, Bound.Center(), Bound.Center(), 5, Rotate);
                }
                else
                {
                    Location = new Point(Location.X + p.X, Location.Y + p.Y);
                }
                InvalidateVisual();
            };
            // Every geometry modification is pushed through CloudAsync with all three flags set to
            // true.
            geometry.OnModified = () => { CloudAsync(control, true,true,true); };
            this.Loaded += BasePlainGeometryCard_Loaded;
        }

        private void Select(bool needToSync = true,bool isInnerOperating = true)
        {
            // Callers reacting to a completed operation or a load pass false, so the card is
            // selected without a sync.
            if (needToSync)
            {
                CloudAsync(control, true,isInnerOperating, true);
            }
            Owner.SelectAtom = this;
            Owner.RefleshSeletion();
        }

        private void SetCenter()
        {
            Point p;
            if(geometry.Type == PlainGeometryType.Segment)
            {
                // The random spot is sized from the card's on-screen size, using the page matrix's
                // diagonal scale. Segments pass an extra 0.1 argument that other types do not.
                p = Owner.GetRandomLocation(ActualWidth * PagePara.Matrix.M11, ActualHeight * PagePara.Matrix.M22, 0.05f,0.1f);
            }
            else
            {
                p = Owner.GetRandomLocation(ActualWidth * PagePara.Matrix.M11, ActualHeight * PagePara.Matrix.M22, 0.05f);
            }
            // GetRandomLocation yields a screen position, so it is mapped back through the inverse
            // page matrix into the page coordinates that Location uses.
            p = PagePara.MatrixInvert.Transform(p);
            Location = p;
            SizeGrip.Instance.UpdateLayout();
            UpdateLocation();
        }

        private void Upload(int shapeIndex)
        {
            // The file is saved before the event is raised, so the upload carries the current
            // state.
            SaveFile(control);
            var data = new ShapeEventData(113, this, owner, null)
            {
                ShapeIndex = shapeIndex,PageId = Owner.CurPage.Id
            };
            EventBus.GetInstance().AsycTriggerId(data);
        }

        private void BasePlainGeometryCard_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself first, so centering and auto-selection happen only on the
            // first load, even if the card is reloaded later.
            Loaded -= BasePlainGeometryCard_Loaded;
            if (isDefaultCreate)
            {
                SetCenter();
                InvalidateVisual();
            }
            if (isNeedSelected)
            {
                Select(false, false);
            }
        }
    }
}
