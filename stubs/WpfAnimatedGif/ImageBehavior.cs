// Stand-in for the WpfAnimatedGif package, which is not served here: ImageBehavior plays the frames
// of a GIF set as AnimatedSource on an Image, and its controller rewinds and plays them.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://wpfanimatedgif.codeplex.com", "WpfAnimatedGif")]

namespace WpfAnimatedGif
{
    /// <summary>
    /// Every frame is shown for this fixed time in this stub, whereas WpfAnimatedGif takes each
    /// frame's delay from the GIF's own metadata.
    /// </summary>
    public static class ImageBehavior
    {
        internal static readonly TimeSpan FrameTime = TimeSpan.FromMilliseconds(100);

        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached("AnimatedSource",
            typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, (d, e) => Animate((Image)d)));

        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.RegisterAttached("AutoStart",
            typeof(bool), typeof(ImageBehavior), new PropertyMetadata(true, (d, e) => Animate((Image)d)));

        /// <summary>
        /// The default here is Forever, whereas in WpfAnimatedGif an unset RepeatBehavior means the
        /// loop count stored in the GIF is used.
        /// </summary>
        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached("RepeatBehavior",
            typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(RepeatBehavior.Forever, (d, e) => Animate((Image)d)));

        private static readonly DependencyProperty ControllerProperty = DependencyProperty.RegisterAttached("Controller",
            typeof(ImageAnimationController), typeof(ImageBehavior));

        public static ImageSource GetAnimatedSource(Image image) => (ImageSource)image.GetValue(AnimatedSourceProperty);
        public static void SetAnimatedSource(Image image, ImageSource value) => image.SetValue(AnimatedSourceProperty, value);
        public static bool GetAutoStart(Image image) => (bool)image.GetValue(AutoStartProperty);
        public static void SetAutoStart(Image image, bool value) => image.SetValue(AutoStartProperty, value);
        public static RepeatBehavior GetRepeatBehavior(Image image) => (RepeatBehavior)image.GetValue(RepeatBehaviorProperty);
        public static void SetRepeatBehavior(Image image, RepeatBehavior value) => image.SetValue(RepeatBehaviorProperty, value);

        public static ImageAnimationController GetAnimationController(Image image) => (ImageAnimationController)image.GetValue(ControllerProperty);

        /// <summary>
        /// Shows the frames one after another, FrameTime apart; a source that is no GIF is shown as it is.
        /// </summary>
        private static void Animate(Image image)
        {
            var source = GetAnimatedSource(image);
            image.Source = source;
            if (!(source is BitmapFrame frame) || frame.Decoder == null) return;

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = GetRepeatBehavior(image) };
            for (var i = 0; i < frame.Decoder.Frames.Count; i++)
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame.Decoder.Frames[i], KeyTime.FromTimeSpan(TimeSpan.FromTicks(FrameTime.Ticks * i))));
            animation.Duration = TimeSpan.FromTicks(FrameTime.Ticks * frame.Decoder.Frames.Count);

            var clock = animation.CreateClock();
            image.ApplyAnimationClock(Image.SourceProperty, clock);
            if (!GetAutoStart(image)) clock.Controller.Pause();
            image.SetValue(ControllerProperty, new ImageAnimationController(clock));
        }
    }

    public class ImageAnimationController
    {
        private readonly AnimationClock _clock;

        internal ImageAnimationController(AnimationClock clock)
        {
            _clock = clock;
        }

        public void GotoFrame(int index)
        {
            _clock.Controller.Seek(TimeSpan.FromTicks(ImageBehavior.FrameTime.Ticks * index), TimeSeekOrigin.BeginTime);
        }

        public void Play()
        {
            _clock.Controller.Resume();
        }
    }
}
