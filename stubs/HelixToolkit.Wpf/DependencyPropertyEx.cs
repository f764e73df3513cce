// Stands in for HelixToolkit.Wpf (DependencyPropertyEx, AttachedProperties), written from the callers
// in 017_RGWPFSolidGeometry: the dependency properties of its Visual3D classes, and the "Sphere" name
// BaseViewport3D puts on its rotation handle and looks for in hit results.
using System;
using System.Windows;

namespace HelixToolkit.Wpf
{
    public static class DependencyPropertyEx
    {
        /// <summary>
        /// Registers a TProperty property on TOwner with the default value; the callback, when
        /// given, gets the owner typed and runs on every change.
        /// </summary>
        public static DependencyProperty Register<TProperty, TOwner>(string name, TProperty defaultValue,
            Action<TOwner, DependencyPropertyChangedEventArgs> changed = null) where TOwner : DependencyObject
        {
            var metadata = changed == null
                ? new PropertyMetadata(defaultValue)
                : new PropertyMetadata(defaultValue, (d, e) => changed((TOwner)d, e));
            return DependencyProperty.Register(name, typeof(TProperty), typeof(TOwner), metadata);
        }
    }

    public static class AttachedProperties
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AttachedProperties));

        public static string GetName(DependencyObject element)
        {
            return (string)element.GetValue(NameProperty);
        }

        public static void SetName(DependencyObject element, string value)
        {
            element.SetValue(NameProperty, value);
        }
    }
}
