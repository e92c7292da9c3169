/*
 * Gives a webcam icon control the same four brush dependency properties as the other icon
 * controls: icon and ring brushes, each with a hover variant. The accessors defer to the property
 * system through GetValue and SetValue. Defaults are null and no callbacks react to changes, so
 * the control's markup determines where each brush is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Schirmvideo.View.Controls
{
    /// <summary>
    /// A Webcam Icon.
    /// </summary>
    public partial class WebcamIconControl : UserControl
    {
        /// <summary>
        /// The first argument to Register has to match the RingColor wrapper, because bindings
        /// resolve the property by this string.
        /// </summary>
        public static readonly DependencyProperty RingColorProperty =
            DependencyProperty.Register("RingColor", typeof(Brush), typeof(WebcamIconControl),
        new UIPropertyMetadata(null, null));

        /// <summary>
        /// Browsable and Category group the property under Common in a designer.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingColor
        {
            get { return (Brush)GetValue(RingColorProperty); }
            set { SetValue(RingColorProperty, value); }
        }

        public static readonly DependencyProperty RingMouseOverColorProperty =
            DependencyProperty.Register("RingMouseOverColor", typeof(Brush), typeof(WebcamIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush RingMouseOverColor
        {
            get { return (Brush)GetValue(RingMouseOverColorProperty); }
            set { SetValue(RingMouseOverColorProperty, value); }
        }

        /// <summary>
        /// Reading Color before anything sets it returns null, the default in the metadata.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(WebcamIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(WebcamIconControl),
        new UIPropertyMetadata(null, null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        /// <summary>
        /// InitializeComponent loads the markup that uses these brushes.
        /// </summary>
        public WebcamIconControl()
        {
            InitializeComponent();
        }
    }
}
