/*
 * Handles pointer press and release on the 3D faces of a solid and converts points and vectors
 * between a visual's local space and world space. A release paints the face and records the fill
 * by appending it to the geometry's Steps list. MoveAction previews a brush by changing only
 * MainBrush, while UpAction commits it to both DefaultFill and MainBrush. Both act only on
 * BaseVisual3D objects whose DownFunc returns true.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class Visual3DUtil
    {
        /// <summary>
        /// 更新显示状态.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="visibility"></param>
        public static void UpdateVisible(this IEnumerable<Visual3D> collection, Visibility visibility)
        {
            foreach (var item in collection)
            {
                // Items that are not UIElement3D have no Visibility property and are left
                // unchanged.
                if (item is UIElement3D element3D)
                {
                    element3D.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// 处理按下时Visusl3D事件.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="brush"></param>
        /// <param name="move"></param>
        /// <param name="newBrush"></param>
        /// <returns></returns>
        public static bool MoveAction(object obj, Brush brush, bool move, out Brush newBrush)
        {
            BaseVisual3D? visual3D = obj as BaseVisual3D;
            if (visual3D != null)
            {
                if (visual3D.DownFunc?.Invoke(obj) ?? false)
                {
                    // While moving, a non-default brush is shown at 0.9 opacity as a preview and a
                    // default brush is shown as it is. When not moving, the face goes back to its
                    // DefaultFill.
                    newBrush = move ? (BrushUtil.IsNotDefaultBrush(brush) ? BrushUtil.GetBrushInOpacity(brush, 0.9f) : brush) : visual3D.DefaultFill;
                    visual3D.MainBrush = newBrush;
                    return true;
                }
            }

            // newBrush is null whenever the object is not a BaseVisual3D or DownFunc refuses it.
            newBrush = null;
            return false;
        }

        /// <summary>
        /// 处理弹起时Visusl3D事件.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="brush"></param>
        /// <param name="geometry"></param>
        /// <param name="onBrushChanged"></param>
        /// <returns></returns>
        public static bool UpAction(object obj, Brush brush, Action<Brush, Brush> onBrushChanged, bool isExpand, IBaseGeometry geometry)
        {
            BaseVisual3D? visual3D = obj as BaseVisual3D;
            if (visual3D != null)
            {
                if (visual3D.DownFunc?.Invoke(obj) ?? false)
                {
                    // Old is read from DefaultFill before it is overwritten below, so the recorded
                    // step and the callback both see the previous fill.
                    Operation operation = new()
                    {
                        Type = OperationType.Fill,
                        Fill = new Recode<Brush>()
                        {
                            Name = visual3D.Name,
                            Old = visual3D.DefaultFill,
                            New = brush
                        }
                    };
                    if (isExpand)
                    {
                        // When unfolded, the same unfold snapshot is stored as both OldInfo and
                        // NewInfo, so the step holds one view for both sides.
                        operation.OldInfo = operation.NewInfo = geometry.GetViewPortUnfold();
                    }
                    onBrushChanged?.Invoke(visual3D.DefaultFill, brush);
                    geometry.Steps.Add(operation);
                    // Committing sets DefaultFill as well as MainBrush, so a later MoveAction with
                    // move false restores this new brush.
                    visual3D.DefaultFill = visual3D.MainBrush = brush;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 处理弹起时视图中的所有Visusl3D事件.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="brush"></param>
        /// <param name="geometry"></param>
        /// <param name="onBrushChanged"></param>
        /// <returns></returns>
        public static bool UpAction(object obj, Brush brush, Action<Brush, Brush> onBrushChanged, bool isExpand, IBaseGeometry geometry, ObservableCollection<Visual3D> collection)
        {
            // Delegates to the five-argument overload and returns its result.
            if (UpAction(obj, brush, onBrushChanged, isExpand, geometry))
            {
                return true;
            };
            return false;
        }


        /// <summary>
        /// 将Visual3D对象中的一个点转换到世界坐标.
        /// </summary>
        /// <param name="visual3D"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point3D ToWorld(this Visual3D visual3D, Point3D point)
        {
            // Example: with a GetTransform matrix that translates by (5,0,0), the point (1,1,1)
            // maps to (6,1,1).
            var trans = new MatrixTransform3D(visual3D.GetTransform());
            return trans.Transform(point);
        }

        /// <summary>
        /// 将Visual3D对象中的一个点转换到世界坐标.
        /// </summary>
        /// <param name="visual3D"></param>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3D ToWorld(this Visual3D visual3D, Vector3D vector)
        {
            // Vectors ignore the matrix's translation, so under that same (5,0,0) translation
            // (1,1,1) stays (1,1,1); rotation and scale still apply.
            var trans = new MatrixTransform3D(visual3D.GetTransform());
            return trans.Transform(vector);
        }

        /// <summary>
        /// 将世界坐标中的点转换到Visual3D对象中.
        /// </summary>
        /// <param name="visual3D"></param>
        /// <param name="worldPoint"></param>
        /// <returns></returns>
        public static Point3D ToLocal(this Visual3D visual3D, Point3D worldPoint)
        {
            var transform = visual3D.GetTransform();
            // Matrix3D is a struct, so Invert changes only this local copy. A singular matrix,
            // such as one with zero scale, makes Invert throw InvalidOperationException.
            transform.Invert();
            var trans = new MatrixTransform3D(transform);
            return trans.Transform(worldPoint);
        }
    }
}
