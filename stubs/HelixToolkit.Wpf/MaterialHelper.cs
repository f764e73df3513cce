// Stands in for HelixToolkit.Wpf (MaterialHelper), written from the callers in 017_RGWPFSolidGeometry:
// the Line/Quad/Sphere/Annulus/*Dynamic visuals (brush, emissive, specular, opacity, power[, freeze]),
// their transparent hotspot bands (colour, opacity) and CircleVisual3D (brush, 100, 255).
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        /// <summary>
        /// A diffuse material of the brush at the given opacity, plus an emissive and a specular
        /// layer when those brushes are given. The brushes are copied before the material is
        /// frozen, so the caller's brushes stay changeable.
        /// </summary>
        public static Material CreateMaterial(Brush diffuse, Brush emissive, Brush specular, double opacity, double specularPower, bool freeze = true)
        {
            var group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(WithOpacity(diffuse, opacity)));
            if (emissive != null)
            {
                group.Children.Add(new EmissiveMaterial(WithOpacity(emissive, opacity)));
            }
            if (specular != null)
            {
                group.Children.Add(new SpecularMaterial(WithOpacity(specular, opacity), specularPower));
            }
            if (freeze && group.CanFreeze)
            {
                group.Freeze();
            }
            return group;
        }

        /// <summary>
        /// A diffuse material of the colour at the given opacity (0 gives an invisible material
        /// that still takes hits).
        /// </summary>
        public static Material CreateMaterial(Color color, double opacity)
        {
            return CreateMaterial(new SolidColorBrush(color), null, null, opacity, 0);
        }

        /// <summary>
        /// A diffuse material reflecting the ambient light at the given grey level, with a
        /// highlight of the same brush sharpened by specularPower.
        /// </summary>
        public static Material CreateMaterial(Brush brush, double specularPower, byte ambient)
        {
            var group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(WithOpacity(brush, 1)) { AmbientColor = Color.FromRgb(ambient, ambient, ambient) });
            group.Children.Add(new SpecularMaterial(WithOpacity(brush, 1), specularPower));
            if (group.CanFreeze)
            {
                group.Freeze();
            }
            return group;
        }

        private static Brush WithOpacity(Brush brush, double opacity)
        {
            if (brush == null)
            {
                return null;
            }
            var copy = brush.IsFrozen && opacity == 1 ? brush : brush.Clone();
            if (opacity != 1)
            {
                copy.Opacity *= opacity;
            }
            return copy;
        }
    }
}
