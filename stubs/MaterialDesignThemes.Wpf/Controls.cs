/*
 * Plain WPF versions of the Material Design controls the dialogs use: Card and Chip only set a
 * look in their constructors, PopupBox opens its content in a Popup bound to IsChecked, and
 * PackIcon strokes a plus or a cross.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A white panel with a shadow.
    /// </summary>
    public class Card : Border
    {
        public Card()
        {
            Background = Brushes.White;
            CornerRadius = new CornerRadius(2);
            Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.3 };
        }
    }

    /// <summary>
    /// A rounded label that can be clicked.
    /// </summary>
    public class Chip : Button
    {
        public Chip()
        {
            Margin = new Thickness(4, 0, 4, 0);
            Padding = new Thickness(10, 2, 10, 2);
        }
    }

    public enum PopupBoxPlacementMode
    {
        BottomAndAlignLeftEdges,
        BottomAndAlignRightEdges
    }

    /// <summary>
    /// A toggle showing three dots; its content is shown in a popup under it while it is checked,
    /// and a button pressed in the popup closes it.
    /// </summary>
    [ContentProperty(nameof(PopupContent))]
    public class PopupBox : ToggleButton
    {
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = System.Windows.Controls.Primitives.PlacementMode.Custom };

        public PopupBox()
        {
            Content = "\u22EE";
            _popup.PlacementTarget = this;
            _popup.CustomPopupPlacementCallback = (popup, target, offset) => new[]
            {
                new CustomPopupPlacement(new Point(PlacementMode == PopupBoxPlacementMode.BottomAndAlignRightEdges ? target.Width - popup.Width : 0, target.Height), PopupPrimaryAxis.Horizontal)
            };
            _popup.SetBinding(Popup.IsOpenProperty, new System.Windows.Data.Binding(nameof(IsChecked)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            _popup.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => IsChecked = false));
            AddLogicalChild(_popup);
        }

        public PopupBoxPlacementMode PlacementMode { get; set; }

        public object PopupContent
        {
            get => _popup.Child;
            set => _popup.Child = new Border { Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Child = value as UIElement };
        }
    }

    /// <summary>
    /// Only two kinds are defined, where MaterialDesignThemes offers a large icon set drawn from
    /// path data.
    /// </summary>
    public enum PackIconKind
    {
        Plus,
        Close
    }

    /// <summary>
    /// Draws its Kind as two strokes.
    /// </summary>
    public class PackIcon : FrameworkElement
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind),
            typeof(PackIcon), new FrameworkPropertyMetadata(PackIconKind.Plus, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.DimGray, Math.Max(1, ActualWidth / 10));
            double w = ActualWidth, h = ActualHeight, m = Math.Min(w, h) / 5;
            if (Kind == PackIconKind.Plus)
            {
                dc.DrawLine(pen, new Point(w / 2, m), new Point(w / 2, h - m));
                dc.DrawLine(pen, new Point(m, h / 2), new Point(w - m, h / 2));
            }
            else
            {
                dc.DrawLine(pen, new Point(m, m), new Point(w - m, h - m));
                dc.DrawLine(pen, new Point(w - m, m), new Point(m, h - m));
            }
        }
    }
}
