/*
 * Turns PowerPoint shapes into plain rectangles so that points and selection rectangles can be
 * tested against them. ShapeInfo holds a shape's position, size and Rate factor, and caches a Rect
 * built from the unscaled Left, Top, Width and Height. TextBoxInfo adds text bounds. Its BoundRect
 * and per-character cells are multiplied by Rate. The cells are FontSize squares placed in reading
 * order, and GetSelectedText uses them to return the characters whose cells overlap a rectangle.
 * SlideShapeInfo groups a slide's size and Rate with its list of ShapeInfo items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;

namespace MateAddIn.Models
{
    public class ShapeInfo
    {
        public Shape Shape { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }

        public double Height { get; set; }
        public double Width { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }

        public int Type { get; set; }
        public double Rate { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Rect.Empty marks the cache as not yet built.
        /// </summary>
        System.Windows.Rect rect = System.Windows.Rect.Empty;

        public System.Windows.Rect Rect
        {
            get
            {
                // The rect is built on first read and kept. Later changes to Left, Top, Width or
                // Height are not reflected in it.
                if (rect == System.Windows.Rect.Empty)
                {
                    rect = new System.Windows.Rect(Left, Top, Width, Height);
                }
                return rect;
            }
        }

        public bool HitTest(System.Windows.Point point)
        {
            // Rect.Contains includes the edges, so a point on the border counts as a hit.
            return Rect.Contains(point);
        }

        public System.Windows.Rect Intersect(System.Windows.Rect rect)
        {
            // Returns Rect.Empty when the two rectangles do not overlap.
            return System.Windows.Rect.Intersect(this.Rect, rect);
        }
    }

    /// <summary>
    /// 课件中的文字框信息
    /// </summary>
    public class TextBoxInfo : ShapeInfo
    {
        public double FontSize { get; set; }

        /// <summary>
        /// 文字边框高度
        /// </summary>
        public double BoundHeight { get; set; }
        /// <summary>
        /// 文字边框宽度
        /// </summary>
        public double BoundWidth { get; set; }
        /// <summary>
        /// 文字边框top
        /// </summary>
        public double BoundTop { get; set; }

        /// <summary>
        /// 文字边框left
        /// </summary>
        public double BoundLeft { get; set; }

        /// <summary>
        /// 文字的边界rect
        /// </summary>
        public System.Windows.Rect BoundRect { get {
                // Recomputed on every read, so it follows the current bound and Rate values. For
                // example, BoundLeft 10 with Rate 2 gives X = 20.
                boundRect = new System.Windows.Rect(BoundLeft*Rate, BoundTop*Rate, BoundWidth * Rate, BoundHeight * Rate);
                return boundRect;
            } }

        /// <summary>
        /// 边界距离
        /// </summary>
        public System.Windows.Thickness Margin { get; set; }

        System.Windows.Rect boundRect;

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }

        Dictionary<string, System.Windows.Rect> textDict;

        /// <summary>
        /// Cells of one FontSize square each, laid out left to right and row by row, built once and
        /// cached. Keys are single characters, so a character that repeats keeps only its last cell.
        /// </summary>
        public Dictionary<string, System.Windows.Rect> TextDict
        {
            get {
                if (textDict == null)
                {
                    textDict = new Dictionary<string, System.Windows.Rect>();
                    // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                    // value. For example, BoundHeight 50 with FontSize 20 gives 2.5, which becomes
                    // 2 rows. A FontSize of 0 makes the quotient infinite, and the conversion
                    // throws.
                    int i = Convert.ToInt32(BoundHeight / FontSize);
                    int j = Convert.ToInt32(BoundWidth / FontSize);
                    // p is 1 and multiplies every coordinate, so it leaves the results unchanged.
                    int p = 1;
                    // Text must be non-null here. TextDict is only built once, and later Text
                    // changes are ignored.
                    if (Text.Contains('\r'))
                    {
                        string[] line = Text.Split('\r');
                        // Lines split on '\r' get cells only when their count does not exceed the
                        // fitted row count; otherwise the dictionary stays empty.
                        if (line.Length <= i)
                        {
                            //按照多行排序文本
                            for (int k = 1; k <= line.Length; k++)
                            {
                                for (int h = 1; h <= line[k - 1].Length; h++)
                                {
                                    // Example: with BoundLeft 10, BoundTop 5, FontSize 20 and Rate
                                    // 2, the third character of the second line (h = 3, k = 2)
                                    // gets a 40×40 cell at (100, 50).
                                    var rrr = new System.Windows.Rect((BoundLeft + FontSize * (h - 1)) * Rate * p, (BoundTop + FontSize * (k - 1)) * Rate * p, FontSize * Rate * p, FontSize * Rate * p);
                                    textDict[line[k - 1][h - 1].ToString()] = rrr;
                                }
                            }
                        }
                    }
                    else
                    {
                        //一行不够
                        if(Text.Length > j) {
                            // This is the number of rows of j characters needed. For example, 25
                            // characters with j = 10 gives 3 rows.
                            int line = (int)Math.Ceiling((double)Text.Length / (double)j);
                            string checkStr = Text;
                            for (int k = 1; k <= line; k++)
                            {
                                string s = "";
                                // Full rows take j characters from Text at offset (k-1)*j, and
                                // checkStr shrinks by the same amount. With 25 characters and j =
                                // 10, rows 1 and 2 are full and row 3 takes the 5 left in
                                // checkStr.
                                if (checkStr.Length >= j)
                                {
                                    s = Text.Substring((k - 1) * j, j);
                                    checkStr = checkStr.Substring(j);
                                }
                                else
                                {
                                    s = checkStr;
                                }
                                for (int h = 1; h <= s.Length; h++)
                                {
                                    var rrr = new System.Windows.Rect((BoundLeft + FontSize * (h - 1)) * Rate * p, (BoundTop + FontSize * (k - 1)) * Rate * p, FontSize * Rate * p, FontSize * Rate * p);
                                    textDict[s[h - 1].ToString()] = rrr;
                                }
                            }
                        }
                        //一行刚刚好
                        else
                        { 
                            // This branch handles text no longer than the column count j.
                            for (int h = 1; h <= Text.Length; h++)
                        {
                            // Text that fits on one line is placed at row 0, starting at
                            // BoundTop.
                            var rrr = new System.Windows.Rect((BoundLeft + FontSize * (h - 1)) * Rate * p, (BoundTop + FontSize * (0)) * Rate * p, FontSize * Rate * p, FontSize * Rate * p);
                            textDict[Text[h - 1].ToString()] = rrr;
                        }
                    }
                    }
                    
                }
                return textDict;
            }
        }

        public string GetSelectedText(System.Windows.Rect rect)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                return string.Empty;
            }
            // If the rectangle misses the scaled text bounds entirely, no cell is checked.
            var insertect = System.Windows.Rect.Intersect(this.BoundRect, rect);
            if (insertect == System.Windows.Rect.Empty)
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach(var item in TextDict)
            {
                // The rect is compared in the same Rate-scaled space as the cells. A rectangle
                // that only touches a cell's edge gives a zero-size but non-empty intersection, so
                // that character is included.
                var i = System.Windows.Rect.Intersect(rect,item.Value);
                if (!i.IsEmpty)
                {
                    // Characters come out in dictionary order, and a repeated character appears
                    // once, because it has only one key.
                    result += item.Key;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Groups the slide's dimensions and Rate with the shapes found on it. The list starts empty
    /// rather than null.
    /// </summary>
    public class SlideShapeInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rate { get; set; }

        public List<ShapeInfo> ShpeInfos { get; set; } = new List<ShapeInfo>();
    }
}
