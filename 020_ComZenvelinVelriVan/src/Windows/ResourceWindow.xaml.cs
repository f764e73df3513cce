/*
 * Hosts two lists of content modules, the module list (mudulesView) and the native list
 * (nativeView), and shows the chosen module's Content in showContent. Only one list keeps a
 * selection: each selection handler clears the other list, and that clearing re-enters the other
 * handler with a null item, which only resets IsSelect flags. Loaded initializes the view model,
 * attaches the window to the parent handle and registers it under "ResourceWindow", then defers
 * InitSelectIndex, which restores the last module by display name. OnClosed saves the current
 * selection back to GlobalProperty, unregisters the window and calls UnInit.
 */
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.ViewModels;
using Com.Zenvelin.SC.Network;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace Com.Zenvelin.VelriVan.Windows
{
	public partial class ResourceWindow : Window, System.Windows.Markup.IComponentConnector
	{

		private readonly log4net.ILog log;

		/// <summary>
		/// Parent window handle. It becomes the owner on load and gets the foreground back on
		/// deactivation and close.
		/// </summary>
		private IntPtr intPtrParent;

		/// <summary>
		/// Display name read from GlobalProperty at construction. InitSelectIndex matches it
		/// against both lists.
		/// </summary>
		private string lastSeletModule;

		/// <summary>
		/// Starts at -1. MudulesView_Selected stores the index the user picked when there is no
		/// token, just before it clears that selection.
		/// </summary>
		private int selectIndex;

		public int SelectIndex
		{
			get
			{
				return this.selectIndex;
			}
			set
			{
				this.selectIndex = value;
			}
		}

		public int MainSelectIndex { get; set; }

		public bool IsPPT { get; set; }

		/// <summary>
		/// isPPT is stored only in Tag. The IsPPT property, which Loaded and OnClosing read, is not
		/// set here.
		/// </summary>
		public ResourceWindow(IntPtr intPtr, bool isPPT)
		{
			this.log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			this.intPtrParent = IntPtr.Zero;
			this.lastSeletModule = string.Empty;
			this.selectIndex = -1;
			this.InitializeComponent();
			this.intPtrParent = intPtr;
			this.lastSeletModule = GlobalProperty.Instance.LastSelectModule;
			this.InitEvents();
			DpiUtil.UpdateWindowSize(this);
			base.ShowInTaskbar = false;
			base.Tag = isPPT;
			// Uid holds the parent handle as a decimal string.
			this.Uid = ((int)intPtr).ToString();
		}

		private void InitEvents()
		{
			this.Loaded += ResourceWindow_Loaded;

		}

		private void ResourceWindow_Deactivated(object sender, EventArgs e)
		{
			NativeMethods.SetForegroundWindow(this.intPtrParent);
		}

		private void CloseWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			NativeMethods.SetForegroundWindow(this.intPtrParent);
			base.Close();
		}

		/// <summary>
		/// With no token, both lists are searched, and a native match overrides a module-list
		/// match. The match is used only if it is in nativeView; otherwise native item 0 is
		/// selected. With a token, a module-list match wins, then a native match. If neither
		/// matches, the fallback below applies. Neither search loop breaks, so when names repeat,
		/// the last matching item is used.
		/// </summary>
		private void InitSelectIndex()
		{
			// Attached before the selection below, so restoring a native item runs
			// NativeView_Selected and loads that module's content.
			this.nativeView.SelectionChanged += NativeView_Selected;
			if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
			{
				if (!string.IsNullOrEmpty(this.lastSeletModule))
				{
					object lastModule = null;
					foreach (object item in this.mudulesView.ItemsSource)
					{
						IContentModule contentModule = item as IContentModule;
						if (contentModule.DisplayName.Equals(this.lastSeletModule))
						{
							lastModule = contentModule;
						}
					}
					foreach (object item in this.nativeView.ItemsSource)
					{
						IContentModule contentModule2 = item as IContentModule;
						if (contentModule2.DisplayName.Equals(this.lastSeletModule))
						{
							lastModule = contentModule2;
						}
					}
					// A cloud module cannot be shown without a token: only a native one is taken.
					if (lastModule != null && this.nativeView.Items.Contains(lastModule))
					{
						this.nativeView.SelectedItem = lastModule;
						return;
					}
				}
				this.nativeView.SelectedIndex = 0;
				return;
			}
			if (!string.IsNullOrEmpty(this.lastSeletModule))
			{
				object lastModule = null;
				foreach (object item in this.mudulesView.ItemsSource)
				{
					IContentModule contentModule3 = item as IContentModule;
					if (contentModule3.DisplayName.Equals(this.lastSeletModule))
					{
						lastModule = contentModule3;
					}
				}
				if (lastModule != null)
				{
					this.mudulesView.SelectedItem = lastModule;
					return;
				}
				foreach (object item in this.nativeView.ItemsSource)
				{
					IContentModule contentModule4 = item as IContentModule;
					if (contentModule4.DisplayName.Equals(this.lastSeletModule))
					{
						lastModule = contentModule4;
					}
				}
				if (lastModule != null)
				{
					this.nativeView.SelectedItem = lastModule;
					return;
				}
			}
			// The comparison is with the nullable value: for true the module list selects index 1,
			// and for false or null it selects index 0.
			this.mudulesView.SelectedIndex = ((GlobalProperty.Instance.UserInfo.IsCloudDataEmpty == true) ? 1 : 0);
		}

		/// <summary>
		/// While the left button is pressed, the file list's popup gets 0.0 and the window is
		/// dragged. If the button then reads as released, the popup gets 1.0 again. Both popup
		/// calls need a token.
		/// </summary>
		private void TopPanelMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
					{
						IContentModule contentModule = this.mudulesView.SelectedItem as IContentModule;
						if (contentModule != null)
						{
							(contentModule.Content as MyFileListControl)?.SetPopupHide(0.0);
						}
					}
					this.DragMove();
				}
				if (e.LeftButton == MouseButtonState.Released && !string.IsNullOrEmpty(GlobalProperty.Instance.Token))
				{
					IContentModule contentModule2 = this.mudulesView.SelectedItem as IContentModule;
					if (contentModule2 != null)
					{
						(contentModule2.Content as MyFileListControl)?.SetPopupHide(1.0);
					}
				}
			}
			catch (Exception ex)
			{
				this.log.Error(ex);
			}
		}

		/// <summary>
		/// Ending a touch restores the popup with 1.0, as releasing the mouse does.
		/// </summary>
		private void StackPanel_TouchLeave(object sender, TouchEventArgs e)
		{
			try
			{
				if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
				{
					IContentModule contentModule = this.mudulesView.SelectedItem as IContentModule;
					if (contentModule != null)
					{
						(contentModule.Content as MyFileListControl)?.SetPopupHide(1.0);
					}
				}
			}
			catch (Exception ex)
			{
				this.log.Error(ex);
			}
		}

		/// <summary>
		/// Without a token, nothing is shown. A login request is sent instead, and the selection is
		/// removed so the same item can be picked again later.
		/// </summary>
		private void MudulesView_Selected(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				foreach (IContentModule contentModule in this.viewModel.Modules)
				{
					contentModule.IsSelect = false;
				}
				if (this.mudulesView.SelectedItem != null)
				{
					if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
					{
						// This centres a 566 by 404 login box scaled by DPI. For example, Left
						// 100, Width 1000 and scale 1 give 100 + (1000 - 566) / 2 = 317.
						double left = this.Left + (this.Width - 566.0 * DpiUtil.ScalSize.Width) / 2.0;
						double top = this.Top + (this.Height - 404.0 * DpiUtil.ScalSize.Height) / 2.0;
						PipeInterfaces.Instances().SendResourceLogin((int)WindowUtil.GetWindowHandle(this), (int)this.intPtrParent, left, top, null);
						this.SelectIndex = this.mudulesView.SelectedIndex;
						// Setting -1 fires this handler again with a null item, which only clears
						// the IsSelect flags.
						this.mudulesView.SelectedIndex = -1;
					}
					else
					{
						IContentModule contentModule2 = this.mudulesView.SelectedItem as IContentModule;
						contentModule2.IsSelect = true;
						this.showContent.Content = contentModule2.Content;
						(sender as UIElement).ReleaseMouseCapture();
						GernerMethod.SendDotModel(DotOperaType.BaseOpeV2, new object[]
						{
							contentModule2.Name
						});
						// Clearing the native list fires NativeView_Selected with a null item, so
						// only the native flags are reset.
						this.nativeView.SelectedIndex = -1;
					}
				}
			}
			catch (Exception ex)
			{
				this.log.Error("ResourceWindow MudulesView_Selected:" + ex.ToString());
			}
		}

		/// <summary>
		/// Native modules need no token. Init runs synchronously on every selection, with a waiting
		/// box shown around it.
		/// </summary>
		private void NativeView_Selected(object sender, SelectionChangedEventArgs e)
		{
			foreach (IContentModule contentModule in this.viewModel.NativeModules)
			{
				contentModule.IsSelect = false;
			}
			if (this.nativeView.SelectedItem != null)
			{
				IContentModule contentModule2 = this.nativeView.SelectedItem as IContentModule;
				contentModule2.IsSelect = true;
				WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
				contentModule2.Init();
				WaitingBox.CloseMsg(true);
				this.showContent.Content = contentModule2.Content;
				(sender as FrameworkElement).ReleaseMouseCapture();
				GernerMethod.SendDotModel(DotOperaType.BaseOpeV2, new object[]
				{
					contentModule2.Name
				});
				// This clears the module list so only the native choice stays selected.
				this.mudulesView.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Closing always dismisses any login window over the pipe. A PPT window also reports that
		/// the resource window has closed.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			PipeInterfaces.Instances().SendCloseResourceLoginWindow();
			if (this.IsPPT)
			{
				PipeInterfaces.Instances().SendWhiteCloseResource(false, 0, false, 0, 0, this.IsPPT, null);
			}
		}

		/// <summary>
		/// This undoes the board-open state set in Loaded. Because the native list is checked last,
		/// it would win if both lists had a selection. With neither selected, LastSelectModule
		/// keeps its old value.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			Constants.IsBoardOpend = false;
			if (((GlobalConfig.GetParams("ToolModules", null) as ToolModules).ContentModules.Find((IContentModule x) => x.ID == "a2872575-fd52-485d-83a2-e1118bef7ef6") as CloudModule) != null)
			{
				CloudModule.SetGlobalIsBoardOpen(false, false);
			}
			GlobalConfig.SetParams("ResourceWindow", null);
			if (this.mudulesView.SelectedIndex != -1)
			{
				IContentModule contentModule = this.mudulesView.SelectedItem as IContentModule;
				GlobalProperty.Instance.LastSelectModule = contentModule.DisplayName;
			}
			if (this.nativeView.SelectedIndex != -1)
			{
				IContentModule contentModule2 = this.nativeView.SelectedItem as IContentModule;
				GlobalProperty.Instance.LastSelectModule = contentModule2.DisplayName;
			}
			// This pairs with viewModel.Init in ResourceWindow_Loaded.
			this.viewModel.UnInit();
			base.OnClosed(e);
		}

		private void ResourceWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.viewModel.Init();
				Constants.IsBoardOpend = true;
				WindowUtil.SetOwnerHandle(this, this.intPtrParent);
				// The HwndSource handle exists by Loaded, so hiding from Alt+Tab is done here
				// rather than in the constructor.
				WindowUtil.HideOnAltTab(((PresentationSource.FromVisual(this) as HwndSource).Handle));
				if (((GlobalConfig.GetParams("ToolModules", null) as ToolModules).ContentModules.Find((IContentModule x) => x.ID == "a2872575-fd52-485d-83a2-e1118bef7ef6") as CloudModule) != null)
				{
					CloudModule.SetGlobalIsBoardOpen(true, this.IsPPT);
				}
				GlobalConfig.SetParams("ResourceWindow", this);
				// The selection restore runs later through a dispatcher timer rather than inline
				// in this handler.
				BasicUtil.SetDispatcherTimer(new Action(this.InitSelectIndex), 10L, true);
			}
			catch (Exception e2)
			{
				LogUtil.Log.Error("ResourceWindow_Loaded", e2);
			}
		}

		/// <summary>
		/// A click anywhere in the window while no user is signed in closes the pending login
		/// window.
		/// </summary>
		private void ResourceWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (GlobalProperty.Instance.UserInfo.IsEmpty())
			{
				PipeInterfaces.Instances().SendCloseResourceLoginWindow();
			}
		}
	}
}
