/*
 * Declares the contracts for classroom tools. One carries an edit mode. The other holds a list of
 * linked atoms under a rectangular outline, belongs to a WhiteBoardCanvas, and has members to
 * check, add and remove those atoms and to translate, scale and rotate them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 课堂工具接口
    /// </summary>
    public interface IClassTool
    {
        Enums.ClassToolEditMode ClassToolEditMode { get; set; }
    }

    public interface ICommentsFollow
    {
        int EditType { get; set; }

        RectangleGeometry OutLine { get; }

        List<MateFiles.Pages.IAtom> UnionAtoms { get; set; }

        List<string> UnionAtom { get; set; }

        bool IsDisposing { get; set; }
        WhiteBoardCanvas Owner { get; set; }

        bool CheckUnion(MateFiles.Pages.IAtom atom);

        bool AddAtom(MateFiles.Pages.IAtom atom);

        void RemoveAllUnionAtom();

        void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index, double angle);
    }
}
