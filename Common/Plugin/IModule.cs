using System;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// A module the host loads: built in or from ./Plugins.
    /// </summary>
    public interface IModule
    {
        string ID { get; }

        string Name { get; }

        string DisplayName { get; }

        string Version { get; }

        ModuleType ModuleType { get; }

        /// <summary>
        /// Set by the host: lets the module call back into it (type, content → answer).
        /// </summary>
        Func<int, string, string> ModulesHandler { get; set; }

        bool Init();

        void UnInit();

        void SetPropretyChanged(object sender, string propertyName);
    }
}
