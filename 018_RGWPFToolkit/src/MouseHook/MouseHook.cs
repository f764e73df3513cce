namespace RG.WPF.Toolkit.MouseHook
{
    /// <summary>
    /// A system-wide mouse hook, which 003's cloud list releases (UnHook) when it is left. Nothing
    /// in this code sets one (the list's field stays null), so there is never a hook to release.
    /// </summary>
    public class MouseHook
    {
        public void UnHook()
        {
        }
    }
}
