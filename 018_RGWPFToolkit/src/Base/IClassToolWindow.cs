namespace RG.WPF.Toolkit.Base
{
    /// <summary>
    /// A class-tool window (letters, solid geometry) that the add-in opens over a slide show and
    /// closes without inserting.
    /// </summary>
    public interface IClassToolWindow
    {
        void Show();

        void Cancel();
    }
}
