/*
 * Holds the view and camera state saved for one solid, and the cone, cube and cylinder records
 * build on it. The state can be copied two ways: by reflection from one object to another, or by
 * an explicit clone that blanks Id. Subclasses build their clone from the base clone through the
 * reflection copy. ToString serializes whichever clone the runtime type produces.
 */
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    public class ISaveInfo
    {
        //类型
        public GeometryType Type { get; set; }
        //id
        public string Id { get; set; }
        //存储路径
        public string Path { get; set; }
        //长的值
        public double XHeight { get; set; }
        //宽的值
        public double YHeight { get; set; }
        //高的值
        public double ZHeight { get; set; }
        //相机视野宽度
        public double CameraWidth { get; set; }
        //向上方向
        public Vector3D UpDirection { get; set; }
        //拍摄方向
        public Vector3D LookDirection { get; set; }
        //拍摄位置
        public Point3D Position { get; set; }
        //视图高度
        public double ViewHeight { get; set; }
        //视图宽度
        public double ViewWidth { get; set; }
        //默认着色
        public Brush DefaulFill { get; set; }
        //是否旋转展开当前面
        public bool IsUnfold { get; set; }
        //旋转展开当前面向上方向
        public Vector3D UnfoldUpDirection { get; set; }
        //旋转展开当前面拍摄方向
        public Vector3D UnfoldLookDirection { get; set; }
        //旋转展开当前面拍摄位置
        public Point3D UnfoldPosition { get; set; }
        //图片宽
        public double Width { get; set; }
        //图片高
        public double Height { get; set; }
        //动画
        public int Animation { get; set; }

        /// <summary>
        /// 将两个不同类型对象的属性同步.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="des"></param>
        public void SynchronizationProperties(object src, object des)
        {
            object obj;
            // Properties are read from src's runtime type and written onto des, so des must be
            // that type or derive from it, or SetValue throws. Brushes and other reference values
            // end up shared, not duplicated.
            var properties = src.GetType().GetProperties();
            foreach (var item in properties)
            {
                obj = item.GetValue(src);
                item.SetValue(des, obj);
            }
        }

        /// <summary>
        /// All twenty properties are listed by hand, with Id forced to empty. A property added to
        /// the class but not listed here is dropped from clones and from ToString.
        /// </summary>
        public virtual ISaveInfo CloneWithOutID()
        {
            return new ISaveInfo()
            {
                Type = this.Type,
                Id = string.Empty,
                Path = Path,
                Animation = Animation,
                CameraWidth = CameraWidth,
                DefaulFill = DefaulFill,
                Height = Height,
                IsUnfold = IsUnfold,
                LookDirection = LookDirection,
                Position = Position,
                ViewHeight = ViewHeight,
                ViewWidth = ViewWidth,
                UnfoldUpDirection = UnfoldUpDirection,
                UnfoldLookDirection = UnfoldLookDirection,
                Width = Width,
                UnfoldPosition = UnfoldPosition,
                UpDirection = UpDirection,
                XHeight = XHeight,
                YHeight = YHeight,
                ZHeight = ZHeight
            };
        }

        public override string ToString()
        {
            // CloneWithOutID is virtual, so a ConeSaveInfo serializes with its Annulus and
            // Animations maps, and the JSON always carries an empty Id.
            return JsonConvert.SerializeObject(CloneWithOutID());
        }
    }
}
