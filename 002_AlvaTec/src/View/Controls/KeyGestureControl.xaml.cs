/*
 * A WPF control that exposes a KeyGesture dependency property. Whenever the property's value
 * changes, the registered callback raises PropertyChanged for KeyGesture, so anything listening
 * through INotifyPropertyChanged reads it again.
 */
namespace AlvaTec.View.Controls {
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using KeyGesture = System.Windows.Input.KeyGesture;

    /// <summary>
    ///     Interaction logic for KeyGestureControl.xaml
    /// </summary>
    public partial class KeyGestureControl : INotifyPropertyChanged {
        /// <summary>
        /// The default is null. WPF runs the callback only when the effective value actually
        /// changes, so setting the same gesture again raises nothing.
        /// </summary>
        public static readonly DependencyProperty KeyGestureProperty =
            DependencyProperty.Register(
                "KeyGesture",
                typeof(KeyGesture),
                typeof(KeyGestureControl),
                new UIPropertyMetadata(null, KeyGestureCallback));

        /// <summary>
        ///     KeyGesture to display
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public KeyGesture KeyGesture {
            get => (KeyGesture)GetValue(KeyGestureProperty);
            set => SetValue(KeyGestureProperty, value);
        }

        public KeyGestureControl() {
            InitializeComponent();
        }

        /// <summary>
        /// The metadata takes a static callback, so the instance comes from d; the as-cast with ?.
        /// skips any object that is not this control.
        /// </summary>
        private static void KeyGestureCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as KeyGestureControl)?.Update();
        }

        /// <summary>
        ///     Update the UI
        /// </summary>
        public void Update() {
            // nameof keeps the raised name equal to the property that listeners watch.
            InvokePropertyChanged(nameof(KeyGesture));
        }

        /// <summary>
        ///     Event for properties changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Invoke the <c>PropertyChanged</c> event.
        /// </summary>
        /// <param name="propertyName">Caller's name.</param>
        protected void InvokePropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
