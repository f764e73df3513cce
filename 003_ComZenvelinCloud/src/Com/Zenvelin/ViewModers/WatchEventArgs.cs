using System;

namespace Com.Zenvelin.ViewModers
{
    /// <summary>
    /// The folder a watched file was found in, with what the watcher was given for it.
    /// </summary>
    public class WatchEventArgs : EventArgs
    {
        public WatchEventArgs(string path, object @params)
        {
            Path = path;
            Params = @params;
        }

        public string Path { get; }

        public object Params { get; }
    }
}
