/*
 * Represents a pen stroke as a shape holding stylus points, a separate list of base Points and a
 * list of erasers. Scale, and AddMatrix with isAdd, transform the base Points into new stylus
 * points, keeping each point's pressure and scaling the stored line width, while MoveTo shifts the
 * stylus points directly. OnRender fills the shape's Geometry with the pen's brush under
 * CurMatrix, the page transform and the style transform, and Dispose raises DisposedEvent before
 * the base cleanup.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.WhiteBoard.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    public class LineShape : Shape
    {

        public virtual StylusPointCollection StylusPoints { get; set; }

        public virtual List<EraserShape> Erasers { get; set; }

        public virtual List<Point> Points { get; set; }

        /// <summary>
        /// 当前角度
        /// </summary>
        public double CurrentAngle { get; set; }

        /// <summary>
        /// 基础角度
        /// </summary>
        public double BaseAngle { get; set; } = 999;

        public double AngleChanged { get; set; }

        public delegate void DisposedEventHandler();
        public event DisposedEventHandler DisposedEvent;
        public string ParentId { get; set; }
        public Matrix CurMatrix { get; set; }

        public LineShape()
        {

        }

        /// <summary>
        /// The union of the erasers' areas, empty with no erasers; a stroke subtracts it from its
        /// outline.
        /// </summary>
        protected Geometry EraserUnion()
        {
            Geometry union = Geometry.Empty;
            if (Erasers != null)
            {
                foreach (var item in Erasers)
                {
                    union = Geometry.Combine(union, item.GetGemoetry(), GeometryCombineMode.Union, null);
                }
            }
            return union;
        }

        /// <summary>
        /// 坐标平移
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public virtual void MoveTo(double offsetX, double offsetY)
        {
            if (offsetX == 0 && offsetY == 0.001)
            {
                return;
            }
            if (StylusPoints == null)
            {
                return;
            }
            var sps = new StylusPointCollection();
            //将线段点整体位移
            foreach (var sp in StylusPoints)
            {
                // A new collection is built, each point shifted and keeping its pressure, and then
                // assigned, so the collection held before is left unchanged.
                StylusPoint point = new StylusPoint(sp.X + offsetX, sp.Y + offsetY, sp.PressureFactor);
                sps.Add(point);
            }
            this.StylusPoints = sps;
        }

        public virtual void Scale(double scaleX, double scaleY, Point scaleCenter, Point rotateCenter, Vector vector = default(Vector), double angle = 0.0d)
        {
            // Rotation is applied by the change from CurrentAngle, rounded to five decimals, not
            // by the absolute angle: CurrentAngle 30 and angle 45 rotate by 15 degrees.
            double dlt = Math.Round(angle - CurrentAngle, 5);
            if (dlt == -999)
            {
                dlt = 0;//画笔首次拖动角度为-999
            }

            Matrix m3 = Matrix.Identity;
            // The matrix scales about scaleCenter, then translates by vector, then rotates about
            // rotateCenter, each step applied after the previous one.
            m3.ScaleAt(scaleX, scaleY, scaleCenter.X, scaleCenter.Y);
            m3.Translate(vector.X, vector.Y);
            if (Math.Abs(dlt) > 0)
            {
                m3.RotateAt(dlt, rotateCenter.X, rotateCenter.Y);
            }
            CurrentAngle = angle;
            this.TransPoints(scaleX, m3);

            AngleChanged = 0;
        }

        private void TransPoints(double scaleX, Matrix matrix)
        {
            var pts = new StylusPointCollection();
            var j = 0;
            // The width is multiplied into the stored style on every call and floored at 1: width
            // 4 with scaleX 0.2 gives 0.8, stored as 1.
            var lineWidth = AtomAttr.Line.Width * scaleX;
            if (lineWidth < 1)
            {
                lineWidth = 1;
            }
            AtomAttr.Line.Width = lineWidth;
            // Positions come from Points, not the current StylusPoints, which only supply the
            // pressure at the same index; a point that throws, for example with no pressure entry
            // at its index, is dropped.
            foreach (var p in Points)
            {
                try
                {
                    var point = matrix.Transform(new Point(p.X, p.Y));
                    var sp = new StylusPoint(point.X, point.Y, StylusPoints[j].PressureFactor);
                    j++;
                    pts.Add(sp);
                }
                catch (Exception)
                {
                }
            }
            this.StylusPoints = pts;
        }

        public virtual void AddMatrix(Matrix matrix, bool isAdd = false)
        {
            if (isAdd)
            {
                // The scale factor is the width of a unit square's transformed bounds: a scale of
                // 2 gives 2, a pure 45 degree rotation about 1.414.
                Rect curRect = new Rect(new Size(1, 1));
                var ss = new MatrixTransform(matrix);
                curRect = ss.TransformBounds(curRect);
                TransPoints(curRect.Width, matrix);
                return;
            }
            // Without isAdd the matrix is only stored and applied at render time as the outermost
            // transform.
            this.CurMatrix = matrix;
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            if (!Dirty) return;

            Dirty = false;
            // The style is cloned so a parent's overriding attributes do not change this stroke's
            // stored style.
            var atomAttr = AtomAttr.Clone();

            if (this.ParentDrawingAttr != null)
            {
                atomAttr = AtomAttribute.OverrideAttribute(ParentDrawingAttr, atomAttr);
            }

            Pen pen = atomAttr.GetPen();
            Transform rotateTransform = atomAttr.GetTransform();
            // A zero-thickness pen is drawn at 5, and 5 is also written into this stroke's own
            // style, not only the clone.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }
            drawingContext.PushTransform(new MatrixTransform(this.CurMatrix));
            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(rotateTransform);
            // The geometry is filled with the pen's brush and no outline, so only the geometry's
            // own area shows.
            drawingContext.DrawGeometry(pen.Brush, null, Geometry);
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }

        public override void Dispose()
        {
            DisposedEvent?.Invoke();
            base.Dispose();
        }


    }
}
