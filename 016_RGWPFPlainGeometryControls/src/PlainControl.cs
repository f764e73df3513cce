/*
 * Base class for shape controls drawn on a shared canvas. The constructor stores the data tool,
 * and subclasses reach that tool's shape type, canvas, grid and coordinate conversions through
 * this class. The Scale dependency property defaults to 1.0 and only follows the tool's Scale once
 * AddBinding has run, which the constructor does not do, so subclasses must call it. Every Scale
 * change, bound or set directly, goes through a static callback that invokes the virtual
 * OnScaleChanged on the owning instance.
 */
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// 图形Control的基类
    /// </summary>
    public class PlainControl : NotifyControl
    {
        #region 私有字段

        /// <summary>
        /// 操作消息
        /// </summary>
        protected Operation operation;

        #endregion
        /// <summary>
        /// Right-angle mode flag backed by a dependency property that defaults to false; it has no
        /// change callback, so code must read it when needed rather than expect a notification.
        /// </summary>
        public bool IsRightAngle
        {
            get { return (bool)GetValue(IsRightAngleProperty); }
            set { SetValue(IsRightAngleProperty, value); }
        }

        #region 公开属性


        /// <summary>
        /// 画布比例
        /// </summary>
        public double Scale
        {
            // Returns 1.0 until a value is set or the binding in AddBinding supplies one.
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        /// <summary>
        /// 几何图形数据管理器
        /// </summary>
        protected IPlainGeometryDataTool GeometryDataTool { get; private set; }
        /// <summary>
        /// 图形类型
        /// </summary>
        protected PlainGeometryType Type { get { return GeometryDataTool.Type; } }
        /// <summary>
        /// 画布
        /// </summary>
        protected Canvas Canvas { get { return GeometryDataTool.Canvas; } }
        /// <summary>
        /// 网格
        /// </summary>
        protected Grid Grid { get { return GeometryDataTool.Grid; } }

        #endregion

        #region 构造函数
        /// <summary>
        /// 图形Control基类的构造函数
        /// </summary>
        /// <param name="plainGeometryDataTool">几何图形数据管理器</param>
        public PlainControl(IPlainGeometryDataTool plainGeometryDataTool)
        {
            // Type, Canvas and Grid read through this reference on every access, so with a null
            // tool they throw NullReferenceException when used, not here.
            GeometryDataTool = plainGeometryDataTool;
            // Turns off stylus press-and-hold, so holding a pen or finger still does not become a
            // right-click gesture on this control.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }


        #endregion

        #region 交互处理

        /// <summary>
        /// 添加双向数据绑定
        /// </summary>
        protected virtual void AddBinding()
        {
            // The source path is the tool's Scale property; no Mode is set, so the binding uses
            // ScaleProperty's default mode. Calling this again replaces the existing binding on
            // ScaleProperty.
            SetBinding(ScaleProperty, new Binding("Scale") { Source = GeometryDataTool });
        }
        /// <summary>
        /// 比例改变时的响应
        /// </summary>
        protected virtual void OnScaleChanged()
        {

        }

        #endregion

        #region 坐标转换
        /// <summary>
        /// 本地坐标转屏幕坐标
        /// </summary>
        /// <param name="localPoint">本地坐标</param>
        /// <returns></returns>
        protected Point LocalToScreen(Point localPoint)
        {
            // Each conversion here only forwards to the data tool, so the mapping between local,
            // screen and world coordinates lives entirely there and these helpers stay consistent
            // with it.
            return GeometryDataTool.LocalToScreen(localPoint);
        }
        /// <summary>
        /// 本地坐标转世界坐标
        /// </summary>
        /// <param name="localPoint">本地坐标</param>
        /// <returns></returns>
        protected Point LocalToWorld(Point localPoint)
        {
            return GeometryDataTool.LocalToWorld(localPoint);
        }
        /// <summary>
        /// 屏幕坐标转本地坐标
        /// </summary>
        /// <param name="screenPoint">屏幕坐标</param>
        /// <returns></returns>
        protected Point ScreenToLocal(Point screenPoint)
        {
            return GeometryDataTool.ScreenToLocal(screenPoint);
        }
        /// <summary>
        /// 屏幕坐标转世界坐标
        /// </summary>
        /// <param name="screenPoint">屏幕坐标</param>
        /// <returns></returns>
        protected Point ScreenToWorld(Point screenPoint)
        {
            return GeometryDataTool.ScreenToWorld(screenPoint);
        }
        /// <summary>
        /// 世界坐标转本地坐标
        /// </summary>
        /// <param name="worldPoint">世界坐标</param>
        /// <returns></returns>
        protected Point WorldToLocal(Point worldPoint)
        {
            return GeometryDataTool.WorldToLocal(worldPoint);
        }
        /// <summary>
        /// 世界坐标转屏幕坐标
        /// </summary>
        /// <param name="worldPoint">世界坐标</param>
        /// <returns></returns>
        protected Point WorldToScreen(Point worldPoint)
        {
            return GeometryDataTool.WorldToScreen(worldPoint);
        }

        #endregion

        #region 动态属性
        /// <summary>
        /// 比例属性
        /// </summary>
        public static new DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(PlainControl), new UIPropertyMetadata(1.0, OnScalePropertyChanged));
        /// <summary>
        /// 直角模式属性
        /// </summary>
        public static readonly DependencyProperty IsRightAngleProperty = DependencyProperty.Register("IsRightAngle", typeof(bool), typeof(PlainControl), new PropertyMetadata(false));
        /// <summary>
        /// 比例属性值修改后
        /// </summary>
        private static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances; the safe cast skips any object
            // that is not a PlainControl.
            var pan = d as PlainControl;
            if (pan != null)
            {
                // Runs after the new value is stored, so an override can read the updated Scale
                // directly.
                pan.OnScaleChanged();
            }
        }
        #endregion


    }
}
