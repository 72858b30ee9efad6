// Stand-in for the FontAwesome.WPF package, which is not served here: only the ImageAwesome
// spinner that UpdateProgress uses. It draws a ring of dots and turns it while Spin is true.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// FontAwesome.WPF names every icon of the font here.
    /// </summary>
    public enum FontAwesomeIcon
    {
        Spinner
    }

    public class ImageAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon),
            typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.Spinner, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(nameof(Spin),
            typeof(bool), typeof(ImageAwesome), new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).UpdateSpin()));

        private readonly RotateTransform _rotation = new RotateTransform();

        public ImageAwesome()
        {
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool Spin
        {
            get => (bool)GetValue(SpinProperty);
            set => SetValue(SpinProperty, value);
        }

        private void UpdateSpin()
        {
            var turn = Spin ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            _rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        /// <summary>
        /// Icon is ignored: eight dots are drawn, alpha falling from 255 by 28 a dot to 59, where
        /// FontAwesome.WPF draws the glyph of the chosen icon.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var r = Math.Min(ActualWidth, ActualHeight) / 2;
            var centre = new Point(ActualWidth / 2, ActualHeight / 2);
            for (var i = 0; i < 8; i++)
            {
                var angle = i * Math.PI / 4;
                var brush = new SolidColorBrush(Color.FromArgb((byte)(255 - i * 28), 0, 0, 0));
                dc.DrawEllipse(brush, null,
                    new Point(centre.X + Math.Cos(angle) * r * 0.75, centre.Y + Math.Sin(angle) * r * 0.75), r * 0.15, r * 0.15);
            }
        }
    }
}
