/*
 * Keeps one shared set of selection adornments (a bound frame, a rotate handle and a rotate-centre
 * marker) and places them on a canvas around a selected geometry. Setting Owner moves the three
 * elements between canvases, and setting Target binds the geometry, with null hiding everything.
 * Show, the OnlyShow methods and Hide only switch opacity, hit testing and the rotating flag.
 * Positions change only in UpdateLayout, which reads the target's location, bound size and Matrix,
 * so it has to run again after any of these change.
 */
using RG.WPF.PlainGeometry.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Rect（矩形）9 dot grip
    /// </summary>
    public class SizeGrip
    {
        /// <summary>
        /// 静态实例
        /// </summary>
        private static SizeGrip instance = null;

        /// <summary>
        /// 所属画布
        /// </summary>
        private Canvas owner;

        /// <summary>
        /// 绑定目标
        /// </summary>
        private BasePlainGeometry target;

        /// <summary>
        /// Rect（矩形）9 dot grip
        /// </summary>
        public static SizeGrip Instance
        {
            // Created on first read; every later read returns that same object, so all callers
            // share one grip.
            get { return instance ?? (instance = new SizeGrip()); }
        }

        /// <summary>
        /// 边界绘制
        /// </summary>
        public SizeGripBound SizeGripBound { get; }

        /// <summary>
        /// 旋转手柄
        /// </summary>
        public SizeGripRotateHandler SizeGripRotateHandler { get; }

        /// <summary>
        /// 旋转中心点
        /// </summary>
        public SizeGripRotatePoint SizeGripRotatePoint { get; }

        /// <summary>
        /// 要素实际左上角位置
        /// </summary>
        public Point GeometryActualLocation { get; set; }

        /// <summary>
        /// 所属画布
        /// </summary>
        public Canvas Owner
        {
            get { return this.owner; }
            set
            {
                // Reassigning the same canvas does nothing, so the elements are never added twice
                // to one Children collection.
                if (!object.ReferenceEquals(this.owner, value))
                {
                    if (this.owner != null)
                    {
                        // The elements leave the old canvas before joining the new one, because a
                        // WPF element can have only one parent panel.
                        this.owner.Children.Remove(this.SizeGripBound);
                        this.owner.Children.Remove(this.SizeGripRotateHandler);
                        this.owner.Children.Remove(this.SizeGripRotatePoint);
                    }
                    this.owner = value;
                    if (this.owner != null)
                    {
                        this.owner.Children.Add(this.SizeGripBound);
                        this.owner.Children.Add(this.SizeGripRotateHandler);
                        this.owner.Children.Add(this.SizeGripRotatePoint);
                    }
                }
            }
        }

        /// <summary>
        /// 绑定目标
        /// </summary>
        public BasePlainGeometry Target
        {
            get { return this.target; }
            set
            {
                if (!object.ReferenceEquals(this.target, value))
                {
                    this.target = value;
                    // A new non-null target is neither shown nor laid out here; only null triggers
                    // a hide.
                    if (this.target == null)
                    {
                        this.Hide();
                    }
                }
            }
        }

        public bool IsLineSegment
        {
            // False when there is no target, so a null target counts as not a line.
            get { return this.Target != null && this.Target.Type == PlainGeometryType.Line; }
        }

        /// <summary>
        /// Applied in UpdateLayout to the target rectangle and the rotate centre; identity leaves
        /// both as they are.
        /// </summary>
        public Matrix Matrix { get; set; } = Matrix.Identity;

        /// <summary>
        /// Rect（矩形）9 dot grip
        /// </summary>
        public SizeGrip()
        {
            // The elements start transparent, but their hit testing stays at its default until
            // Show or Hide sets it.
            this.SizeGripBound = new SizeGripBound
            {
                Opacity = 0,
            };
            this.SizeGripRotatePoint = new SizeGripRotatePoint()
            {
                Opacity = 0
            };
            this.SizeGripRotateHandler = new SizeGripRotateHandler()
            {
                Opacity = 0
            };
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public void Show()
        {
            if (this.Target == null)
            {
                this.Hide();
                return;
            }
            // Line segments get no frame, so the bound is hidden and ignores the mouse.
            if (this.IsLineSegment)
            {
                this.SizeGripBound.Opacity = 0;
                this.SizeGripBound.IsHitTestVisible = false;
            }
            else
            {
                this.SizeGripBound.Opacity = 1;
                this.SizeGripBound.IsHitTestVisible = true;
            }

            this.SizeGripRotatePoint.Opacity = 1;
            this.SizeGripRotatePoint.IsHitTestVisible = true;

            this.SizeGripRotateHandler.Opacity = 1;
            this.SizeGripRotateHandler.IsHitTestVisible = true;

            // Clears rotate mode left by OnlyShowRotatePoint.
            this.SizeGripRotatePoint.IsRotating = false;
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public void OnlyShowRotate()
        {
            // Only opacity changes; hit testing and IsRotating keep whatever the previous call
            // set.
            this.SizeGripBound.Opacity = 0;

            this.SizeGripRotatePoint.Opacity = 1;
            this.SizeGripRotateHandler.Opacity = 1;
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public void OnlyShowRotatePoint()
        {
            this.SizeGripBound.Opacity = 0;

            this.SizeGripRotatePoint.Opacity = 1;

            this.SizeGripRotateHandler.Opacity = 0;

            // Only Show and Hide clear this flag again.
            this.SizeGripRotatePoint.IsRotating = true;
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public void OnlyShowBound()
        {
            this.SizeGripBound.Opacity = this.IsLineSegment ? 0 : 1;

            this.SizeGripRotatePoint.Opacity = 0;

            this.SizeGripRotateHandler.Opacity = 0;
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide()
        {
            this.SizeGripBound.Opacity = 0;

            this.SizeGripRotatePoint.Opacity = 0;

            this.SizeGripRotateHandler.Opacity = 0;

            // Turned off so the transparent elements don't catch mouse input.
            this.SizeGripBound.IsHitTestVisible = false;
            this.SizeGripRotatePoint.IsHitTestVisible = false;
            this.SizeGripRotateHandler.IsHitTestVisible = false;

            this.SizeGripRotatePoint.IsRotating = false;
        }

        public void UpdateLayout()
        {
            Console.WriteLine("UpdateLayout");
            if (this.Target == null)
                return;

            // With a non-identity matrix, TransformBounds returns the axis-aligned box of the
            // transformed rectangle, so a 100x50 rect rotated 90° becomes a 50x100 box.
            Rect targetRect = new Rect(this.Target.Location, this.Target.Bound.Size);
            var matrix = Matrix;
            var matrixTransform = new MatrixTransform(matrix);
            if (!matrix.IsIdentity)
            {
                targetRect = matrixTransform.TransformBounds(targetRect);
            }
            this.GeometryActualLocation = targetRect.Location;

            // A 42-unit margin on each side, so width and height grow by 84: a target at (10,20)
            // sized 100x50 gives a bound at (-32,-22) sized 184x134.
            this.SizeGripBound.Location = new Point(targetRect.Location.X - 42, targetRect.Location.Y - 42);
            this.SizeGripBound.Width = targetRect.Width + 84;
            this.SizeGripBound.Height = targetRect.Height + 84;

            // Unless the centre was moved by the user, it resets to the middle of the
            // untransformed rect: location (10,20), size 100x50 gives (60,45) and local (50,25).
            if (!this.Target.IsRotatePointChanged)
            {
                Point centerPt = new Point(Target.Location.X + Target.Bound.Width / 2, Target.Location.Y + Target.Bound.Height / 2);
                this.Target.RotateCenter = centerPt;
                this.Target.LocalRotateCenter = new Point(Target.Bound.Width / 2, Target.Bound.Height / 2);
            }
            // The centre is stored untransformed and mapped through Matrix only for display.
            this.SizeGripRotatePoint.Location = matrixTransform.Transform(this.Target.RotateCenter);

            if (this.Target is LineSegment line)
            {
                double centerX = this.SizeGripBound.Location.X + this.SizeGripBound.Width / 2;
                double centerY = this.SizeGripBound.Location.Y + this.SizeGripBound.Height / 2;

                // The handle's bottom edge sits at the bound's centre. ActualWidth and
                // ActualHeight are zero until the handle has been measured.
                this.SizeGripRotateHandler.Location = new Point(centerX - this.SizeGripRotateHandler.ActualWidth / 2, centerY - this.SizeGripRotateHandler.ActualHeight);

                Vector vector1 = line.Point2 - line.Point1;
                // Perpendicular to the line. The angle in degrees runs from straight up to this
                // vector: (0,0)->(10,0) gives rotate (0,-10) and 0°; (0,0)->(0,10) gives (10,0)
                // and 90°.
                Vector rotate = new Vector(vector1.Y, -vector1.X);

                double angle = Vector.AngleBetween(new Vector(0, -1), rotate);

                // RotateTransform without a centre turns about the handle's top-left corner.
                this.SizeGripRotateHandler.RenderTransform = new RotateTransform(angle);
            }
            else
            {
                // The handle sits centred just above the bound's top edge, and any rotation left
                // from a line target is cleared.
                this.SizeGripRotateHandler.Location = new Point(this.SizeGripBound.Location.X + this.SizeGripBound.Width / 2 - this.SizeGripRotateHandler.ActualWidth / 2, this.SizeGripBound.Location.Y - this.SizeGripRotateHandler.ActualHeight);
                this.SizeGripRotateHandler.RenderTransform = null;
            }
        }
    }
}
