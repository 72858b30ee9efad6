/*
 * Shows a HintAssist hint by drawing grey Segoe UI text on an adorner over an empty TextBox,
 * PasswordBox or ComboBox, where MaterialDesignThemes shows hints through its styles' templates;
 * PasswordBoxAssist.Password follows a PasswordBox's Password both ways.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Hint: a grey text shown in a text box, password box or combo box while it is empty.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached("Hint", typeof(object),
            typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the first value hooks the control up; an element that is not a Control keeps
            // the hint but never shows it.
            if (!(d is Control field) || e.OldValue != null) return;
            HintAdorner adorner = null;
            field.Loaded += (s, a) =>
            {
                if (adorner != null) return;
                adorner = new HintAdorner(field);
                AdornerLayer.GetAdornerLayer(field)?.Add(adorner);
            };
            RoutedEventHandler update = (s, a) => adorner?.InvalidateVisual();
            field.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, a) => update(s, a)));
            field.AddHandler(PasswordBox.PasswordChangedEvent, update);
            field.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, a) => update(s, a)));
        }

        private class HintAdorner : Adorner
        {
            public HintAdorner(UIElement field) : base(field)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                var field = AdornedElement;
                var empty = field is TextBox box ? box.Text.Length == 0
                    : field is PasswordBox password ? password.Password.Length == 0
                    : field is ComboBox combo && combo.SelectedItem == null && string.IsNullOrEmpty(combo.Text);
                if (!empty) return;
                var text = new FormattedText(GetHint(field)?.ToString() ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Gray, 96);
                dc.DrawText(text, new Point(4, (field.RenderSize.Height - text.Height) / 2));
            }
        }
    }

    /// <summary>
    /// Password: kept equal, both ways, to the Password of the PasswordBox it is set on, so that it
    /// can be bound.
    /// </summary>
    public static class PasswordBoxAssist
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(PasswordBoxAssist), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private static readonly DependencyProperty IsFollowedProperty = DependencyProperty.RegisterAttached("IsFollowed", typeof(bool),
            typeof(PasswordBoxAssist), new PropertyMetadata(false));

        public static string GetPassword(DependencyObject element) => (string)element.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject element, string value) => element.SetValue(PasswordProperty, value);

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordBox box)) return;
            if (!(bool)box.GetValue(IsFollowedProperty))
            {
                box.SetValue(IsFollowedProperty, true);
                box.PasswordChanged += (s, a) => SetPassword(box, box.Password);
            }
            var password = (string)e.NewValue ?? "";
            if (box.Password != password) box.Password = password;
        }
    }
}
