using System;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using SollaRo.Applications;

namespace SollaRo.Utils
{
    /// <summary>
    /// Puts the pictures the class tool windows make on the slide being edited.
    /// </summary>
    public static class ShapeTools
    {
        /// <summary>
        /// True while a class tool picture of a slide is being edited; the ribbon clears it
        /// before it opens a new tool window.
        /// </summary>
        public static bool Editing { get; set; }

        public static bool InsertHanzi(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.HanziDict, imagePath, data, ratio, baseHeight);
        }

        public static bool InsertECDict(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.ECDict, imagePath, data, ratio, baseHeight);
        }

        public static bool InsertLetter(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.Letter, imagePath, data, ratio, baseHeight);
        }

        public static bool InsertCone(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.InsertCone, imagePath, data, ratio, baseHeight);
        }

        public static bool InsertCube(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.InsertCube, imagePath, data, ratio, baseHeight);
        }

        public static bool InsertCylinder(string imagePath, string data, float ratio, float baseHeight)
        {
            return Insert(ShowClassToolTypes.InsertCylinder, imagePath, data, ratio, baseHeight);
        }

        /// <summary>
        /// The picture goes in the middle of the selected slide at ratio points per picture pixel
        /// (its pixel size for a ratio of 0 or less), or baseHeight points high when that is above
        /// 0, and is selected. The tool and its data stay with it as the tags "ClassToolType" and
        /// "ClassToolData". False, and logged, when the picture cannot be put in.
        /// </summary>
        private static bool Insert(ShowClassToolTypes type, string imagePath, string data, float ratio, float baseHeight)
        {
            try
            {
                float scale = ratio > 0 ? ratio : 1;
                float width, height;
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath))
                {
                    width = image.Width * scale;
                    height = image.Height * scale;
                }
                if (baseHeight > 0)
                {
                    width = width * baseHeight / height;
                    height = baseHeight;
                }
                Slide slide = OfficeApplication.GetInstance().GetSelectedSilde();
                PageSetup page = slide.Application.ActivePresentation.PageSetup;
                Shape shape = slide.Shapes.AddPicture(imagePath, MsoTriState.msoFalse, MsoTriState.msoTrue, (page.SlideWidth - width) / 2, (page.SlideHeight - height) / 2, width, height);
                shape.Tags.Add("ClassToolType", type.ToString());
                shape.Tags.Add("ClassToolData", data ?? "");
                shape.Select();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("ShapeTools Insert " + type + ": " + imagePath, ex);
                return false;
            }
        }
    }
}
