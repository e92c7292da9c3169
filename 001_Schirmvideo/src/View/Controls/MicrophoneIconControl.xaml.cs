/*
 * Gives a microphone icon control four brush dependency properties: a fill and a mouse-over fill
 * for the icon, and the same pair for its ring. Each CLR property only wraps GetValue and
 * SetValue, so styles, bindings and triggers work on the registered properties rather than on
 * fields. All four default to null and register no change callback, so the control's markup
 * decides how they are drawn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Schirmvideo.View.Controls
{
    /// <summary>
    /// A microphone Icon.
    /// </summary>
    public partial class MicrophoneIconControl : UserControl
    {
        /// <summary>
        /// The name passed to Register must equal the wrapper's name, because XAML and bindings
        /// look the property up by that string and skip the wrapper.
        /// </summary>
        public static readonly DependencyProperty RingColorProperty =
            DependencyProperty.Register("RingColor", typeof(Brush), typeof(MicrophoneIconControl),
        new UIPropertyMetadata(null, null));

        /// <summary>
        /// Browsable and Category list the property under Common in a designer's property grid.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingColor
        {
            get { return (Brush)GetValue(RingColorProperty); }
            set { SetValue(RingColorProperty, value); }
        }

        /// <summary>
        /// Like RingColor, this defaults to null, so the ring has no hover brush unless one is set.
        /// </summary>
        public static readonly DependencyProperty RingMouseOverColorProperty =
            DependencyProperty.Register("RingMouseOverColor", typeof(Brush), typeof(MicrophoneIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingMouseOverColor
        {
            get { return (Brush)GetValue(RingMouseOverColorProperty); }
            set { SetValue(RingMouseOverColorProperty, value); }
        }
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(MicrophoneIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(MicrophoneIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        /// <summary>
        /// InitializeComponent loads the markup, while the properties were registered once,
        /// statically, before any instance was created.
        /// </summary>
        public MicrophoneIconControl()
        {
            InitializeComponent();
        }
    }
}
