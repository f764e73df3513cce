/*
 * View model for a paged thumbnail list of a FileContent's slide pages that materialises only the
 * rows near the view. CurPages is a lazily built copy of the document's pages, with an empty page
 * appended while pages may be added, and CollectionChanged keeps it in step. ShowPages is the
 * slice of CurPages starting at ShowIndex that the view binds to. WrapMargin pads above and below
 * that slice so scrolling behaves as if every row existed. ShowPages stays empty while ColItem is
 * 0.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.ViewModels
{
	public class PagesModel : NotifyProperty
	{
		public bool IsEnterSpecilWord
        {
			get => isEnterSpecilWord;
			set 
			{
				isEnterSpecilWord = value;
				SetPropretyChanged(this, "IsEnterSpecilWord");
			}
        }

		private bool isEnterSpecilWord;

		public FileContent FileContent
		{
			get
			{
				return fileContent;
			}
			set
			{
				// Assigning the same content again does nothing. Otherwise the handler moves from
				// the old page collection to the new one, and the cache and window are emptied
				// before the rebuild.
				bool flag = fileContent != value;
				if (flag)
				{
					bool flag2 = fileContent != null;
					if (flag2)
					{
						fileContent.SlidePages.CollectionChanged -= SlidePages_CollectionChanged;
					}
					fileContent = value;
					pages = null;
					showPages.Clear();
					bool flag3 = fileContent != null;
					if (flag3)
					{
						fileContent.SlidePages.CollectionChanged += SlidePages_CollectionChanged;
					}
					UpdateCurPages();
				}
			}
		}

		/// <summary>
		/// Builds the cache only after it has been dropped and when content exists. It copies the
		/// document pages and appends SlidePage.Empty while CanAddPage is true. It then marks as
		/// selected each page whose Id matches one in SelectPages and refills the window.
		/// </summary>
		void UpdateCurPages()
        { 
			if (pages == null)
            {
				if (FileContent == null) return;
				pages = new SlidePages(FileContent.SlidePages);
				if(CanAddPage)
					pages.Add(SlidePage.Empty);
                foreach (var selePage in SelectPages)
                {
                    foreach (var page in pages)
					{
						if (selePage.Id == page.Id)
						{
							page.IsSelected = true;
							break;
						}
					}
                }
				OnSlidePagesChanged();
			}
		}

		public SlidePages CurPages
		{
			get
			{
				// Never returns null; without content, each read returns a new empty SlidePages.
				UpdateCurPages();
				bool flag = pages == null;
				SlidePages result;
				if (flag)
				{
					result = new SlidePages();
				}
				else
				{
					result = pages;
				}
				return result;
			}
		}

		public SlidePages ShowPages
		{
			get
			{
                // Every read raises ListIndex so the selection is recomputed against the current
                // window.
                SetPropretyChanged(this, "ListIndex");
				return showPages;
			}
			set
			{
				showPages = value;
			}
		}

		public bool CanAddPage
		{
			get
			{
				// The add-page placeholder is hidden while selection mode is on, whatever
				// canAddPage holds.
				return canAddPage && !IsSelected;
			}
			set
			{
				bool flag = canAddPage != value;
				if (flag)
				{
					pages = null;
					canAddPage = value;
					SetPropretyChanged(this, "CurPages");
					// Setting FileContent to null and back drops the cache and resubscribes. This
					// forces a full rebuild, so the placeholder page appears or disappears.
					FileContent fileContent1 = fileContent;
					FileContent = null;
					FileContent = fileContent1;
					SetPropretyChanged(this, "CanAddPage");
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				bool flag = isSelected != value;
                if (flag)
                {
                    isSelected = value;
                    SetPropretyChanged(this, "IsSelected");
                    // Toggling selection changes CanAddPage only when canAddPage is true, so only
                    // then is the cache rebuilt to add or remove the placeholder.
                    if (canAddPage)
                    {
                        pages = null;
                        showPages.Clear();
						SetPropretyChanged(this, "CurPages");
                    }
                }
			}
		}
        #region

        public int SelectCount 
        { 
            get => selectCount;
            set 
            { 
                selectCount = value;
                SetPropretyChanged(this, "SelectCount");
            }
        }

        public List<SlidePage> SelectPages 
        { 
            get => selectPages;
            set 
            {
                selectPages = value;
            } 
        }
        #endregion

		public Thickness WrapMargin
		{
			get
            {
				return wrapMargin;
            }
			set
            {
				wrapMargin = value;
				SetPropretyChanged(this, "WrapMargin");
			}
		}

		public int SelectIndex
		{
			get
			{
				return selectIndex;
			}
			set
			{
				selectIndex = value;
                SetPropretyChanged(this, "ListIndex");
			}
		}

		public int ListIndex
		{
			get
			{
                // Position of the selection inside the window, never below -1. With showIndex 8,
                // selectIndex 10 gives 2 and selectIndex 5 gives -1. The setter ignores values.
                int result = Math.Max(-1, selectIndex - showIndex);
                Console.WriteLine($"ListIndex:{result}, {selectIndex} - {showIndex} ");
				return result;
			}
			set
			{
			}
		}

		public int ColItem
		{
			get
			{
				return colItem;
			}
			set
			{
				colItem = value;
				OnSlidePagesChanged();
			}
		}

		public int RowItem
		{
			get
			{
				return rowItem;
			}
			set
			{
				rowItem = value;
				OnSlidePagesChanged();
			}
		}

		public int ShowIndex
		{
			get
			{
				return showIndex;
			}
		}

        public Visibility ListViewVisibility
        {
			get => listViewVisibility;
			set 
			{
				listViewVisibility = value;
				SetPropretyChanged(this, "ListViewVisibility");
			}
        }

        private int TotalRows
		{
			get
			{
				bool flag = ColItem > 0;
				int result;
				if (flag)
				{
					// Rows needed for all pages, rounded up: 30 pages at 4 per row need 8 rows.
					// Zero columns gives 0 instead of dividing by zero.
					result = (int)Math.Ceiling((double)CurPages.Count / (double)colItem);
				}
				else
				{
					result = 0;
				}
				return result;
			}
		}

        public void ScrollToLine(int rowIndex)
		{
            if (CurPages == null) return;
            // When every page fits in the visible grid, no padding is needed and the view is
            // pinned to row 0.
            if (CurPages.Count < RowItem * ColItem)
			{
				WrapMargin = new Thickness(0);
				this.rowIndex = 0;
            }
            else
            {
				this.rowIndex = rowIndex;
				Console.WriteLine($"rowIndex：{rowIndex}");
				// Each row counts as 163 pixels. The top margin stands for the rows scrolled past,
				// and the bottom margin for rows after the RowItem + 1 rendered rows. With 8 total
				// rows, RowItem 3 and rowIndex 2, both margins are 326.
				var topLines = Math.Max(163 * rowIndex, 0);
				var botLines = Math.Max(163 * (TotalRows - RowItem - rowIndex - 1), 0);
				WrapMargin = new Thickness(0, topLines, 0, botLines);
			}
			OnSlidePagesChanged();
			Trace.WriteLine("rowIndex:" + rowIndex + ", WrapMargin:" + WrapMargin);
			SetPropretyChanged(this, "ListIndex");
		}

		private void OnSlidePagesChanged()
		{
			// bgnIndex is the first page of the target window; showCount, its size, covers one row
			// more than RowItem.
			var bgnIndex = rowIndex * ColItem;
			bgnIndex.WriteToConsoleLine("OnSlidePagesChanged:[bgnIndex:{0}-rowIndex:{1}]", bgnIndex, rowIndex);
			int showCount = (RowItem + 1) * ColItem;
			if (showCount == 0 || CurPages.Count == 0)
			{
				showPages.Clear();
				SetPropretyChanged(this, "ShowPages");
			}
			else
			{
                lock (showPages)
                {
					// The window is shifted in place, not rebuilt. Moving forward drops pages from
					// the front; moving back inserts earlier pages at the front and drops one from
					// the end each time. The tail is then filled from CurPages and trimmed to
					// showCount. With 4 columns and RowItem 3 (showCount 16), going from row 0 to
					// row 1 removes pages 0 to 3 and appends pages 16 to 19.
					if (bgnIndex > showIndex)
					{

						for (int i = 0; i < bgnIndex - showIndex; i++)
						{
							if (showPages.Count < 1)
							{
								break;
							}
							showPages.RemoveAt(0);
						}
					} else if (bgnIndex < showIndex)
					{
						for (int i = showIndex-1; i > bgnIndex-1; i--)
						{
							if (i > CurPages.Count - 1) 
							{ 
								break; 
							}
							showPages.Insert(0, CurPages[i]);
							showPages.RemoveAt(showPages.Count - 1);
						}
					}
					if (showPages.Count < showCount)
					{
						for (int i = showPages.Count; i < showCount; i++)
						{
							if (bgnIndex + i > CurPages.Count - 1)
							{
								break;
							}
                            showPages.Add(CurPages[bgnIndex + i]);
						}
					}
					// Trimming also shrinks the window when RowItem or ColItem has been lowered.
					while (showPages.Count > showCount)
					{
						showPages.RemoveAt(showPages.Count - 1);
					}
					showIndex = bgnIndex;
                }
				SetPropretyChanged(this, "ShowPages");
			}
			
		}

		private void SlidePages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// With no cache there is nothing to patch; the next CurPages read rebuilds it from the
			// source.
			bool flag = pages == null;
			if (!flag)
			{
				NotifyCollectionChangedAction action = e.Action;
				NotifyCollectionChangedAction notifyCollectionChangedAction = action;
				// Add, Remove, Replace and Move are applied to the cache at the source's indices,
				// which line up because the placeholder sits after all real pages. Any other
				// action, such as Reset, drops the cache instead.
				if (notifyCollectionChangedAction != NotifyCollectionChangedAction.Add)
				{
					if (notifyCollectionChangedAction != NotifyCollectionChangedAction.Remove)
					{
						if (notifyCollectionChangedAction != NotifyCollectionChangedAction.Replace)
						{
							if (notifyCollectionChangedAction != NotifyCollectionChangedAction.Move)
							{
								pages = null;
								showPages.Clear();
							}
							else
							{
								foreach (SlidePage page5 in e.OldItems)
								{
									pages.Remove(page5);
								}
								foreach (SlidePage page6 in e.NewItems)
								{
									pages.Insert(e.NewStartingIndex, page6);
								}
							}
						}
						else
						{
							foreach (SlidePage page in e.OldItems)
							{
								pages.Remove(page);
							}
							foreach (SlidePage page2 in e.NewItems)
							{
								pages.Insert(e.NewStartingIndex, page2);
							}
						}
					}
					else
					{
						foreach (SlidePage page3 in e.OldItems)
						{
							pages.Remove(page3);
						}
					}
				}
				else
				{
					foreach (SlidePage page4 in e.NewItems)
					{
						pages.Insert(e.NewStartingIndex, page4);
					}
				}
				// The window is emptied so the refill takes pages fresh from the patched cache.
				bool flag2 = action == NotifyCollectionChangedAction.Add || action == NotifyCollectionChangedAction.Remove || action == NotifyCollectionChangedAction.Replace || action == NotifyCollectionChangedAction.Move;
				if (flag2)
				{
					showPages.Clear();
				}
				// While the content reports online inserting, the refill and margin update are
				// skipped, but the CurPages notification still fires.
				if (fileContent == null || !fileContent.IsOnLineInserting)
					ScrollToLine(rowIndex);
				SetPropretyChanged(this, "CurPages");
			}
		}

		private bool isSelected;

        private int selectCount;

		private Thickness wrapMargin = new Thickness(0);

		private FileContent fileContent;

		private bool canAddPage = true;

		private SlidePages pages;

		private SlidePages showPages = new SlidePages();

		private int selectIndex;

        /// <summary>
        /// First grid row of the window, set by ScrollToLine.
        /// </summary>
        private int rowIndex = 0;

        /// <summary>
        /// Index in CurPages of the first item in ShowPages.
        /// </summary>
        private int showIndex = 0;

        /// <summary>
        /// Columns per row and visible rows; both start at 0 until the view sets them.
        /// </summary>
        private int colItem = 0;

        private int rowItem = 0;

		private List<SlidePage> selectPages = new List<SlidePage>();

		private Visibility listViewVisibility;
	}
}
