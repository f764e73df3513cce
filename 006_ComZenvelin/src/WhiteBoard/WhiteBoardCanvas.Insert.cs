/*
 * Inserts content onto the current page of the canvas and edits what is already there: local,
 * resource, cloud and phone images, text, character cards, letter grids and dictionary words, plus
 * removing pen strokes, deleting and updating shapes. Most insert paths run the same sequence:
 * build an atom, add it with AddIAtom, record an undo entry with CreateUndoObject and
 * PushNewUro2UndoList, then raise a ShapeAdd event through EventBus. Image inserts lay images out
 * in a grid of up to three columns centred on the canvas. Fields such as LastInsertImgPoint,
 * LastCloudImgPoint, LastAppImgPoint and the last page ids persist between calls, so a repeated
 * insert on the same page steps 32 units down and right instead of stacking. The image methods
 * reset InInserting to false on a task that runs 100 ms after they finish.
 */
using Com.Zenvelin.Dot;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Config;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Face;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.PassResult;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Tools.CustomTools;
using Com.Zenvelin.WhiteBoard.UC;
using Com.Zenvelin.WhiteBoard.UC.Menu;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Chinese.Controls;
using RG.WPF.Chinese.Model;
using RG.WPF.English.Controls;
using RG.WPF.English.Model;
using RG.WPF.Toolkit.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;

