/*
 * A small WPF user control with three dependency properties, a text and two brushes, for its
 * markup to bind to. Beyond registering them, it has no logic of its own.
 */
namespace AlvaTec.View.Controls {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    ///     Interaction logic for KeyTag.xaml
    /// </summary>
    public partial class KeyTag : UserControl {
        /// <summary>
        /// Defaults to an empty string, so an unset tag reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(KeyTag), new UIPropertyMetadata(""));

        /// <summary>
        /// Black background and white foreground are the defaults when a caller sets neither; the
        /// brushes from Brushes are shared and frozen, so one default serves every instance.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(KeyTag), new UIPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty ForegroundBrushProperty =
            DependencyProperty.Register("ForegroundBrush", typeof(Brush), typeof(KeyTag), new UIPropertyMetadata(Brushes.White));

        /// <summary>
        ///     Text to be shown.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public string Text {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        ///     Background of control.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public Brush BackgroundBrush {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        /// <summary>
        ///     Foreground of control.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public Brush ForegroundBrush {
            get => (Brush)GetValue(ForegroundBrushProperty);
            set => SetValue(ForegroundBrushProperty, value);
        }

        public KeyTag() {
            InitializeComponent();
        }
    }
}
