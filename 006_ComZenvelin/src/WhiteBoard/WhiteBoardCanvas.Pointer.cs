/*
 * Handles mouse, touch and stylus input for the whiteboard canvas. Single contacts become
 * BoardMouseDown, BoardMouseMove and BoardMouseUp calls, and two or more touches drive canvas
 * roaming, which checks the tracked movement to decide when to start scaling. OnStylusMove fills
 * movePoints and MovePointsLists for each device id, and CanvasRoaming reads those histories along
 * with lastLen, readyToScale, readyToScaleKList and moveLenLists. A broad single contact switches
 * to a temporary eraser in CheckSetEraserSize, and ResetTempEraTool undoes it when the owning
 * contact lifts. inputDevice records which device owns the current stroke, and moves from other
 * devices are mostly ignored while it is set and in range.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.Page;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using ShapeType = Com.Zenvelin.MateFiles.Shapes.ShapeType;
using Com.Zenvelin.Plugin.PageControl;
using Com.Zenvelin.Plugin.Pages;
using Com.Zenvelin.Plugin.Tools;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.View.Action;
using log4net;
using RG.WPF.Chinese;
using RG.WPF.EventCore;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Controls.Primitives;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.Toolkit.Controls;
using Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard
{
	public partial class WhiteBoardCanvas : System.Windows.Controls.Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Called with begin true on a multi-touch down and without it on later moves. It measures
		/// the first two touches and passes the current center and the ratio
		/// length/lastLen*downSlideScale to the CanvasRoaming(Point, double, int) overload. Until
		/// readyToScale is set, it runs a series of checks that can switch the gesture into
		/// scaling.
		/// </summary>
		private void CanvasRoaming(int id, int time, bool begin = false)
		{
			if (!CanRoaming)
			{
				return;
			}
			// There is no roaming while an atom is selected, while the lasso is active, or in pen
			// mode with at most one touch.
			if (SelectAtom != null || (IsPen && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1) || IsLasso)
			{
				return;
			}
			// There is no roaming while the temporary eraser from CheckSetEraserSize is active.
			if (tempEraTool != null)
			{
				return;
			}
			// The loop breaks once two points are collected. For example, (0,0) and (30,40) give
			// the center (15,20) and the length 50.
			List<Point> list = new List<Point>();
			foreach (TouchDevice current in this.TouchesOver)
			{
				list.Add(current.GetTouchPoint(this).Position);
				if (list.Count > 1)
				{
					break;
				}
			}
			Point center = GetCenter(list);
			double length = GetLength(list);
			// This is the relative change against the baseline lastLen, not against the previous
			// move. For example, lastLen 50 and length 65 give 0.3.
			double changeRate = System.Math.Abs(length - lastLen) / lastLen;
			if (!readyToScale)
			{
				log.Debug(string.Format("id is {4} , len is {0} , k is {3} point1 is {1} , point2 is {2}", length, list[0], list[1], changeRate, id));
			}
			lastPoint = center;
			// A new gesture, or a gesture with no valid baseline, only records the baseline and
			// starts roaming from the center. readyToUpdateCanvas starts true only on pages with
			// at most 200 atoms.
			if (begin || lastLen <= 0.0)
			{
				lastLen = length;
				StartRoaming(center);
				readyToUpdateCanvas = curPage.Atoms.Count <= 200;
				return;
			}
			if (!readyToScale)
			{
				// Once the first tracked device has more than 10 recorded points,
				// readyToUpdateCanvas is forced on, even on large pages.
				if (!readyToUpdateCanvas && System.Linq.Enumerable.FirstOrDefault<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists).Value.Count > 10)
				{
					readyToUpdateCanvas = true;
				}
				// Any of the pinch checks below sets readyToScale and passes the scale ratio at
				// once.
				if (CheckIsFirstFourTimesReadyToScale(changeRate))
				{
					readyToScale = true;
					CanvasRoaming(center, length / lastLen * downSlideScale, id);
					return;
				}
				if (CheckIsDifferentWayInFourPoint())
				{
					log.Debug("前4个点方向相反 进入缩放");
					readyToScale = true;
					CanvasRoaming(center, length / lastLen * downSlideScale, id);
					return;
				}
				// This runs after one id has collected 10 lengths that all change in one
				// direction. The overall directions of the first two device histories then decide,
				// and any difference, including perpendicular directions, enters scaling.
				if (CheckIsLenisIncreaseWithID(id, length))
				{
					ApplicationGesture gesture = ApplicationGesture.NoGesture;
					ApplicationGesture gesture2 = ApplicationGesture.NoGesture;
					foreach (KeyValuePair<int, List<Point>> item in System.Linq.Enumerable.ToList<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists))
					{
						Point point = System.Linq.Enumerable.FirstOrDefault<Point>((IEnumerable<Point>)item.Value);
						Point point2 = System.Linq.Enumerable.LastOrDefault<Point>((IEnumerable<Point>)item.Value);
						if (gesture == ApplicationGesture.NoGesture)
						{
							gesture = GetGesture(point, point2);
						}
						else
						{
							gesture2 = GetGesture(point, point2);
							break;
						}
					}
					if (gesture != gesture2)
					{
						log.Debug("单独id变化前10次符合线性变化，且方向不同,进入缩放");
						readyToScale = true;
						CanvasRoaming(center, length / lastLen * downSlideScale, id);
						return;
					}
					log.Debug("单独id变化前10次符合线性变化，但方向相同,不进入缩放" + gesture.ToString() + "   " + gesture2.ToString());
				}
				// A jump of more than 30% from the baseline is only evaluated on events from one
				// chosen device that already has more than 5 points.
				if (changeRate > 0.3)
				{
					if (IsPen && inputDevice == null)
					{
						inputDevice = System.Windows.Input.Stylus.CurrentStylusDevice;
					}
					// roamingID is inputDevice's id when exactly one touch has that id; otherwise
					// it is the first touch's id.
					int roamingID = inputDevice.Id;
					if (System.Linq.Enumerable.Count<TouchDevice>(System.Linq.Enumerable.Where<TouchDevice>(this.TouchesOver, (Func<TouchDevice, bool>)((TouchDevice x) => x.Id == roamingID))) != 1)
					{
						roamingID = System.Linq.Enumerable.FirstOrDefault<TouchDevice>(this.TouchesOver).Id;
					}
					if (id == roamingID && MovePointsLists.ContainsKey(id) && MovePointsLists[id].Count > 5)
					{
						// A straight path enters scaling only when CheckIsSameWay finds the
						// devices moving in opposite directions.
						if (PointUtil.IsPointCanBeLine(MovePointsLists[id].ToArray()))
						{
							if (!CheckIsSameWay())
							{
								log.Debug("K大于0.3 且方向相反 进入缩放");
								readyToScale = true;
								StartRoaming(center);
								lastLen = length;
							}
						}
						else
						{
							// A curved path counts toward scaling. With two touches the counter
							// must exceed 4, so the fifth such event enters scaling. Both branches
							// restart roaming and rebase lastLen, so the ratio passed below starts
							// at downSlideScale.
							readyToScaleNum++;
							if (readyToScaleNum > System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) * 2)
							{
								log.Debug("K大于0.3 连续6次 进入缩放");
								readyToScale = true;
								StartRoaming(center);
								lastLen = length;
							}
						}
					}
				}
				else if (readyToScaleNum > 0)
				{
					// Smaller changes walk the counter back, so only mostly consecutive large
					// jumps reach the threshold.
					readyToScaleNum--;
				}
			}
			if (readyToScale)
			{
				readyToUpdateCanvas = true;
			}
			// The ratio is passed even when no pinch has been detected. For example, length 60
			// over lastLen 50 gives 1.2 times downSlideScale.
			CanvasRoaming(center, length / lastLen * downSlideScale, id);
		}

		/// <summary>
		/// Recursively checks that list[0..n-1] never decreases, and n of 1 is true. For example,
		/// [0.1, 0.2, 0.2, 0.3] with n 4 gives true.
		/// </summary>
		private bool CheckIsIncrease(List<double> list, int n)
		{
			if (n == 1)
			{
				return true;
			}
			return list[n - 1] >= list[n - 2] && CheckIsIncrease(list, n - 1);
		}

		/// <summary>
		/// Recursively checks that list[0..n-1] never increases, and n of 1 is true.
		/// </summary>
		private bool CheckIsDecreaseProgressively(List<double> list, int n)
		{
			if (n == 1)
			{
				return true;
			}
			return list[n - 1] <= list[n - 2] && CheckIsDecreaseProgressively(list, n - 1);
		}

		/// <summary>
		/// Up and Down are bands of ±GestureXLimits around -90 and 90. Left covers angles near
		/// ±180, and Right covers angles near 0. An angle exactly on a band edge, or exactly ±180,
		/// gives NoGesture.
		/// </summary>
		private ApplicationGesture GetGesture(Point point1, Point point2)
		{
			double angle = PointUtil.TwoPointIncludedAngleX(point1, point2);
			if ((-180.0 < angle && angle < -90.0 - Constants.GestureXLimits) || (90.0 + Constants.GestureXLimits < angle && angle < 180.0))
			{
				return ApplicationGesture.Left;
			}
			if (-90.0 + Constants.GestureXLimits < angle && angle < 90.0 - Constants.GestureXLimits)
			{
				return ApplicationGesture.Right;
			}
			if (angle > -90.0 - Constants.GestureXLimits && angle < -90.0 + Constants.GestureXLimits)
			{
				return ApplicationGesture.Up;
			}
			if (angle > 90.0 - Constants.GestureXLimits && angle < 90.0 + Constants.GestureXLimits)
			{
				return ApplicationGesture.Down;
			}
			return ApplicationGesture.NoGesture;
		}

		/// <summary>
		/// Compares the directions, first point to last, of the first two device histories. It
		/// returns false only when they are opposite on one axis, and true when there are fewer
		/// than two histories.
		/// </summary>
		private bool CheckIsSameWay()
		{
			ApplicationGesture gesture = ApplicationGesture.NoGesture;
			ApplicationGesture gesture2 = ApplicationGesture.NoGesture;
			foreach (KeyValuePair<int, List<Point>> item in System.Linq.Enumerable.ToList<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists))
			{
				Point point = System.Linq.Enumerable.FirstOrDefault<Point>((IEnumerable<Point>)item.Value);
				Point point2 = System.Linq.Enumerable.LastOrDefault<Point>((IEnumerable<Point>)item.Value);
				gesture = GetGesture(point, point2);
				if (gesture2 == ApplicationGesture.NoGesture)
				{
					gesture2 = gesture;
					continue;
				}
				return CheckIsSameGesture(gesture2, gesture);
			}
			return true;
		}

		/// <summary>
		/// Collects the first change rates of a gesture, and a zero rate restarts the list as [0].
		/// When the fourth entry arrives and the four never decrease, such as [0, 0.05, 0.08, 0.1],
		/// the first two device directions decide. Once the list has more than 4 entries, the
		/// method returns false until the next reset.
		/// </summary>
		private bool CheckIsFirstFourTimesReadyToScale(double k)
		{
			if (readyToScaleKList.Count <= 4)
			{
				if (k == 0.0)
				{
					readyToScaleKList = new List<double>();
					readyToScaleKList.Add(0.0);
					return false;
				}
				readyToScaleKList.Add(k);
				if (readyToScaleKList.Count == 4 && CheckIsIncrease(readyToScaleKList, 4))
				{
					ApplicationGesture gesture = ApplicationGesture.NoGesture;
					ApplicationGesture gesture2 = ApplicationGesture.NoGesture;
					foreach (KeyValuePair<int, List<Point>> item in System.Linq.Enumerable.ToList<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists))
					{
						// Any history with 3 or fewer points stops the check.
						if (item.Value.Count <= 3)
						{
							log.Debug("点太少 不做处理");
							return false;
						}
						Point point = System.Linq.Enumerable.FirstOrDefault<Point>((IEnumerable<Point>)item.Value);
						Point point2 = System.Linq.Enumerable.LastOrDefault<Point>((IEnumerable<Point>)item.Value);
						if (gesture == ApplicationGesture.NoGesture)
						{
							gesture = GetGesture(point, point2);
						}
						else
						{
							gesture2 = GetGesture(point, point2);
							break;
						}
					}
					// The comparison is exact inequality, so perpendicular directions also count
					// as different.
					if (gesture != gesture2)
					{
						log.Debug("连续4次递增 渐行渐远，且方向不同,进入缩放" + gesture.ToString() + "   " + gesture2.ToString());
						return true;
					}
					log.Debug("连续4次递增 渐行渐远，但方向相同,不进入缩放");
					return false;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Runs only when the first history holds exactly 4 points. It compares each device's
		/// direction from its first point to lastPoint, the current center, and returns false once
		/// two directions are compatible.
		/// </summary>
		private bool CheckIsDifferentWayInFourPoint()
		{
			if (System.Linq.Enumerable.FirstOrDefault<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists).Value.Count == 4)
			{
				ApplicationGesture gesture = ApplicationGesture.NoGesture;
				ApplicationGesture gesture2 = ApplicationGesture.NoGesture;
				foreach (KeyValuePair<int, List<Point>> item in System.Linq.Enumerable.ToList<KeyValuePair<int, List<Point>>>((IEnumerable<KeyValuePair<int, List<Point>>>)MovePointsLists))
				{
					Point point = System.Linq.Enumerable.FirstOrDefault<Point>((IEnumerable<Point>)item.Value);
					Point point2 = System.Linq.Enumerable.LastOrDefault<Point>((IEnumerable<Point>)item.Value);
					gesture = GetGesture(point, lastPoint);
					if (gesture2 == ApplicationGesture.NoGesture)
					{
						gesture2 = gesture;
					}
					else if (CheckIsSameGesture(gesture2, gesture))
					{
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true for equal gestures and for any pair not opposite on one axis, so Left with
		/// Up, or any pair with NoGesture, counts as the same.
		/// </summary>
		private bool CheckIsSameGesture(ApplicationGesture gesture1, ApplicationGesture gesture2)
		{
			if (gesture1 == gesture2)
			{
				return true;
			}
			HashSet<ApplicationGesture> hashSet = new HashSet<ApplicationGesture>();
			hashSet.Add(gesture1);
			hashSet.Add(gesture2);
			if (hashSet.Contains(ApplicationGesture.Left) && hashSet.Contains(ApplicationGesture.Right))
			{
				return false;
			}
			if (hashSet.Contains(ApplicationGesture.Up) && hashSet.Contains(ApplicationGesture.Down))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Records the current two-touch distance under each id. It returns true only on the call
		/// that brings this id's list to exactly 10 entries while every id's list changes in one
		/// direction. After that the list grows to 11 and the method returns false.
		/// </summary>
		private bool CheckIsLenisIncreaseWithID(int id, double len)
		{
			if (moveLenLists.ContainsKey(id))
			{
				if (moveLenLists[id].Count > 10)
				{
					return false;
				}
				moveLenLists[id].Add(len);
				if (moveLenLists[id].Count == 10)
				{
					foreach (KeyValuePair<int, List<double>> item in System.Linq.Enumerable.ToList<KeyValuePair<int, List<double>>>((IEnumerable<KeyValuePair<int, List<double>>>)moveLenLists))
					{
						List<double> value = item.Value;
						int count = item.Value.Count;
						if (!CheckIsDecreaseProgressively(value, count) && !CheckIsIncrease(value, count))
						{
							return false;
						}
					}
					return true;
				}
			}
			else
			{
				moveLenLists.Add(id, new List<double>
				{
					len
				});
			}
			return false;
		}

		/// <summary>
		/// Returns the arithmetic mean of the points, or (0,0) for an empty list.
		/// </summary>
		private Point GetCenter(List<Point> positions)
		{
			if (positions.Count < 1)
			{
				return default(Point);
			}
			double sumX = 0.0;
			double sumY = 0.0;
			for (int i = 0; i < positions.Count; i++)
			{
				sumX += positions[i].X;
				sumY += positions[i].Y;
			}
			return new Point(sumX / (double)positions.Count, sumY / (double)positions.Count);
		}

		/// <summary>
		/// A result of -1 marks fewer than two points.
		/// </summary>
		private double GetLength(List<Point> points)
		{
			if (points.Count < 2)
			{
				return -1.0;
			}
			return PointUtil.Distance(points[0], points[1]);
		}

		/// <summary>
		/// A contact is rejected when its source is inside a Button, ComboBox, ComboBoxItem or
		/// ScrollViewer, or is an InkCanvas.
		/// </summary>
		private bool CheckCanTouch(object obj)
		{
			UIElement element = obj as UIElement;
			if (TreeHelper.TryFindParent<System.Windows.Controls.Button>((DependencyObject)element) != null || TreeHelper.TryFindParent<System.Windows.Controls.ComboBox>((DependencyObject)element) != null || TreeHelper.TryFindParent<System.Windows.Controls.ComboBoxItem>((DependencyObject)element) != null || TreeHelper.TryFindParent<System.Windows.Controls.ScrollViewer>((DependencyObject)element) != null || element is InkCanvas)
			{
				return false;
			}
			return true;
		}

		private void ResetLastObject()
		{
			// Only an Atom is moved, to the fixed location (200000, -1).
			if (LastClipObject != null && LastClipObject is Atom)
			{
				(LastClipObject as IAtom).Location = new Point(200000.0, -1.0);
			}
		}

		/// <summary>
		/// A contact whose bounds exceed MinEraserTouchSize on both sides, measured in window
		/// coordinates, switches to a temporary eraser, but only while exactly one touch is over
		/// the canvas. The method returns true whenever a temporary eraser is active, including one
		/// started by an earlier contact.
		/// </summary>
		public bool CheckSetEraserSize(TouchEventArgs e)
		{
			// In pointer mode, any set IsMicrosoftOpenPPT value turns detection off and returns
			// false, even when an eraser is active.
			if (IsPointer && Constants.IsMicrosoftOpenPPT.HasValue)
			{
				return false;
			}
			bool? isMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT;
			// Detection runs only when the flag is null or false.
			if (!(isMicrosoftOpenPPT.GetValueOrDefault() == true && isMicrosoftOpenPPT.HasValue))
			{
				Size size = e.GetTouchPoint(System.Windows.Window.GetWindow(this)).Bounds.Size;
				log.Debug($"rec_In_Pen.Bounds.Width={size.Width},rec.Bounds.Height={size.Height}");
				if (size.Width > MinEraserTouchSize && size.Height > MinEraserTouchSize && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) == 1)
				{
					GernerMethod.SendDotModel(DotOperaType.ERASER_PEN, new object[0]);
					// Ends the current tool's stroke at the contact and clears inputDevice so the
					// erasing device can claim it.
					ActiveTool.MouseUp(e.GetTouchPoint(this).Position);
					inputDevice = null;
					if (inkControl.IsSupportTurbo)
					{
						log.Debug("先强制关闭书写加速");
						inkControl.StopTurbo(isForced: true);
					}
					// The eraser instance is taken from ToolManager.Tools once and reused until
					// ResetTempEraTool clears it.
					if (tempEraTool == null)
					{
						tempEraTool = (ToolManager.Tools["eraser"] as EraserTool);
					}
					tempEraTool.Start(this);
					// ResetTempEraTool restores the ink control's visibility (only in pen mode)
					// and the atom hit testing changed here.
					this.Cursor = System.Windows.Input.Cursors.None;
					SetEraserSizeRange(isEraserInPen: true);
					((UIElement)inkControl).Visibility = System.Windows.Visibility.Collapsed;
					SetAtomMouseHitTest(false);
					if (IsPointer)
					{
						// In pointer mode, stylus and mouse capture route the following events to
						// this canvas, and the selection is cleared.
						System.Windows.Input.Stylus.Capture(this);
						System.Windows.Input.Mouse.Capture(this);
						CleanSelect();
					}
				}
			}
			return tempEraTool != null;
		}

		private void SetEraserSizeRange(bool isEraserInPen)
		{
			// Nothing happens unless ActiveTool is an EraserTool at that moment.
			EraserTool eraserTool = ActiveTool as EraserTool;
			if (eraserTool != null)
			{
				eraserTool.SetEraserSizeRange(isEraserInPen);
			}
		}

		private void ResetTempEraTool(Point point)
		{
			// Nothing is reset while more than one touch remains over the canvas.
			if (System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) > 1)
			{
				return;
			}
			if (tempEraTool != null)
			{
				log.Debug("ResetTempEraTool:取消画笔模式下的橡皮擦:InkType = " + ToolManager.ActiveTool.InkType);
				if (IsPen)
				{
					((UIElement)inkControl).Visibility = System.Windows.Visibility.Visible;
				}
				// BoardMouseUp finishes the erase stroke at the lift point before the tool is
				// stopped.
				BoardMouseUp(point);
				inputDevice = null;
				// In eraser mode the tool is not stopped, and only the temporary reference is
				// dropped.
				if (!IsEraser)
				{
					tempEraTool.Stop();
				}
				else
				{
					log.Error("之前这里会将橡皮擦重置导致报错：5421");
				}
				tempEraTool = null;
				// Undoes the hit-test and capture changes made by CheckSetEraserSize.
				SetAtomMouseHitTest(true);
				ReleaseAllTouchCaptures();
				System.Windows.Input.Mouse.Capture((IInputElement)null);
				System.Windows.Input.Stylus.Capture((IInputElement)null);
			}
			else
			{
				// Without a temporary eraser, the lift ends canvas roaming.
				EndRoming();
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// Pen mode with at most one touch does nothing here.
			if (IsPen && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1)
			{
				return;
			}
			if (base.IsStylusOver)
			{
				log.Debug("WhiteBoardTools OnMouseDown: Other");
				// While a stylus is over the canvas, single clicks are dropped. The exception is
				// eraser mode with no owning device, where the current stylus device becomes the
				// owner and the click goes on.
				if (IsEraser && inputDevice == null)
				{
					inputDevice = System.Windows.Input.Stylus.CurrentStylusDevice;
				}
				else if (e.ClickCount == 1)
				{
					return;
				}
			}
			else
			{
				log.Debug("WhiteBoardTools OnMouseDown: Mouse");
			}
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (e.ClickCount == 1)
				{
					BoardMouseDown(e.GetPosition(this));
				}
				else
				{
					BoardMouseDoubleDown(e.GetPosition(this));
				}
			}
		}

		protected override void OnPreviewTouchDown(TouchEventArgs e)
		{
			// When a temporary eraser is active and no owning device is in range, the erase stroke
			// starts at the current stylus position. The touch is then marked handled.
			if (CheckSetEraserSize(e))
			{
				if (inputDevice == null || !inputDevice.InRange)
				{
					inputDevice = System.Windows.Input.Stylus.CurrentStylusDevice;
					BoardMouseDown(inputDevice.GetPosition(this));
				}
				log.Debug("WhiteBoardTools OnPreviewTouchDown CheckSetEraserSize:");
				e.Handled = true;
			}
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);
			// This only runs without a temporary eraser. A second or later touch starts roaming
			// with begin true, which sets the baseline distance for later moves.
			if (tempEraTool == null)
			{
				if (IsPen && Constants.IsAltimeter)
				{
					InvokeBoardTouchDown(e);
				}
				if (!(IsPen && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1) && CheckCanTouch(e.OriginalSource))
				{
					log.Debug("WhiteBoardTools OnTouchDown:" + System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver));
					if (System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) > 1)
					{
						CanvasRoaming(e.TouchDevice.Id, e.Timestamp, begin: true);
					}
				}
			}
		}

		protected override void OnStylusDown(StylusDownEventArgs e)
		{
			base.OnStylusDown(e);
			// In pen mode or with a kept lasso, at most one touch returns here, after DownPoint is
			// recorded in PPT mode.
			if (IsPen || (CurrentLassoTool != null && CurrentLassoTool.IsKeep))
			{
				if (IsPPT && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) >= 1)
				{
					DownPoint = e.GetPosition(this);
				}
				if (System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1)
				{
					return;
				}
			}
			// Plain geometry cards and size grips are skipped. A solid geometry card not in View
			// mode is skipped when the contact hits its 3D viewport or visuals.
			if (CheckCanTouch(e.OriginalSource) && !(e.Source is BasePlainGeometryCard) && !(e.Source is BaseSizeGripControl))
			{
				if (e.Source is BaseSolidGeometryCard && (e.Source as BaseSolidGeometryCard).Mode != GeometryMode.View && (e.OriginalSource is System.Windows.Controls.Viewport3D || e.OriginalSource is BaseVisual3D))
				{
					return;
				}
				// The first device becomes inputDevice, as does any device once the owner has left
				// range.
				if (inputDevice == null || !inputDevice.InRange)
				{
					inputDevice = e.StylusDevice;
				}
				IEnumerable<TouchDevice> touchesOver = this.TouchesOver;
				log.Debug("WhiteBoardTools OnStylusDown:" + System.Linq.Enumerable.Count<TouchDevice>(touchesOver));
				// Board input starts only when no touch is over the canvas or the single touch is
				// this stylus device. Two touches, for example, return here.
				if ((System.Linq.Enumerable.Count<TouchDevice>(touchesOver) == 1 && System.Linq.Enumerable.FirstOrDefault<TouchDevice>(touchesOver, (Func<TouchDevice, bool>)((TouchDevice x) => x.Id == e.StylusDevice.Id)) == null) || System.Linq.Enumerable.Count<TouchDevice>(touchesOver) > 1)
				{
					return;
				}
				if (e.TapCount == 1)
				{
					BoardMouseDown(e.GetPosition(this));
				}
				else
				{
					BoardMouseDoubleDown(e.GetPosition(this));
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Mouse moves while a stylus is over the canvas are left to OnStylusMove.
			if (base.IsStylusOver)
			{
				return;
			}
			if (IsPen && tempEraTool == null && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1)
			{
				((FrameworkElement)inkControl).Cursor = System.Windows.Input.Cursors.Pen;
				return;
			}
			Point position = e.GetPosition(this);
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				BoardMouseMove(position);
				return;
			}
			if (e.RightButton == MouseButtonState.Pressed)
			{
				return;
			}
			// With no button pressed, the hovered atom's hit shape and rotation set the cursor,
			// and an empty spot gets Arrow.
			IAtom atom = CurPage.Hit(position, ShapeType.none);
			if (atom != null)
			{
				int hitStyle = atom.HitShape(position);
				UpdateCursor(hitStyle, atom.Rotate);
			}
			else
			{
				this.Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			// In altimeter pen mode, every touch move is forwarded to InvokeBoardTouchMove before
			// base handling.
			if (IsPen && Constants.IsAltimeter)
			{
				InvokeBoardTouchMove(e);
			}
			base.OnTouchMove(e);
		}

		protected override void OnStylusMove(StylusEventArgs e)
		{
			base.OnStylusMove(e);
			this.Cursor = System.Windows.Input.Cursors.None;
			// In PPT pen mode with a touch, only the ink cursor is hidden and processing
			// continues. Pen mode with at most one touch and no temporary eraser stops after
			// hiding it.
			if (IsPPT && IsPen && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) >= 1)
			{
				((FrameworkElement)inkControl).Cursor = System.Windows.Input.Cursors.None;
			}
			else if (IsPen && tempEraTool == null && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1)
			{
				((FrameworkElement)inkControl).Cursor = System.Windows.Input.Cursors.None;
				return;
			}
			else if (!CheckCanTouch(e.OriginalSource))
			{
				return;
			}
			try
			{
				// With the eraser, the first move from a new device, or the first after the owner
				// left range, begins a stroke and binds the device. Later moves continue only for
				// that device.
				if (ActiveTool is EraserTool)
				{
					Point position = e.GetPosition(this);
					if (inputDevice == null || !inputDevice.InRange)
					{
						inputDevice = e.StylusDevice;
						BoardMouseDown(position);
						(ActiveTool as EraserTool).SetCurDevice(inputDevice);
					}
					if (inputDevice != null && inputDevice.Id == e.StylusDevice.Id)
					{
						BoardMouseMove(position);
					}
				}
				else
				{
					Point point = e.GetPosition(this);
					// Other tools record the latest point for each device and its path, skipping
					// consecutive duplicates. These histories feed the direction checks in
					// CanvasRoaming, with stylus ids used as the touch ids.
					movePoints[e.StylusDevice.Id] = point;
					if (MovePointsLists.ContainsKey(e.StylusDevice.Id))
					{
						if (System.Linq.Enumerable.LastOrDefault<Point>((IEnumerable<Point>)MovePointsLists[e.StylusDevice.Id]) != point)
						{
							MovePointsLists[e.StylusDevice.Id].Add(point);
						}
					}
					else
					{
						MovePointsLists.Add(e.StylusDevice.Id, new List<Point>
						{
							point
						});
					}
					// Pointer mode with several touches roams. Multi-pen mode sends every device's
					// move to the board in PPT mode, or roams when ReadyToGesture is set.
					// Otherwise only the owning device moves the tool, and only while it touches
					// the surface.
					if (IsPointer && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) > 1)
					{
						CanvasRoaming(e.StylusDevice.Id, e.Timestamp, begin: false);
					}
					else if (IsMultiPen)
					{
						if (IsPPT)
						{
							BoardMouseMove(point);
						}
						else if (ReadyToGesture)
						{
							CanvasRoaming(e.StylusDevice.Id, e.Timestamp, begin: false);
						}
					}
					else if (!e.InAir && inputDevice != null && inputDevice.Id == e.StylusDevice.Id)
					{
						BoardMouseMove(point);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged, and the move is dropped.
				log.Error("sizeGrip_TouchMove 1", ex);
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			// Follows OnMouseDown: pen mode with one touch and single clicks under a stylus are
			// skipped, and the rest ends the tool stroke.
			if (IsPen && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1)
			{
				return;
			}
			if (base.IsStylusOver)
			{
				log.Debug("WhiteBoardTools OnMouseUp: Other");
				if (e.ClickCount == 1)
				{
					return;
				}
			}
			else
			{
				log.Debug("WhiteBoardTools OnMouseUp: Mouse");
			}
			BoardMouseUp(e.GetPosition(this));
		}

		protected override void OnTouchUp(TouchEventArgs e)
		{
			if (IsPen && Constants.IsAltimeter)
			{
				// In altimeter pen mode, every touch up is forwarded to InvokeBoardTouchUp first.
				InvokeBoardTouchUp(e);
			}
			// Lifting the contact that owns the input ends the temporary eraser or the roaming;
			// the temporary eraser also ends when the last remaining touch lifts.
			if ((inputDevice != null && e.TouchDevice.Id == inputDevice.Id) || (tempEraTool != null && System.Linq.Enumerable.Count<TouchDevice>(this.TouchesOver) <= 1))
			{
				ResetTempEraTool(e.GetTouchPoint(this).Position);
			}
			base.OnTouchUp(e);
			log.Debug("WhiteBoardTools OnTouchUp");
		}
	}
}
