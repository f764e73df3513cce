using System;
using System.IO;
using System.Linq;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan;
using Xunit;

namespace Zenvelin.Tests.VelriVan
{
    public class ToolModulesTests
    {
        public abstract class TestModule : IModule
        {
            public abstract string ID { get; }
            public string Name { get { return GetType().Name; } }
            public string DisplayName { get { return Name; } }
            public string Version { get { return "1.0"; } }
            public abstract ModuleType ModuleType { get; }
            public Func<int, string, string> ModulesHandler { get; set; }
            public bool Init() { return true; }
            public void UnInit() { }
            public void SetPropretyChanged(object sender, string propertyName) { }
        }

        // what this assembly holds as a plug-in: two modules, one with the built-in's ID, and a
        // module class without [Module]
        [Module]
        public class Board : TestModule, IWindowModule
        {
            public override string ID { get { return "board"; } }
            public override ModuleType ModuleType { get { return ModuleType.Window; } }
        }

        [Module]
        public class Clock : TestModule, IOperaModule
        {
            public override string ID { get { return "clock"; } }
            public override ModuleType ModuleType { get { return ModuleType.Opera; } }
        }

        public class BuiltIn : Board
        {
        }

        public class NotAModule : Clock
        {
            public override string ID { get { return "not-a-module"; } }
        }

        [Fact]
        public void PluginModulesAreFoundAndGroupedAndABuiltInKeepsItsID()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zv-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(typeof(Board).Assembly.Location, Path.Combine(folder, "Plugin.dll"));
                File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
                var modules = new ToolModules();
                var builtIn = new BuiltIn();
                modules.AddModules(builtIn);

                modules.LoadPlugins(folder);

                Assert.Equal(new[] { "board", "clock" }, modules.AllModules.Select(m => m.ID).OrderBy(id => id));
                Assert.Same(builtIn, modules.WindowModules.Single());
                IOperaModule clock = modules.OperaModules.Single();
                Assert.Equal("Clock", clock.Name);
                // created from the plug-in file, not from the assembly the test runs in
                Assert.NotSame(typeof(Clock).Assembly, clock.GetType().Assembly);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
