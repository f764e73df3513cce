using System;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// Marks a class the host creates as a module when it scans an assembly (it needs a public
    /// parameterless constructor).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ModuleAttribute : Attribute
    {
    }
}
