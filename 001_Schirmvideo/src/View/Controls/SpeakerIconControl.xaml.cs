/*
 * Gives a speaker icon control four brush dependency properties: a normal and a hover brush for
 * the icon, and another such pair for its ring. The wrappers only call GetValue and SetValue, so
 * values set by styles, bindings or triggers come from the property system. With null defaults and
 * no change callbacks, how these brushes appear depends entirely on the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Schirmvideo.View.Controls
{
    /// <summary>
    /// A speaker Icon.
    /// </summary>
    public partial class SpeakerIconControl : UserControl
    {
        /// <summary>
        /// Registration is static and owned by SpeakerIconControl, so it does not clash with the
        /// same names on the other icon controls.
        /// </summary>
        public static readonly DependencyProperty RingColorProperty =
            DependencyProperty.Register("RingColor", typeof(Brush), typeof(SpeakerIconControl),
        new UIPropertyMetadata(null, null));

        /// <summary>
        /// These attributes make the property visible under Common in a designer.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingColor
        {
            get { return (Brush)GetValue(RingColorProperty); }
            set { SetValue(RingColorProperty, value); }
        }

        public static readonly DependencyProperty RingMouseOverColorProperty =
            DependencyProperty.Register("RingMouseOverColor", typeof(Brush), typeof(SpeakerIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingMouseOverColor
        {
            get { return (Brush)GetValue(RingMouseOverColorProperty); }
            set { SetValue(RingMouseOverColorProperty, value); }
        }
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(SpeakerIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// This property gets no value from the control itself and stays null until markup, a style
        /// or a caller supplies a brush.
        /// </summary>
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(SpeakerIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        /// <summary>
        /// InitializeComponent builds the control's visual tree from its markup.
        /// </summary>
        public SpeakerIconControl()
        {
            InitializeComponent();
        }
    }
}
