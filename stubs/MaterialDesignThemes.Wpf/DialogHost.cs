// Stand-in for the MaterialDesignThemes package, which is not served here: only the controls and
// attached properties that the dialogs' XAML and code use, drawn plainly.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogClosingEventArgs : RoutedEventArgs
    {
    }

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    /// <summary>
    /// Shows its DialogContent in a box over its content, on a dimmed layer, while IsOpen. With
    /// CloseOnClickAway a click on the dimmed layer closes it; every close raises DialogClosing.
    /// </summary>
    public class DialogHost : Grid
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool),
            typeof(DialogHost), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DialogHost)d).OnIsOpenChanged((bool)e.NewValue)));

        private readonly Border _layer;
        private readonly Border _box = new Border { Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public DialogHost()
        {
            _layer = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Child = _box, Visibility = Visibility.Collapsed };
            SetZIndex(_layer, 1);
            Children.Add(_layer);
            _layer.MouseLeftButtonDown += (s, e) =>
            {
                if (e.OriginalSource == _layer && CloseOnClickAway) IsOpen = false;
            };
        }

        public event DialogClosingEventHandler DialogClosing;

        public object DialogContent
        {
            get => _box.Child;
            set => _box.Child = value as UIElement;
        }

        public bool CloseOnClickAway { get; set; }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        private void OnIsOpenChanged(bool open)
        {
            _layer.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            if (!open) DialogClosing?.Invoke(this, new DialogClosingEventArgs());
        }
    }
}
