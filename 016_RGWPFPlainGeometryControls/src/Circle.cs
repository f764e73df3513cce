/*
 * Defines a circle shape on top of Ellipse, built either at a default size divided by the scale
 * factor or from four hot points. When built from hot points, the points are first shifted so
 * their bounding box starts at the origin, and the original top-left corner is kept in initOffset.
 * During a drag, the circle snaps to another circle when its centre sits near the outer-touching
 * or inner-touching distance. Failing that, it snaps to the nearest line of another geometry whose
 * distance to the circle's edge is within SmallHitGap. Each snap adds dragGeometryOffset to the
 * computed correction and passes the sum to AdjustLocation.
 */
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    public class Circle : Ellipse
    {
        public Circle(double scale = 1) : base()
        {
            this.Type = PlainGeometryType.Circle;
            // With scale 2 the size is 75, so Create receives 75 by 75.
            double size = 150 / scale;
            Create(size, size);
        }

        public Circle(List<Point> hotPoints) : base()
        {
            this.Type = PlainGeometryType.Circle;
            Rect bounds = GeometryUtil.GetBound(hotPoints);
            initOffset = bounds.TopLeft;

            // The caller's list is changed in place, so after this loop it holds the shifted
            // points.
            if (bounds.Left != 0 || bounds.Top != 0)
            {
                for (int i = 0; i < hotPoints.Count; i++)
                {
                    hotPoints[i] = new Point(hotPoints[i].X - bounds.Left, hotPoints[i].Y - bounds.Top);
                }
            }

            // At least four points are needed; a shorter list throws at the index access.
            Create(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3]);
        }

        protected override bool HitContactCircle(IPlainGeometryDataTool geometry)
        {
            if (this.Type != PlainGeometryType.Circle)
                return false;

            if (geometry.Type != PlainGeometryType.Circle)
                return false;

            var target = geometry as Circle;
            if (target != null)
            {
                bool hit = false;
                var hitOffset = new Vector();

                // The centre includes the pending drag offset, so the test is made at the position
                // the circle is being dragged to.
                var pa = this.WorldCenter + dragGeometryOffset;
                var pb = target.WorldCenter;
                var vc = pa - pb;
                var length = vc.Length;
                vc.Normalize();

                // Both radii come from RadiusX divided by Scale.
                var ra = this.RadiusX/Scale;
                var rb = target.RadiusX/Scale;
                var r1 = ra + rb;
                var r2 = Math.Abs(ra - rb);

                //外切
                if (length <= r1 + BasePlainGeometry.SmallHitGap && length >= r1 - 20)
                {
                    // The snap window runs from r1 - 20 to r1 + SmallHitGap. For example, with r1
                    // = 100 and a centre distance of 95, length becomes 5, and vc*5 pushes the
                    // centre 5 further away from the target so the distance becomes 100.
                    length = r1 - length;

                    hitOffset = vc*length;
                    hit = true;
                }
                //内切
                else if (length <= r2 + BasePlainGeometry.SmallHitGap && length >= r2 - 20)
                {
                    // The same correction is applied against r2, the difference of the radii.
                    length = r2 - length;
                    hitOffset = vc*length;
                    hit = true;
                }

                if (hit)
                {
                    // If already attached to this geometry, the circle is not moved, but the hit
                    // is still reported.
                    if (hitedGeometry != geometry)
                    {
                        hitOffset += dragGeometryOffset;
                        AdjustLocation(hitOffset, true);
                        Console.WriteLine("内切外切吸附");
                    }
                    return true;
                }
            }

            return false;
        }

        protected override bool HitPoint(IPlainGeometryDataTool geometry)
        {
            bool isHit = base.HitPoint(geometry);
            if (isHit)
                return isHit;

            // Snapping to lines is only tried when the base point test misses.
            isHit = CircleAbsorbGeometryByContact(geometry);

            return isHit;
        }

        private bool CircleAbsorbGeometryByContact(IPlainGeometryDataTool geometry)
        {
            PlainLine hitedPlainLine = null;
            var target1 = new Point();
            var target2 = new Point();
            var min = double.MaxValue;
            var offset = new Vector();
            bool hit = false;

            var thisCenter = this.WorldCenter + dragGeometryOffset;
            foreach(var plainLine in geometry.PlainLines)
            {
                var p1 = plainLine.BgnPlainPoint.WorldPoint;
                var p2 = plainLine.EndPlainPoint.WorldPoint;

                var vec = p1 - p2;
                var vec1 = p1 - thisCenter;
                // dot is the projection of centre-to-p1 onto the line direction, so p3 is the foot
                // of the perpendicular from the centre onto the line through p1 and p2.
                var dot = vec*vec1/vec.Length;
                vec.Normalize();
                var p3 = p1 - vec * dot;  

                var bound = GeometryUtil.GetBound(new[] { p1, p2 });
                // Feet that fall outside the segment's bounding box are ignored.
                if (GeometryUtil.InRegion(p3, bound))
                {
                    var vec2 = thisCenter - p3;
                    vec2.Normalize();
                    // target2 is the point on the circle closest to the line. With the centre 130
                    // from the line and radius 100, length is 30.
                    target2 = thisCenter - vec2 * (this.RadiusX) / Scale;
                    var length = Math.Abs((p3 - target2).Length);
                    Console.WriteLine(String.Format("Index: {0} Length: {1}", PlainLines.IndexOf(plainLine),
                        length));
                    if (length <= BasePlainGeometry.SmallHitGap)
                    {
                        // Subtracting 5 favours the line already snapped to when candidates are
                        // close.
                        if (hitedPlainLineTarget == plainLine)
                            length -= 5;

                        if (length < min)
                        {
                            hit = true;
                            hitedPlainLine = plainLine;
                            target1 = target2;
                            // offset moves the circle so that its closest point lands on p3.
                            offset = p3 - target2;
                            min = length;
                        }
                    }
                }
            }

            if (hit)
            {
                // Same geometry and same line as the current attachment, so nothing moves.
                if (hitedGeometry == geometry && hitedPlainLineTarget == hitedPlainLine)
                {
                    Console.WriteLine(String.Format("BgnPoint: {0} EndPoint: {1}", hitedPlainLine.BgnPlainPoint.WorldPoint, hitedPlainLine.EndPlainPoint.WorldPoint));
                    Console.WriteLine(String.Format("已经吸附不要移动 {0} Offset{1}", PlainLines.IndexOf(hitedPlainLine), offset));
                    Console.WriteLine("--------------*****------------\n");
                    return true;
                }


                // These are stored for the next call, where the -5 preference uses
                // hitedPlainLineTarget.
                hitedPlainLineTarget = hitedPlainLine;
                hitedPointTarget = target1;

                offset += dragGeometryOffset;
                AdjustLocation(offset, true);
                return true;
            }

            return false;
        }


    }
}
