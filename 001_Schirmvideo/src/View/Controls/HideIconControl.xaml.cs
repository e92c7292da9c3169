/*
 * Adds four brush dependency properties to this user control (a ring colour, a main colour, and a
 * mouse-over variant of each) so that markup can set, style or bind them. The class itself never
 * reads these values; it only stores them for the control's markup. The CLR properties just wrap
 * GetValue and SetValue, so a binding or style that sets a property directly never runs the
 * setter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Schirmvideo.View.Controls;

/// <summary>
/// Interaction logic for HideIconControl.xaml
/// </summary>
public partial class HideIconControl : UserControl
{
    /// <summary>
    /// The UIPropertyMetadata(null) default means no brush until one is set, so each getter returns
    /// null, which the Brush cast accepts without throwing.
    /// </summary>
    public static readonly DependencyProperty RingColorProperty = DependencyProperty.Register(nameof(RingColor), typeof(Brush), typeof(HideIconControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty RingMouseOverColorProperty = DependencyProperty.Register(nameof(RingMouseOverColor), typeof(Brush), typeof(HideIconControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Brush), typeof(HideIconControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register(nameof(MouseOverColor), typeof(Brush), typeof(HideIconControl), new UIPropertyMetadata(null));

    public HideIconControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Browsable(true) and Category("Common") only affect how a designer's property grid lists the
    /// property and change nothing at run time.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush RingColor
    {
        get => (Brush)GetValue(RingColorProperty);
        set => SetValue(RingColorProperty, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush RingMouseOverColor
    {
        get => (Brush)GetValue(RingMouseOverColorProperty);
        set => SetValue(RingMouseOverColorProperty, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush Color
    {
        get => (Brush)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush MouseOverColor
    {
        get => (Brush)GetValue(MouseOverColorProperty);
        set => SetValue(MouseOverColorProperty, value);
    }
}
