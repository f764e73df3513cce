using System.Windows;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// A control a module shows: initialised once, and told when it is loaded and unloaded.
    /// </summary>
    public interface IUIContent
    {
        bool IsInit { get; }

        void Init();

        void UnInit();

        void UiControl_Loaded(object sender, RoutedEventArgs e);

        void UiControl_Unloaded(object sender, RoutedEventArgs e);
    }
}
