/*
 * Discovers and holds the program's plugin modules as a lazily created process-wide instance. The
 * first Instances() call builds it, loads modules and registers it in GlobalConfig. LoadFolder
 * clears every list, adds the built-in Mate and Cloud modules, then adds each class marked with
 * ModuleAttribute from every DLL in the plugin folder and from this assembly, keeping the first
 * module seen for each ID. Modules are sorted into window, operation and content lists by
 * ModuleType and initialized on the UI thread; the token and user info are then pushed to modules
 * if a user is present. UnInstances calls UnInit on each module and drops the instance.
 */
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Mate;
using Com.Zenvelin.Plugin;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.VelriVan
{
	public class ToolModules : IDisposable
	{
		private static ToolModules toolModules = null;
		/// <summary>
		/// GetAltimeter looks this ID up in AllModules.
		/// </summary>
		private const string AltimeterId = "1153c296-fb85-4780-bce3-a885f287e3dc";
		private const string MateId="f7ccf7e0-3ce5-48e4-b7fa-b90fae0022af";
		private ILog log = LogManager.GetLogger("ToolModules");
		private MateModule mateModule;
		private CloudModule cloudModule;

		public List<IOperaModule> OperaModules
		{
			get;
			private set;
		}

		public List<IWindowModule> WindowModules
		{
			get;
			private set;
		}

		public List<IContentModule> ContentModules
		{
			get;
			private set;
		}

		public List<IModule> AllModules
		{
			get;
			private set;
		}

		public MateModule MateModule
		{
			get
			{
				// Created on first access; later LoadFolder calls reuse the same instance.
				if (mateModule == null)
				{
					mateModule = new MateModule();
				}
				return mateModule;
			}
		}

		public CloudModule CloudModule
		{
			get
			{
				if (cloudModule == null)
				{
					cloudModule = new CloudModule();
				}
				return cloudModule;
			}
		}

		public ToolModules()
		{
			this.OperaModules = new List<IOperaModule>();
			this.WindowModules = new List<IWindowModule>();
			this.ContentModules = new List<IContentModule>();
			this.AllModules = new List<IModule>();
		}

		public static ToolModules Instances()
		{
			// Construction and loading happen once; later calls return the cached instance even if
			// some plugins failed to load.
			if (toolModules == null)
			{
				toolModules = new ToolModules();
				toolModules.Init();
				GlobalConfig.SetParams(nameof(ToolModules), toolModules);
			}
			return toolModules;
		}

		public static bool UnInstances()
		{
			if (toolModules != null)
			{
				// Dispose only un-initializes the modules; the instance is dropped here, so the
				// next Instances call rebuilds and reloads everything.
				toolModules.Dispose();
				toolModules = null;
			}
			return true;
		}

		public bool LoadFolder(string folderPath = "./Plugins")
		{
			this.AllModules.Clear();
			this.WindowModules.Clear();
			this.OperaModules.Clear();
			this.ContentModules.Clear();
			// Built-in modules are added first, so a plugin with the same ID is skipped by the
			// duplicate check and only logged.
			this.AddModules(this.MateModule);
			this.AddModules(this.CloudModule);
			if (Directory.Exists(folderPath))
			{
				string[] files = Directory.GetFiles(folderPath, "*.dll");
				foreach (string itemFile in files)
				{
					FileInfo info = new FileInfo(itemFile);
					if (info.Exists)
					{
						try
						{
							// Loading from bytes leaves the DLL file unlocked. A file that fails
							// to load, or whose types cannot be enumerated, is logged and skipped.
							Assembly file = Assembly.Load(File.ReadAllBytes(info.FullName));
							this.LoadAssembly(file);
						}
						catch (Exception ex)
						{
							this.log.Info("加载插件文件失败：" + itemFile);
							this.log.Error(ex);
						}
					}
				}
			}
			this.LoadAssembly(Assembly.GetExecutingAssembly());
			// Uses the content modules' own comparison; List.Sort throws if they do not implement
			// IComparable.
			this.ContentModules.Sort();
			this.InitModeuls();
			return true;
		}

		public bool LoadFile(string filePath)
		{
			return false;
		}

		public void Dispose()
		{
			this.AllModules.ForEach(delegate (IModule item)
			{
				item.UnInit();
			});
		}

		public string ModulesHandler(int type, string content)
		{
			return null;
		}

		public void CultureUpdate()
		{
			this.AllModules.ForEach(delegate (IModule item)
			{
				try
				{
					item.SetPropretyChanged(item, "DisplayName");
				}
				catch (Exception ex)
				{
					this.log.Error(ex);
				}
			});
		}

		public IModule GetModule(string moduleId)
		{
			// Returns the first module with a matching ID, or null.
			return this.AllModules.Find((IModule x) => x.ID == moduleId);
		}

		public IWindowModule GetAltimeter()
		{
			return GetModule(AltimeterId) as IWindowModule;
		}

		private void Init(string folderPath = "./Plugins")
		{
			this.LoadFolder(folderPath);
		}

		private void LoadAssembly(Assembly assembly)
		{
			Type[] types = assembly.GetTypes();
			foreach (Type itemType in types)
			{
				if (itemType.IsClass)
				{
					this.AddModules(itemType);
				}
			}
		}

		private void AddModules(IModule module)
		{
			// On a duplicate ID the first module added wins, and the later one is not placed in
			// any list.
			if (this.AllModules.Find((IModule x) => x.ID == module.ID) != null)
			{
				this.log.Info("组件已经添加了：" + module.Name);
				return;
			}
			// A module of any other ModuleType goes only into AllModules.
			switch (module.ModuleType)
			{
			case ModuleType.Window:
				this.WindowModules.Add(module as IWindowModule);
				break;
			case ModuleType.Opera:
				this.OperaModules.Add(module as IOperaModule);
				break;
			case ModuleType.Content:
				this.ContentModules.Add(module as IContentModule);
				break;
			}
			this.AllModules.Add(module);
		}

		private void AddModules(Type type)
		{
			if (type.GetCustomAttribute<ModuleAttribute>() != null)
			{
				// Requires a parameterless constructor; exceptions from this assembly's types
				// propagate to LoadFolder's caller.
				var module = Activator.CreateInstance(type) as IModule;
				this.AddModules(module);
			}
		}

		private void InitModeuls()
		{
			// When called from another thread, the method re-runs itself synchronously on the UI
			// thread and then returns, so initialization happens only once.
			if (Application.Current.CheckAccess() == false)
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					this.InitModeuls();
				});
				return;
			}
			this.AllModules.ForEach(delegate (IModule item)
			{
				try
				{
					// Each module gets the handler delegate before its Init runs. A failing Init
					// is logged and the loop moves on, and DoEvents is called after every module
					// either way.
					item.ModulesHandler = ModulesHandler;
					item.Init();
					log.Info($"插件名称：{item.DisplayName},版本：{item.Version}，唯一ID：{item.ID}");
				}
				catch (Exception ex)
				{
					this.log.Error(ex);
				}
				DispatcherHelper.DoEvents();
			});

			// 插件加载完成后，可以通讯，登录信息交互
			try
            {
				// The token and the user JSON are sent only when UserInfo is not empty; any error
				// is logged.
				if (GlobalProperty.Instance.UserInfo.IsEmpty() == false)
				{
					ModuleMsgTask.Instances().SendToken(GlobalProperty.Instance.Token);
					ModuleMsgTask.Instances().SendUserToModule(JsonConvert.SerializeObject(GlobalProperty.Instance.UserInfo));
				}
			}
			catch(Exception ex)
            {
				log.Error(ex);
            }
		}
	}
}
