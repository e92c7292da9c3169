/*
 * Defines attached properties that let any DependencyObject carry a glyph together with settings
 * for placing it: dock side, width, height, alignments, margin, a transform with its origin, and a
 * separate text margin. Each follows the WPF attached-property pattern, with a static field
 * registered by RegisterAttached and a static Get/Set pair. No change callback or validation is
 * registered, so values are stored as given, and only a template that binds to them gives them any
 * effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Schirmvideo.View.Extensions;

public static class GlyphManager
{
    /// <summary>
    /// Glyph is typed object, so any value can be attached. Its default is null, meaning no glyph.
    /// </summary>
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.RegisterAttached("Glyph", typeof(object), typeof(GlyphManager), new PropertyMetadata(null));
    /// <summary>
    /// XAML resolves the attribute GlyphManager.Glyph by looking for these static GetGlyph and
    /// SetGlyph methods, so renaming them or the registered name "Glyph" breaks existing markup. A
    /// null obj throws NullReferenceException.
    /// </summary>
    public static object GetGlyph(DependencyObject obj)
    {
        return obj.GetValue(GlyphProperty);
    }
    public static void SetGlyph(DependencyObject obj, object value)
    {
        obj.SetValue(GlyphProperty, value);
    }

    /// <summary>
    /// The default is Dock.Left. The cast in the getter unboxes safely because the property is
    /// registered as Dock.
    /// </summary>
    public static readonly DependencyProperty GlyphDockProperty = DependencyProperty.RegisterAttached("GlyphDock", typeof(Dock), typeof(GlyphManager), new PropertyMetadata(Dock.Left));
    public static Dock GetGlyphDock(DependencyObject obj)
    {
        return (Dock)obj.GetValue(GlyphDockProperty);
    }
    public static void SetGlyphDock(DependencyObject obj, Dock value)
    {
        obj.SetValue(GlyphDockProperty, value);
    }

    /// <summary>
    /// The NaN default follows the WPF convention for FrameworkElement.Width, where NaN means auto
    /// size. Bound to a Width, an unset value lets the glyph size to its content.
    /// </summary>
    public static readonly DependencyProperty GlyphWidthProperty = DependencyProperty.RegisterAttached("GlyphWidth", typeof(double), typeof(GlyphManager), new PropertyMetadata(double.NaN));
    public static double GetGlyphWidth(DependencyObject obj)
    {
        return (double)obj.GetValue(GlyphWidthProperty);
    }
    public static void SetGlyphWidth(DependencyObject obj, double value)
    {
        obj.SetValue(GlyphWidthProperty, value);
    }

    /// <summary>
    /// Same NaN default as the width, so an unset height also means auto size.
    /// </summary>
    public static readonly DependencyProperty GlyphHeightProperty = DependencyProperty.RegisterAttached("GlyphHeight", typeof(double), typeof(GlyphManager), new PropertyMetadata(double.NaN));
    public static double GetGlyphHeight(DependencyObject obj)
    {
       return (double)obj.GetValue(GlyphHeightProperty);
    }
    public static void SetGlyphHeight(DependencyObject obj, double value)
    {
        obj.SetValue(GlyphHeightProperty, value);
    }

    /// <summary>
    /// Both alignment defaults are Stretch, which is also the FrameworkElement default, so an unset
    /// value changes nothing when bound.
    /// </summary>
    public static readonly DependencyProperty GlyphHorizontalAlignmentProperty = DependencyProperty.RegisterAttached("GlyphHorizontalAlignment", typeof(HorizontalAlignment), typeof(GlyphManager), new PropertyMetadata(HorizontalAlignment.Stretch));
    public static HorizontalAlignment GetGlyphHorizontalAlignment(DependencyObject obj)
    {
        return (HorizontalAlignment)obj.GetValue(GlyphHorizontalAlignmentProperty);
    }
    public static void SetGlyphHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
    {
        obj.SetValue(GlyphHorizontalAlignmentProperty, value);
    }

    public static readonly DependencyProperty GlyphVerticalAlignmentProperty = DependencyProperty.RegisterAttached("GlyphVerticalAlignment", typeof(VerticalAlignment), typeof(GlyphManager), new PropertyMetadata(VerticalAlignment.Stretch));
    public static VerticalAlignment GetGlyphVerticalAlignment(DependencyObject obj)
    {
        return (VerticalAlignment)obj.GetValue(GlyphVerticalAlignmentProperty);
    }
    public static void SetGlyphVerticalAlignment(DependencyObject obj, VerticalAlignment value)
    {
        obj.SetValue(GlyphVerticalAlignmentProperty, value);
    }

    /// <summary>
    /// The default is a zero Thickness. Because Thickness is a struct, callers get a copy of the
    /// boxed default, and changing that copy cannot affect other elements.
    /// </summary>
    public static readonly DependencyProperty GlyphMarginProperty = DependencyProperty.RegisterAttached("GlyphMargin", typeof(Thickness), typeof(GlyphManager), new PropertyMetadata(new Thickness(0)));
    public static Thickness GetGlyphMargin(DependencyObject obj)
    {
        return (Thickness)obj.GetValue(GlyphMarginProperty);
    }
    public static void SetGlyphMargin(DependencyObject obj, Thickness value)
    {
        obj.SetValue(GlyphMarginProperty, value);
    }

    /// <summary>
    /// A null default means no transform is applied.
    /// </summary>
    public static readonly DependencyProperty GlyphTransformProperty = DependencyProperty.RegisterAttached("GlyphTransform", typeof(Transform), typeof(GlyphManager), new PropertyMetadata(null));
    public static Transform GetGlyphTransform(DependencyObject obj)
    {
       return (Transform)obj.GetValue(GlyphTransformProperty);
    }
    public static void SetGlyphTransform(DependencyObject obj, Transform value)
    {
        obj.SetValue(GlyphTransformProperty, value);
    }

    /// <summary>
    /// (0.5, 0.5) is a relative point at the centre, as RenderTransformOrigin uses. For a 20x20
    /// glyph it maps to (10, 10), so a rotation set through GlyphTransform turns the glyph about
    /// its middle.
    /// </summary>
    public static readonly DependencyProperty GlyphTransformOriginProperty = DependencyProperty.RegisterAttached("GlyphTransformOrigin", typeof(Point), typeof(GlyphManager), new PropertyMetadata(new Point(0.5, 0.5)));
    public static Point GetGlyphTransformOrigin(DependencyObject obj)
    {
        return (Point)obj.GetValue(GlyphTransformOriginProperty);
    }
    public static void SetGlyphTransformOrigin(DependencyObject obj, Point value)
    {
        obj.SetValue(GlyphTransformOriginProperty, value);
    }

    /// <summary>
    /// TextMargin is kept separate from GlyphMargin, so spacing around the text can differ from
    /// spacing around the glyph.
    /// </summary>
    public static readonly DependencyProperty TextMarginProperty = DependencyProperty.RegisterAttached("TextMargin", typeof(Thickness), typeof(GlyphManager), new PropertyMetadata(new Thickness(0)));
    public static Thickness GetTextMargin(DependencyObject obj)
    {
        return (Thickness)obj.GetValue(TextMarginProperty);
    }
    public static void SetTextMargin(DependencyObject obj, Thickness value)
    {
        obj.SetValue(TextMarginProperty, value);
    }
}
