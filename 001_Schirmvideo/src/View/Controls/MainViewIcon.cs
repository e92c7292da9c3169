/*
 * Extends ToggleButton with five dependency properties that markup can read: a circle width and
 * height, two icon DataTemplates and a flag for showing text. The class holds no logic and reads
 * none of these values, so their effect depends entirely on the control's style or template.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Schirmvideo.View.Controls;

/// <summary>
/// Sealed, so these properties cannot be extended through a subclass.
/// </summary>
public sealed class MainViewIcon : ToggleButton
{
    /// <summary>
    /// Both circle sizes default to 74. The D suffix matters because the default must match the
    /// registered double type, and a plain int 74 would make registration throw.
    /// </summary>
    public static readonly DependencyProperty CircleHeightProperty = DependencyProperty.Register(nameof(CircleHeight), typeof(double), typeof(MainViewIcon), new PropertyMetadata(74D));
    public static readonly DependencyProperty CircleWidthProperty = DependencyProperty.Register(nameof(CircleWidth), typeof(double), typeof(MainViewIcon), new PropertyMetadata(74D));
    /// <summary>
    /// Both icon templates default to null, so nothing is supplied until markup sets one.
    /// </summary>
    public static readonly DependencyProperty DisabledIconProperty = DependencyProperty.Register(nameof(DisabledIcon), typeof(DataTemplate), typeof(MainViewIcon), new PropertyMetadata(null));
    public static readonly DependencyProperty EnabledIconProperty = DependencyProperty.Register(nameof(EnabledIcon), typeof(DataTemplate), typeof(MainViewIcon), new PropertyMetadata(null));
    /// <summary>
    /// ShowText defaults to true, so text is on unless a user turns it off.
    /// </summary>
    public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(nameof(ShowText), typeof(bool), typeof(MainViewIcon), new PropertyMetadata(true));

    public double CircleHeight
    {
        get => (double)GetValue(CircleHeightProperty);
        set => SetValue(CircleHeightProperty, value);
    }

    public double CircleWidth
    {
        get => (double)GetValue(CircleWidthProperty);
        set => SetValue(CircleWidthProperty, value);
    }

    public DataTemplate DisabledIcon
    {
        get => (DataTemplate)GetValue(DisabledIconProperty);
        set => SetValue(DisabledIconProperty, value);
    }

    public DataTemplate EnabledIcon
    {
        get => (DataTemplate)GetValue(EnabledIconProperty);
        set => SetValue(EnabledIconProperty, value);
    }

    public bool ShowText
    {
        get => (bool)GetValue(ShowTextProperty);
        set => SetValue(ShowTextProperty, value);
    }
}
