/*
 * Declares the contract for a WPF 3D geometry control. Hosts can subscribe to two brush-change
 * events and assign Action callbacks for rotation, resizing and storyboard completion. They can
 * drive animation playback, undo or redo operations, fill faces, switch modes, and get or set
 * viewport and unfold state as strings or ISaveInfo objects.
 */
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using RG.WPF.SolidGeometry.Constans;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// Handlers get the brush in use before the change and the brush that replaces it.
    /// </summary>
    public delegate void ColorChangedHandler(Brush oldBrush, Brush newBrush);

    public interface IBaseGeometry
    {
        event ColorChangedHandler LineColorChangedEvent;
        event ColorChangedHandler PageColorChangedEvent;

        bool IsNotPPTPlugin { get; set; }

        OperationSteps Steps { get; }

        int UnfoldList { get; }

        string Title { get; }

        BaseGeometryViewModel BaseViewModel { get; }

        Viewport3D MainViewport { get; }

        Action<bool> OnSphereRotate { get; set; }

        Action<Point3D> OnRotateChanged { get; set; }

        Action<Point3D> On3DSizeChanged { get; set; }

        Action OnStoryboardCompleted { get; set; }

        Action<double, double> On2DSizeChanged { get; set; }

        string Id { get; set; }

        bool Playing { get; }

        bool InInserting { get; }

        /// <summary>
        /// Nullable, so implementers must handle a third, unset state besides true and false.
        /// </summary>
        bool? IsExpandAnimation { get; set; }

        bool IsFastforward { get; set; }

        /// <summary>
        /// Takes a callback that receives an Operation, while RedoFast takes an Operation directly.
        /// </summary>
        void UndoFast(Action<Operation> action);

        void RedoFast(Operation operation);

        /// <summary>
        /// Omitting the type argument applies FillType.All.
        /// </summary>
        void SetBrushe(Brush brush, FillType type = FillType.All);

        void RandomFill();

        void SetMode(GeometryMode mode, bool refreshView = true);

        bool OpenAnimation(int index);

        bool PutAnimation();

        void Fastforward();

        void StopAnimation(bool refreshView = true);

        void InitViewPort3DInfo(string info);

        void InitGeometryColor(ISaveInfo info, bool? isAll = null);

        Task<string> GetViewPort3DInfoAsync();

        ISaveInfo GetViewPortUnfold();

        ISaveInfo GetSaveInfo();

        void SetViewPortUnfold(ISaveInfo info);

        void BindingLength(FrameworkElement element);

        void ResetViewPort();

        void ResetViewportState(bool animation = false);

        void SetDefaultBrush(Brush brush, bool IsPage, Brush limitBrush = null);
    }
}
