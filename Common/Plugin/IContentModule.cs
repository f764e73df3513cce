using System;
using System.Windows;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// A module shown as a page of the main window; the host sorts them by Index.
    /// </summary>
    public interface IContentModule : IModule, IComparable
    {
        UIElement Content { get; }

        bool IsSelect { get; set; }
    }

    /// <summary>
    /// A module with a window of its own, which the host opens through it.
    /// </summary>
    public interface IWindowModule : IModule
    {
        void ShowWindow();
    }

    public interface IOperaModule : IModule
    {
    }
}