namespace Com.Zenvelin.WhiteBoard
{
	/// <summary>
	/// WhiteBoardCanvas.xaml 的交互逻辑
	/// </summary>
	public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas
	{
		/// <summary>
		/// Adds one image atom per file path. With isAppPic the window is shown and activated, and
		/// each source file is deleted once its image is created. With isResource placement follows
		/// the cloud stepping point; otherwise it follows the last local insert point. Exceptions
		/// are logged, not thrown.
		/// </summary>
		public void AddImages(bool isAppPic, bool isResource = false, params string[] files)
		{
			// This early return sits outside the try block, so for a null or empty array the
			// finally block never runs and InInserting is left as it was.
			if (files == null || files.Count() < 1)
			{
				return;
			}
			if (isAppPic)
			{
				if (GlobalConfig.IsScreen == true)
				{
					Window.GetWindow(this).WindowState = WindowState.Maximized;
				}
				Window.GetWindow(this).Visibility = Visibility.Visible;
				Window.GetWindow(this).Activate();
				SetActiveTool("pointer");
			}
			try
			{
				log.Debug("AddImages Begin：图片数量：" + files.Count());
				CheckSlideScal(2.4);
				InInserting = true;
				double width = Image.DefaultMaxSize.Width;
				double height = Image.DefaultMaxSize.Height;
				Point nextLocation = new Point(0.0, 0.0);
				int padding = 0;
				int imageCount = files.Count();
				// Grid shape for the layout: five images give rows = 4/3+1 = 2 and columns = 3;
				// seven give rows = 3 and columns = 3.
				int rows = (imageCount - 1) / 3 + 1;
				int columns = Math.Min(imageCount, 3);
				Point ptrectInsert = new Point(12.0, 52.0);
				// Picks the cell size by count: one image uses AddOneImgSize, two use
				// AddTwoImgSize with padding 42, three to six use AddLessSixImgSize with padding
				// 10, more use DefaultMaxSize; ptrectInsert is the lowest origin allowed.
				switch (imageCount)
				{
				case 1:
					width = Image.AddOneImgSize.Width;
					height = Image.AddOneImgSize.Height;
					break;
				case 2:
					width = Image.AddTwoImgSize.Width;
					height = Image.AddTwoImgSize.Height;
					padding = 42;
					break;
				case 3:
					width = Image.AddLessSixImgSize.Width;
					height = Image.AddLessSixImgSize.Height;
					padding = 10;
					break;
				case 4:
				case 5:
				case 6:
					width = Image.AddLessSixImgSize.Width;
					height = Image.AddLessSixImgSize.Height;
					// imageCount is rewritten to 4 for any count from four to six, and to 7 above six,
					// so LastInsertImgCount compares size buckets rather than exact counts.
					imageCount = 4;
					padding = 10;
					ptrectInsert = new Point(13.0, 57.0);
					break;
				default:
					width = Image.DefaultMaxSize.Width;
					height = Image.DefaultMaxSize.Height;
					imageCount = 7;
					padding = 10;
					// Above six images the minimum Y is minus half a cell height, so a tall grid
					// may start above the top edge of the canvas.
					ptrectInsert = new Point(0.0, 0.0 - height / 2.0);
					break;
				}
				// Only half the padding enters the centring sum: 42 becomes 21 and 10 becomes 5.
				padding /= 2;
				// Centres the grid of up to three columns by its rows; if the canvas is too small
				// the origin is clamped to ptrectInsert. Example: three images of width w with
				// padding 5 start at (ActualWidth - 3*(w+5))/2, or at 12 when that is smaller.
				nextLocation = new Point(Math.Max((base.ActualWidth - (width + (double)padding) * (double)columns) / 2.0, ptrectInsert.X), Math.Max((base.ActualHeight - (height + (double)padding) * (double)rows) / 2.0, ptrectInsert.Y));
				if (!isResource && !isAppPic)
				{
					// The centred origin is used again when there is no previous point, the page
					// changed, the stored page id is empty, or the size bucket differs from the
					// last call. Otherwise a multi-image insert moves 32 units further down and
					// right. Inserting three images twice on one page puts the second grid at the
					// first origin plus (32, 32), and a third time at plus (64, 64).
					if (LastInsertImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId) || LastInsertImgCount != imageCount)
					{
						LastInsertImgPoint = nextLocation;
						LastSlidePageId = CurPage.Id;
					}
					else if (imageCount > 1)
					{
						LastInsertImgPoint += new Vector(32.0, 32.0);
						nextLocation = LastInsertImgPoint;
					}
				}
				// A batch undo list gathers one undo object per image so that the whole insert is
				// undone as one step.
				UndoRedoList undoRedoList = new UndoRedoList
				{
					EActionType = ActionType.batch
				};
				ShapesEventData shapesEventData = new ShapesEventData(this);
				int imageIndex = 0;
				string[] array = files;
				foreach (string file in array)
				{
					// A file that yields no image is skipped without advancing imageIndex, so the
					// next image takes the cell it would have used.
					Image image = CreateImage(file, (int)width, (int)height, isAppPic);
					if (image == null)
					{
						log.Debug("生成图片为null...");
						continue;
					}
					image.Owner = this;
					// Cell offset inside the grid: column is imageIndex % 3 and row is imageIndex / 3,
					// each step being the cell size plus 8. The fifth image (imageIndex = 4) sits at
					// column 1, row 1.
					Point point = nextLocation + new Vector((width + 8.0) * (double)(imageIndex % 3), (height + 8.0) * (double)(imageIndex / 3));
					float divWidth = 0f;
					// The non-zero divWidth applies to app pictures, or to a single image inserted
					// right after a single-image insert. LastInsertImgCount still holds the
					// previous call's bucket here because it is only updated after the loop.
					if ((files.Count() == 1 && LastInsertImgCount == 1) | isAppPic)
					{
						divWidth = Image.DivSize.Width;
						image.IsAppImage = isAppPic;
					}
					// GetRandomLocation gives an offset inside the cell, which is added to the
					// cell's top-left point.
					point = GetRandomLocation(width, height, image.Width, image.Height, divWidth) + new Vector(point.X, point.Y);
					if (isResource)
					{
						// Resource images step one by one: the first image on a new page keeps its
						// grid point, and each later one in the same call lands 32 units past the
						// previous one, so the grid positions are overridden.
						if (LastCloudImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId))
						{
							LastCloudImgPoint = point;
							LastSlidePageId = CurPage.Id;
						}
						else
						{
							LastCloudImgPoint += new Vector(32.0, 32.0);
							point = LastCloudImgPoint;
						}
						SetActiveTool("pointer");
					}
					image.Location = point;
					Com.Zenvelin.MateFiles.Pages.Atom atom = new Com.Zenvelin.MateFiles.Pages.Atom
					{
						Shape = image
					};
					AddIAtom(atom);
					undoRedoList.Add(CreateUndoObject(atom));
					ShapeEventData shapeEventData = new ShapeEventData((long)MsgType.ShapeAdd, atom, this)
					{
						PageId = CurPage.Id,
						ShapeIndex = -1
					};
					// The original path is recorded in UpFiles under the atom id before Href is
					// overwritten with that id; swapping these two lines would record the id
					// instead of the path.
					shapeEventData.UpFiles.Add(atom.Id, image.Href);
					image.Href = atom.Id;
					shapesEventData.Add(shapeEventData);
					imageIndex++;
					// Only the last image added becomes the selection once the loop reaches the
					// file count.
					if (imageIndex == files.Count())
					{
						SelectAtom = atom;
						RefleshSeletion();
					}
					// DoEvents lets the dispatcher process pending work between images, so each
					// one appears as it is added.
					DispatcherHelper.DoEvents();
					if (isAppPic)
					{
						Task.Run(delegate
						{
							FileUtil.DeleteFile(file);
						});
					}
				}
				if (!isResource && !isAppPic)
				{
					// Resource and app inserts leave the stored bucket untouched, so only plain
					// local inserts affect the stepping check in later calls.
					LastInsertImgCount = imageCount;
				}
				if (undoRedoList.Count > 0)
				{
					// When every file failed, the empty batch is not pushed, so undo gains no
					// empty step.
					PushNewUro2UndoList(undoRedoList);
				}
				// One event carries the ShapeAdd data for every image added in this call.
				EventBus.GetInstance().AsycTriggerId(shapesEventData);
				log.Debug("AddImages End...");
			}
			catch (Exception ex)
			{
				log.Error("AddImages: " + ex);
			}
			finally
			{
				// The reset runs 100 ms later on a pool thread, and also after a logged exception.
				Task.Delay(100).ContinueWith(delegate
				{
					InInserting = false;
				});
			}
		}

		/// <summary>
		/// Adds one image atom with a fixed size of 1534 by 863, centred on the canvas and clamped
		/// at zero. It shares LastCloudImgPoint and LastSlidePageId with the resource path of
		/// AddImages, so the two step from the same point. Returns the atom, or null for a null id
		/// or after a logged exception.
		/// </summary>
		public Com.Zenvelin.MateFiles.Pages.IAtom AddCloudImages(string pictureId)
		{
			if (pictureId == null)
			{
				return null;
			}
			try
			{
				CheckSlideScal(2.4);
				double width = Image.AddOneImgSize.Width;
				double height = Image.AddOneImgSize.Height;
				Point point = new Point(Math.Max((base.ActualWidth - width) / 2.0, 0.0), Math.Max((base.ActualHeight - height) / 2.0, 0.0));
				log.Debug("AddCloudImages Begin：");
				Image image = new Image();
				image.Owner = this;
				UndoRedoList undoRedoList = new UndoRedoList
				{
					EActionType = ActionType.batch
				};
				ShapesEventData shapesEventData = new ShapesEventData(this);
				// The first cloud image on a page stays centred; each later one on the same page
				// moves 32 units down and right from the previous one.
				if (LastCloudImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId))
				{
					LastCloudImgPoint = point;
					LastSlidePageId = CurPage.Id;
				}
				else
				{
					LastCloudImgPoint += new Vector(32.0, 32.0);
					point = LastCloudImgPoint;
				}
				Com.Zenvelin.MateFiles.Pages.Atom atom = new Com.Zenvelin.MateFiles.Pages.Atom
				{
					Shape = image,
					Location = point,
					Height = 863.0,
					Width = 1534.0
				};
				AddIAtom(atom);
				undoRedoList.Add(CreateUndoObject(atom));
				ShapeEventData shapeEventData = new ShapeEventData((long)MsgType.ShapeAdd, atom, this)
				{
					PageId = CurPage.Id,
					ShapeIndex = -1
				};
				shapeEventData.UpFiles.Add(atom.Id, image.Href);
				shapesEventData.Add(shapeEventData);
				SelectAtom = atom;
				RefleshSeletion();
				DispatcherHelper.DoEvents();
				if (undoRedoList.Count > 0)
				{
					PushNewUro2UndoList(undoRedoList);
				}
				EventBus.GetInstance().AsycTriggerId(shapesEventData);
				// The pointer tool is activated after the event is raised, leaving the new atom
				// selected for moving.
				SetActiveTool("pointer");
				log.Debug("AddCloudImages End...");
				return atom;
			}
			catch (Exception ex)
			{
				log.Error("AddCloudImages: " + ex);
				return null;
			}
			finally
			{
				Task.Delay(100).ContinueWith(delegate
				{
					InInserting = false;
				});
			}
		}

		/// <summary>
		/// Takes a JSON PhotoMsg from the phone and adds a placeholder image atom for each entry,
		/// flagged IsDownLoading, with Href set to the entry's file id. Each entry is stored with
		/// its atom in AppReceivePhotoDic. Null, empty or entry-less messages do nothing.
		/// </summary>
		public void AddAppToWhriteBoardImages(string imageMsg)
		{
			try
			{
				if (!IsLoadAtom)
				{
					log.Debug("Loading UpdatePageAtom");
					// While the page atoms are not loaded, the call retries on the dispatcher
					// every 100 ms with the same message; the finally block still schedules its
					// reset on each pass.
					Task.Delay(100).ContinueWith((Task t) => Application.Current.Dispatcher.BeginInvoke((Action)delegate
					{
						AddAppToWhriteBoardImages(imageMsg);
					}));
				}
				else
				{
					if (string.IsNullOrEmpty(imageMsg))
					{
						return;
					}
					PhotoMsg photoMsg = JsonConvert.DeserializeObject<PhotoMsg>(imageMsg);
					if (photoMsg == null || photoMsg.Images == null || photoMsg.Images.Count() < 1)
					{
						return;
					}
					if (GlobalConfig.IsScreen == true)
					{
						Window.GetWindow(this).WindowState = WindowState.Maximized;
					}
					Window.GetWindow(this).Visibility = Visibility.Visible;
					Window.GetWindow(this).Activate();
					SetActiveTool("pointer");
					log.Debug("AddAppToWhriteBoardImages Begin：图片数量：" + photoMsg.Images.Count());
					CheckSlideScal(2.4);
					InInserting = true;
					double width = Image.DefaultMaxSize.Width;
					double height = Image.DefaultMaxSize.Height;
					Point nextLocation = new Point(0.0, 0.0);
					int padding = 0;
					int imageCount = photoMsg.Images.Count();
					int rows = (imageCount - 1) / 3 + 1;
					int columns = Math.Min(imageCount, 3);
					Point ptrectInsert = new Point(12.0, 52.0);
					switch (imageCount)
					{
					case 1:
						width = Image.AddOneImgSize.Width;
						height = Image.AddOneImgSize.Height;
						break;
					case 2:
						width = Image.AddTwoImgSize.Width;
						height = Image.AddTwoImgSize.Height;
						padding = 42;
						break;
					case 3:
						width = Image.AddLessSixImgSize.Width;
						height = Image.AddLessSixImgSize.Height;
						padding = 10;
						break;
					case 4:
					case 5:
					case 6:
						width = Image.AddLessSixImgSize.Width;
						height = Image.AddLessSixImgSize.Height;
						imageCount = 4;
						padding = 10;
						ptrectInsert = new Point(13.0, 57.0);
						break;
					default:
						width = Image.DefaultMaxSize.Width;
						height = Image.DefaultMaxSize.Height;
						imageCount = 7;
						padding = 10;
						ptrectInsert = new Point(0.0, 0.0 - height / 2.0);
						break;
					}
					padding /= 2;
					nextLocation = new Point(Math.Max((base.ActualWidth - (width + (double)padding) * (double)columns) / 2.0, ptrectInsert.X), Math.Max((base.ActualHeight - (height + (double)padding) * (double)rows) / 2.0, ptrectInsert.Y));
					// Same stepping rule as local inserts, but with its own point, page id and
					// count fields, so phone inserts and local inserts step separately.
					if (LastAppImgPoint == default(Point) || LastAppSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastAppSlidePageId) || imageCount != LastAppImgCount)
					{
						LastAppImgPoint = nextLocation;
						LastAppSlidePageId = CurPage.Id;
					}
					else if (imageCount > 1)
					{
						LastAppImgPoint += new Vector(32.0, 32.0);
						nextLocation = LastAppImgPoint;
					}
					UndoRedoList undoRedoList = new UndoRedoList
					{
						EActionType = ActionType.batch
					};
					ShapesEventData shapesEventData = new ShapesEventData(this);
					int imageIndex = 0;
					foreach (ImageMsg image in photoMsg.Images)
					{
						image.PageId = CurPage.Id;
						// Oversized entries shrink by the larger ratio so they fit the cell and
						// keep their shape. For a 400 by 300 cell, an 800 by 300 photo gives
						// ratios 2 and 1, scale 2, and becomes 400 by 150. Smaller photos keep
						// their size.
						if (image.Width > (int)width || image.Height > (int)height)
						{
							double widthRatio = ((double)image.Width / (int)width);
							double scale = Math.Max((double)image.Height / (int)height, widthRatio);
							image.Height = (int)Math.Round((double)image.Height / scale);
							image.Width = (int)Math.Round((double)image.Width / scale);
						}
						Image image2 = new Image
						{
							Height = image.Height,
							Width = image.Width
						};
						image2.Owner = this;
						Point point = nextLocation + new Vector((width + 8.0) * (double)(imageIndex % 3), (height + 8.0) * (double)(imageIndex / 3));
						float divWidth = 0f;
						// Unlike AddImages, divWidth depends only on a single photo following a
						// single-photo insert, even though every image here is an app image.
						if (photoMsg.Images.Count() == 1 && LastAppImgCount == 1)
						{
							divWidth = Image.DivSize.Width;
						}
						point = GetRandomLocation(width, height, image2.Width, image2.Height, divWidth) + new Vector(point.X, point.Y);
						image2.IsAppImage = true;
						image2.Location = point;
						Com.Zenvelin.MateFiles.Pages.Atom atom = new Com.Zenvelin.MateFiles.Pages.Atom
						{
							Shape = image2
						};
						AddIAtom(atom);
						undoRedoList.Add(CreateUndoObject(atom));
						ShapeEventData shapeEventData = new ShapeEventData((long)MsgType.ShapeAdd, atom, this)
						{
							PageId = CurPage.Id,
							ShapeIndex = -1
						};
						// Here Href is set to the file id before being recorded in UpFiles, so
						// UpFiles maps the atom id to the file id.
						image2.Href = image.FileId;
						shapeEventData.UpFiles.Add(atom.Id, image2.Href);
						image2.IsDownLoading = true;
						shapesEventData.Add(shapeEventData);
						imageIndex++;
						if (imageIndex == photoMsg.Images.Count())
						{
							SelectAtom = atom;
							RefleshSeletion();
						}
						DispatcherHelper.DoEvents();
						image.sortTime = DateTime.Now;
						log.Debug("AppReceivePhotoDic 手机上传图片添加占位图");
						AppReceivePhotoDic.Add(image, atom);
					}
					// The bucket is stored on every completed pass, including single-photo
					// inserts.
					LastAppImgCount = imageCount;
					if (undoRedoList.Count > 0)
					{
						PushNewUro2UndoList(undoRedoList);
					}
					EventBus.GetInstance().AsycTriggerId(shapesEventData);
					log.Debug("AddAppToWhriteBoardImages End...");
				}
			}
			catch (Exception ex)
			{
				log.Error("AddAppToWhriteBoardImages: " + ex);
			}
			finally
			{
				Task.Delay(100).ContinueWith(delegate
				{
					InInserting = false;
				});
			}
		}

		/// <summary>
		/// Adds one text atom at the given point with a single undo entry rather than a batch; the
		/// event leaves ShapeIndex at its default.
		/// </summary>
		public void AddText(string szText, Point point)
		{
			Com.Zenvelin.MateFiles.Pages.Atom atom = new Com.Zenvelin.MateFiles.Pages.Atom(CreateText(szText))
			{
				Location = point
			};
			AddIAtom(atom);
			PushNewUro2UndoList(CreateUndoObject(atom));
			EventBus.GetInstance().AsycTriggerId(new ShapeEventData((long)MsgType.ShapeAdd, atom, this)
			{
				PageId = CurPage.Id
			});
		}

		public void CleanPen(bool fromCloud = false)
		{
			UndoRedoList undoRedoList = new UndoRedoList
			{
				EActionType = ActionType.batch
			};
			// Walking from the last index down means removing a shape does not shift the indices
			// still to be visited; with shapes A, line B, line C, C goes first, then B, and A is
			// untouched.
			for (int shapeIndex = CurPage.ShapeCount - 1; shapeIndex > -1; shapeIndex--)
			{
				IAtom atom = CurPage[shapeIndex];
				if (atom.Shape is LineShape)
				{
					RemoveIAtom(atom);
					undoRedoList.Add(CreateUndoObject(atom, ActionType.delete));
				}
			}
			// Event 114 is raised only when at least one line was removed and the call did not
			// come from the cloud.
			if (undoRedoList.Count > 0)
			{
				PushNewUro2UndoList(undoRedoList);
				if (!fromCloud)
				{
					EventBus.GetInstance().AsycTriggerId(new ShapeEventData(114L, null, this)
					{
						PageId = CurPage.Id
					});
				}
			}
			// Pen tool activation and the SendDotModel call are skipped for cloud-driven calls.
			if (!fromCloud)
			{
				SetActiveTool(InkType.pen.ToString() ?? "");
				GernerMethod.SendDotModel(DotOperaType.L5_IF_SPEC_NODE, new object[0]);
			}
		}

		/// <summary>
		/// Removes the atom with the given id and returns the index it held before removal, or -1
		/// when no atom has that id. The selection is cleared first if it pointed at that atom. No
		/// undo entry is recorded.
		/// </summary>
		public int Delete(string shapeid, bool byCloud = false)
		{
			IAtom atom = CurPage.Find((IAtom x) => x.Id == shapeid);
			if (atom == null)
			{
				return -1;
			}
			int result = CurPage.IndexOf(atom);
			if (SelectAtom == atom)
			{
				SelectAtom = null;
				RefleshSeletion();
			}
			RemoveIAtom(atom);
			return result;
		}

		/// <summary>
		/// Applies an incoming atom to its copy on the page, matched by id, and returns that copy's
		/// index, or -1 when no match exists. Class tools are updated in place; other atoms are
		/// swapped in at the same index when they differ.
		/// </summary>
		public int Update(IAtom atom)
		{
			int result = -1;
			if (atom is ClassToolBase classToolBase)
			{
				if (!(CurPage.Find((IAtom x) => x.Id == atom.Id) is ClassToolBase classToolBase2))
				{
					Console.WriteLine("new id " + atom.Id);
					return result;
				}
				double widthChange = Math.Abs(classToolBase2.RealWidth - classToolBase.RealWidth);
				double heightChange = Math.Abs(classToolBase2.RealHeight - classToolBase.RealHeight);
				int editType = -1;
				// A size change over 0.001 counts as edit type 9, otherwise a move over 0.1 counts
				// as type 5; below both, only the data is copied and there is no MoveTo or
				// refresh.
				if (widthChange > 0.001 || heightChange > 0.001)
				{
					editType = 9;
				}
				else if ((classToolBase.Location - classToolBase2.Location).Length > 0.1)
				{
					editType = 5;
				}
				else
				{
					classToolBase2.UpdateData(classToolBase.Info);
				}
				if (editType != -1)
				{
					Rect rect = new Rect(classToolBase.Location.X, classToolBase.Location.Y, classToolBase.RealWidth, classToolBase.RealHeight);
					classToolBase2.UpdateData(classToolBase.Info);
					// When both are word cards and their Mode differs, MoveTo gets 999 instead of
					// the size or move type.
					if (classToolBase2 is WordCard wordCard && classToolBase is WordCard wordCard2 && wordCard.Mode != wordCard2.Mode)
					{
						classToolBase2.MoveTo(rect, 999);
					}
					else
					{
						classToolBase2.MoveTo(rect, editType);
					}
					classToolBase2.Dirty = true;
					classToolBase2.Update();
					RefleshSeletion();
				}
				result = CurPage.IndexOf(classToolBase2);
			}
			else
			{
				IAtom iAtom = CurPage.Find((IAtom x) => x.Id == atom.Id);
				if (iAtom == null)
				{
					return result;
				}
				result = CurPage.IndexOf(iAtom);
				IAtom iAtom2 = null;
				// For a line shape, the atom named by the existing line's ParentId is looked up
				// and passed to InsertIAtom with the replacement.
				if (atom.Shape is LineShape)
				{
					if (iAtom.Shape is LineShape lineShape)
					{
						iAtom2 = CurPage.Finds((IAtom p) => p.Id == lineShape.ParentId).FirstOrDefault();
					}
				}
				if (!iAtom.Equals(atom))
				{
					if (iAtom == SelectAtom)
					{
						SelectAtom.IsSelected = false;
						SelectAtom = null;
						RefleshSeletion();
					}
					RemoveIAtom(iAtom);
					// The replacement takes over the old shape's UnionAtoms, and curAtomClone
					// keeps the replaced atom.
					atom.Shape.UnionAtoms = iAtom.Shape.UnionAtoms;
					InsertIAtom(result, atom, iAtom2);
					curAtomClone = iAtom;
				}
				// UpdateIAtom runs whether or not the atom was replaced.
				UpdateIAtom(atom);
			}
			return result;
		}

		/// <summary>
		/// Lays out character cards centred across the canvas. Up to seven characters make one
		/// selected row at 38% of the height, starting at x = (ActualWidth - 270*(n-1) - 413)/2; on
		/// a 1920-wide canvas three characters start at 483.5. Longer text puts its first seven in
		/// an unselected row at 5% of the height and the next seven in a selected row at 48%;
		/// characters past fourteen are not added. Empty data gives an editable Part-mode card at a
		/// random location.
		/// </summary>
		public void AddHanziTool(string data = "", bool isJson = false, bool isSecondLine = false)
		{
			double x = base.ActualWidth * 0.38;
			double y = base.ActualHeight * 0.38;
			if (data.Length >= 1)
			{
				if (data.Length > 7)
				{
					x = (base.ActualWidth - 1620.0 - 371.0) / 2.0;
					y = base.ActualHeight * 0.05;
					string text = data.Substring(0, 7);
					AddHanziTool(text, new Point(x, y), false, false, CharacterMode.First);
					// The second row takes the remaining characters, capped at seven: ten
					// characters leave three for it.
					string text2 = data.Substring(7, (data.Length - 7) > 7 ? 7 : (data.Length - 7));
					x = (base.ActualWidth - 270.0 * (double)(text2.Length - 1) - 413.0) / 2.0;
					y = base.ActualHeight * 0.48;
					AddHanziTool(text2, new Point(x, y), true, false, CharacterMode.First);
				}
				else
				{
					x = (base.ActualWidth - 270.0 * (double)(data.Length - 1) - 413.0) / 2.0;
					AddHanziTool(data, new Point(x, y), true, false, CharacterMode.First);
				}
			}
			else
			{
				Point randomLocation = GetRandomLocation(396.0, 414.0, 0.05f);
				AddHanziTool(data, randomLocation, true, true, CharacterMode.Part);
				IsHanziEditing = true;
			}
		}

		/// <summary>
		/// Clears the selection, adds a card with an undo entry, then either selects it or marks
		/// FirstSelected false. CloudUpdate is used here instead of raising an EventBus event.
		/// </summary>
		private void AddHanziTool(string data, Point point, bool selected = true, bool focus = true, CharacterMode mode = CharacterMode.First)
		{
			SelectAtom = null;
			HanziCard atom = new HanziCard(data, this, CurPage.PagePara, point, mode, isJson: false, default(Rect));
			AddIAtom(atom);
			PushNewUro2UndoList(CreateUndoObject(atom));
			if (selected)
			{
				atom.IsSelected = selected;
				SelectAtom = atom;
				RefleshSeletion();
			}
			else
			{
				atom.FirstSelected = false;
			}
			CloudUpdate(atom);
		}

		/// <summary>
		/// Adds a card at the rectangle's position and size with no undo entry, no selection and no
		/// CloudUpdate, and releases the character control's focus.
		/// </summary>
		public void PPTAddHanziTool(string data, Rect rect)
		{
			HanziCard atom = new HanziCard(data, this, CurPage.PagePara, rect.Location, CharacterMode.First, isJson: false, rect);
			AddIAtom(atom);
			atom.FirstSelected = false;
			atom.CharacterControl.ReleaseFocus();
		}

		/// <summary>
		/// Adds a letter grid at a random location for a 460 by 226 area. PPT inserts get no undo
		/// entry, and the undo object is created before AddIAtom is called. An unselected grid is
		/// put into the Default edit mode.
		/// </summary>
		public void AddSiXianSanGe(string data = "", bool isJson = false, Rect rect = default(Rect), bool isSelected = true, bool isPPT = false)
		{
			Point randomLocation = GetRandomLocation(460.0, 226.0, 0.05f);
			Letter letter = new Letter(data, this, CurPage.PagePara, randomLocation, isJson, rect);
			if (!isPPT)
			{
				PushNewUro2UndoList(CreateUndoObject(letter));
			}
			AddIAtom(letter);
			if (isSelected)
			{
				SelectAtom = letter;
				IsKeyboardInput = false;
			}
			else
			{
				letter.ClassToolEditMode = ClassToolEditMode.Default;
			}
			CloudUpdate(letter);
		}

		/// <summary>
		/// Shows the shared dictionary window without blocking, owned by this canvas's enclosing
		/// window and not kept on top.
		/// </summary>
		public void ShowECDict()
		{
			Window owner = TreeHelper.TryFindParent<Window>(this);
			ECDictWindow instance = ECDictWindow.Instance;
			instance.Owner = owner;
			instance.MyOwner = this;
			instance.Topmost = false;
			instance.Show();
		}

		/// <summary>
		/// Trims the text, wraps it in a WordControl, and passes it to the overload with null as
		/// its second argument.
		/// </summary>
		public void AddECDict(string data = "", bool isJson = false, Rect rect = default(Rect), bool isSelected = true)
		{
			WordControl wc = new WordControl(data.Trim(), isJson);
			AddECDict(wc, null, rect, isSelected);
		}
	}
}
