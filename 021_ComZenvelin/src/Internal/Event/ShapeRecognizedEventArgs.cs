/*
 * Event data pairing a move vector with a current point, both fixed at construction and exposed
 * read-only.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Internal.Event
{
    /// <summary>
    /// 笔迹识别事件参数类型
    /// </summary>
    public class ShapeRecognizedEventArgs:EventArgs
    {
        
        /// <summary>
        /// Vector and Point are structs, so this object keeps its own copies of the values passed
        /// in.
        /// </summary>
        Vector moveVevtor;
        Point currentPoint;
        public ShapeRecognizedEventArgs(Vector moveVevtor, Point currentPoint)
        {
            this.moveVevtor = moveVevtor;
            this.currentPoint = currentPoint;
        }
        /// <summary>
        /// 返回移动向量，根据这个向量得到移动前，移动后更具体点的点
        /// </summary>
        public Vector MoveVector => moveVevtor;
        /// <summary>
        /// 返回当前点
        /// </summary>
        public Point CurrentPoint => currentPoint;
    }
}
