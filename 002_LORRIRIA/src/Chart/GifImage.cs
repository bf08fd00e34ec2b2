using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Image that plays the frames of an animated GIF. Playing starts when AutoStart is set to true
    /// and stops when it is set back to false. With no GifSource it shows nothing.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register(
            "FrameIndex", typeof(int), typeof(GifImage), new UIPropertyMetadata(0, OnFrameIndexChanged));

        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.Register(
            "AutoStart", typeof(bool), typeof(GifImage), new UIPropertyMetadata(false, OnAutoStartChanged));

        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register(
            "GifSource", typeof(string), typeof(GifImage), new UIPropertyMetadata(null, OnGifSourceChanged));

        private GifBitmapDecoder _decoder;
        private Int32Animation _animation;

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        public bool AutoStart
        {
            get { return (bool)GetValue(AutoStartProperty); }
            set { SetValue(AutoStartProperty, value); }
        }

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        private static void OnFrameIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (GifImage)d;
            if (image._decoder != null && (int)e.NewValue < image._decoder.Frames.Count)
                image.Source = image._decoder.Frames[(int)e.NewValue];
        }

        private static void OnAutoStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (GifImage)d;
            if ((bool)e.NewValue)
                image.StartAnimation();
            else
                image.BeginAnimation(FrameIndexProperty, null);
        }

        private static void OnGifSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (GifImage)d;
            image._decoder = null;
            image._animation = null;
            var source = (string)e.NewValue;
            if (!string.IsNullOrEmpty(source))
            {
                image._decoder = new GifBitmapDecoder(new Uri(source, UriKind.RelativeOrAbsolute),
                                                      BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                image.Source = image._decoder.Frames[0];
            }
            if (image.AutoStart)
                image.StartAnimation();
        }

        private void StartAnimation()
        {
            if (_decoder == null || _decoder.Frames.Count < 2)
                return;
            if (_animation == null)
            {
                _animation = new Int32Animation(0, _decoder.Frames.Count - 1,
                                                new Duration(TimeSpan.FromMilliseconds(_decoder.Frames.Count * 100)))
                                 {
                                     RepeatBehavior = RepeatBehavior.Forever
                                 };
            }
            BeginAnimation(FrameIndexProperty, _animation);
        }
    }
}
