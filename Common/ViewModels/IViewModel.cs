namespace Com.Zenvelin.ViewModels
{
    /// <summary>
    /// A view model that is started and stopped with its window.
    /// </summary>
    public interface IViewModel
    {
        bool IsInit { get; }

        bool Init();

        bool UnInit();
    }
}
