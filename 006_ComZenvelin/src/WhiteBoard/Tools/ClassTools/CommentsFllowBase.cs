/*
 * Tracks LineShape atoms that lie inside a subclass's OutLine and moves, scales or rotates them
 * with it, without being a UI element. CheckUnion tests a line against OutLine and calls AddAtom.
 * AddAtom also points the line's Owner at this object's canvas and drops the atom again when the
 * line is disposed. Translate applies edits to the stored lines, and RemoveAllUnionAtom takes them
 * off the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class CommentsFllowBase : ICommentsFollow
    {
        public int EditType { get; set; }

        public List<IAtom> UnionAtoms { get; set; }

        private List<string> unionAtom;

        /// <summary>
        /// Get-only with no stored value here, so it is null unless a subclass overrides it, and
        /// CheckUnion uses it without a null check.
        /// </summary>
        public virtual RectangleGeometry OutLine { get; }

        [JsonProperty("unionAtoms")]
        public virtual List<string> UnionAtom
        {
            set => unionAtom = value;
            // Rebuilt from UnionAtoms when any are present. Otherwise it returns the value last
            // assigned.
            get
            {
                if (UnionAtoms.Count > 0)
                {
                    unionAtom = UnionAtoms.Select(p => p.Id).ToList();
                }
                return unionAtom;
            }
        }

        public bool IsDisposing { get; set; }
        public WhiteBoardCanvas Owner { get; set; }

        public CommentsFllowBase() : base()
        {
            UnionAtoms = new List<IAtom>();
        }

        public virtual bool CheckUnion(IAtom atom)
        {
            var result = false;
            if (atom.Shape is LineShape lineShape)
            {
                // Every result except Empty joins the line, NotCalculated included. An atom
                // already present is not added again but still yields true.
                switch (OutLine.FillContainsWithDetail(lineShape.Geometry))
                {
                    case IntersectionDetail.Intersects:
                    case IntersectionDetail.FullyInside:
                    case IntersectionDetail.FullyContains:
                    case IntersectionDetail.NotCalculated:
                        if (UnionAtoms.Find(p => p.Id == atom.Id) == null)
                        {
                            AddAtom(atom);
                        }
                        result = true;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// add a atom.
        /// </summary>
        /// <param name="atom"></param>
        public virtual bool AddAtom(IAtom atom)
        {
            try
            {
                var tepShape = atom.Shape;
                if (tepShape is LineShape line)
                {
                    UnionAtoms.Add(atom);
                    // Unlike ClassToolBase.AddAtom, this also sets the line's Owner to this
                    // object's canvas.
                    line.Owner = Owner;
                    line.DisposedEvent += delegate
                    {
                        if (!line.IsDisposing)
                        {
                            UnionAtoms.Remove(atom);
                        }
                    };
                }
                return true;
            }
            catch (Exception)
            {
            }
            // An exception is swallowed and shows only through the false result.
            return false;
        }
        public virtual void RemoveAllUnionAtom()
        {
            //移除
            if (Owner != null)
            {
                if (UnionAtoms?.Count > 0)
                {
                    foreach (var atom in UnionAtoms)
                    {
                        if (atom.Shape is LineShape lineShape)
                        {
                            // IsDisposing stops the DisposedEvent handler from AddAtom from
                            // changing UnionAtoms while this loop iterates it.
                            lineShape.IsDisposing = true;
                            Owner.RemoveIAtom(atom);
                            lineShape.IsDisposing = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 移动 所有 union.
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="scale"></param>
        /// <param name="scaleCenter"></param>
        /// <param name="rotateCenter"></param>
        /// <param name="index"></param>
        /// <param name="angle"></param>
        public virtual void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index, double angle = 0)
        {
            EditType = index;
            if (index == 6)
            {
                return;
            }
            foreach (var atom in UnionAtoms)
            {
                if (atom.Shape is LineShape lineShape)
                {
                    var rotateA = Math.Round(angle - lineShape.BaseAngle, 5);
                    // Unlike the ClassToolBase version, there is no shortcut for scale 1 with zero
                    // rotation here. Any index other than 6, 9 and 11 moves the line by vector.
                    switch (index)
                    {
                        case 9:
                            lineShape.Scale(scale, scale, scaleCenter, rotateCenter, new Vector(), rotateA);
                            break;
                        case 11:
                            lineShape.Scale(scale, scale, scaleCenter, rotateCenter, vector, rotateA);
                            break;
                        case 5:
                        default:
                            lineShape.MoveTo(vector.X, vector.Y);
                            break;
                    }
                    atom.Dirty = true;
                    lineShape.UpdateGeometry();
                    atom.InvalidateVisual();
                }
            }
        }
    }
}
