/*
 * Turns batches of input points into stroke visuals, using the builder and the visual container
 * held by a StrokeInfo. Each point is offset, rounded and handed to the stroke's builder. Whenever
 * the builder releases a finished segment, a new visual for it is added to si.StrokeRTICV and
 * drawn at once. After each batch, the builder redraws the tail that is still queued.
 * InitStrokeTipBuilder calls RenderBegin before the first batch; later batches go through
 * RenderPackets, either directly or through CleanStrokeTipRenderer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using Com.Zenvelin.Internal.Extensions;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔迹画图器
    /// 基于图元的画图器
    /// </summary>
    public class InkRenderer
    {
        /// <summary>
        /// 起始点的压力
        /// </summary>
        private const float FirstPointPressureFactor = 0.5f;



        /// <summary>
        /// 每个输入源一个画图生成器，
        /// 使用输入源StylusDevice Id作为键
        /// 画图生成器client.StylusPoints尾部顶级笔迹
        /// </summary>
        private Dictionary<int, StrokeTipVisual> inputStrokeCV = new Dictionary<int, StrokeTipVisual>();


        /// <summary>
        /// 构造函数
        /// </summary>
        public InkRenderer()
        {
        }
        /// <summary>
        /// 初始化笔画
        /// </summary>
        /// <param name="stylusPointCollection"></param>
        /// <param name="si"></param>
        internal void InitStrokeTipBuilder(StylusPointCollection stylusPointCollection, StrokeInfo si)
        {
            // RenderBegin is called on the stroke's render info before its first batch of points
            // is rendered.
            si.InkRenderInfo.RenderBegin(si);
            RenderPackets(stylusPointCollection, si);
        }

        /// <summary>
        /// 对一个stroke的某一部分进行画图
        /// </summary>
        /// <param name="stylusPointCollection"></param>
        /// <param name="si"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        internal void RenderPackets(StylusPointCollection stylusPointCollection, StrokeInfo si,
            double offsetX = 0, double offsetY = 0)
        {
            // Only debug builds check for null; in other builds a null collection throws at the
            // Count read. An empty batch returns without calling the builder's Redraw.
            System.Diagnostics.Debug.Assert(stylusPointCollection != null);
            //没有点则不画
            if (stylusPointCollection.Count == 0)
                return;
            //实例化笔画信息画图器，使用并加载笔迹信息
            InkRendererInfo inkRendererInfo = si.InkRenderInfo;
            //是否应用毛笔画笔
            if (si.DrawingAttributes.PenType == PenType.ChineseBrush)
            {
                // Both branches feed points the same way; they differ only in the visual built for
                // each finished segment: brush stamps here, and a StrokeVisual filled with
                // si.FillBrush otherwise.
                foreach (StylusPoint stylusPoint in stylusPointCollection)
                {
                    //根据笔画信息中笔画点的像素坐标信息创建StylusPoint,之所以使用objStylus替换stylusPoint是为了
                    //保留其他属性为STYLUSPOINT原来的属性，比如压感
                    StylusPoint objStylus = new StylusPoint(Math.Round(stylusPoint.X + offsetX, 2),
                        Math.Round(stylusPoint.Y + offsetY, 2), stylusPoint.PressureFactor);
                    //新增线笔到笔画线笔队列，如果队列足够，则获取用于绘画的线笔集合便利性数据，

                    StylusPointCollection tipRect = inkRendererInfo.StrokeTipBuilder.AddPoint(objStylus);
                    // AddPoint returns null until its queue has enough points. A non-null result
                    // is an overlapping segment that gets its own visual and is drawn once here.
                    if (tipRect != null)
                    {
                        //实例化一个用于绘画线笔的笔画图元
                        ChineseBrushStrokeVisual strokeVisual = new ChineseBrushStrokeVisual(si.DrawingAttributes, tipRect);
                        //把新加的笔画元素加到数据集合里面
                        si.StrokeRTICV.Children.Add(strokeVisual);
                        //计算笔画点压感，重绘笔画元素
                        strokeVisual.Redraw();
                    }
                }
                //计算线笔队列的当前点压感
                inkRendererInfo.StrokeTipBuilder.Redraw();
            }
            else
            {
                // The rebuilt point keeps only position and pressure. X and Y get the offset and
                // are rounded to two decimals, so 12.3456 with an offset of 5 becomes 17.35; other
                // stylus properties are not copied.
                foreach (StylusPoint stylusPoint in stylusPointCollection)
                {
                    //根据笔画信息中笔画点的像素坐标信息创建point,之所以使用stylusPoint是为了保留其他属性为PACKET和STYLUSPOINT原来的属性，比如压感
                    StylusPoint mystylus = new StylusPoint(Math.Round(stylusPoint.X + offsetX, 2),
                        Math.Round(stylusPoint.Y + offsetY, 2), stylusPoint.PressureFactor);
                    //新增线笔到笔画线笔队列，如果队列足够，则获取用于绘画的线笔，
                    //用于绘画出节点画图设备上游线条的那一段线笔
                    StylusPointCollection tipRect
                        = inkRendererInfo.StrokeTipBuilder.AddPoint(mystylus);
                    // Every released segment gets its own child visual, so the container grows by
                    // one child per segment.
                    if (tipRect != null)
                    {
                        //实例化一个用于绘画线笔的笔画图元
                        StrokeVisual strokeVisual = new StrokeVisual(si.FillBrush,
                            si.DrawingAttributes, tipRect);

                        //把新加的笔画元素加到数据集合里面
                        int visualIndex = si.StrokeRTICV.Children.Add(strokeVisual);

                        //计算笔画点压感，重绘笔画元素
                        strokeVisual.Redraw();

                    }
                }
                //计算线笔队列的当前点压感
                inkRendererInfo.StrokeTipBuilder.Redraw();
            }
        }
        /// <summary>
        /// 更新笔画
        /// </summary>
        /// <param name="stylusPointCollection"></param>
        /// <param name="si"></param>
        internal void CleanStrokeTipRenderer(StylusPointCollection stylusPointCollection, StrokeInfo si)
        {
            //更新笔画
            RenderPackets(stylusPointCollection, si);
        }



    }
}
