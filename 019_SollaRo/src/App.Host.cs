namespace SollaRo
{
    public partial class App
    {
        /// <summary>
        /// PowerPoint runs the message loop, so the add-in never calls Run; this does the start
        /// Run would do.
        /// </summary>
        internal void Start()
        {
            OnStartup(null);
        }
    }
}
