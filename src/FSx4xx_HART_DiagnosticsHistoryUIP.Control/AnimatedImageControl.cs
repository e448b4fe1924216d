/*
 * Shows an animated GIF in a WPF Image. It decodes every frame and lets an endless Int32Animation
 * drive the FrameIndex dependency property, whose change callback swaps Source to the matching
 * frame. Frames come either from a path set through GifSource, opened from Device.Package, or from
 * a caller's stream through InitializeImage. Both paths stop any running animation, build a new
 * decoder and start a fresh animation at about 100 ms per frame. Enabled and Visible are
 * marshalled to the UI thread when set from another thread.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using FSx4xx_HART_DiagnosticsHistoryUIP;
using uFdiUIP.Core;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using System.Windows.Controls;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class AnimatedImageControl : System.Windows.Controls.Image, IControl, IDisposable
    {
        private GifBitmapDecoder _Decoder = null;
        private Int32Animation _Animation = null;
        /// <summary>
        /// _Enabled and _Visible hold the values behind Enabled and Visible; only the Visible
        /// setter also changes the element's Visibility.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        /// <summary>
        /// Registered under the name "GifImageControl" with an empty string default, which runs no
        /// callback; every later change runs GifSourceChanged, which loads and starts the new GIF.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GifSourceProperty = System.Windows.DependencyProperty.Register("GifImageControl", typeof(string), typeof(AnimatedImageControl), new UIPropertyMetadata("", GifSourceChanged));

        /// <summary>
        /// Target of the frame animation; each new value, whether animated or set directly, becomes
        /// the shown frame through ChangingFrameIndex.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FrameIndexProperty = System.Windows.DependencyProperty.Register("FrameIndex", typeof(int), typeof(AnimatedImageControl), new UIPropertyMetadata(0, ChangingFrameIndex));

        #region Controls

        public IDPIContainer Container { get; set; }

        public ILogger Logger { get; set; }

        public ControlDefinition Definition { get; set; }

        public IWidgetController Controller { get; set; }

        public IDeviceModel Device { get; set; }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Dispatcher.Invoke is synchronous, so the field is written before the setter
                // returns on either thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this._Enabled = value;
                    });
                }
                else
                {
                    this._Enabled = value;
                }
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                // The field is updated at once on the calling thread; only Visibility, which needs
                // the UI thread, is marshalled. false maps to Collapsed, so the image also gives
                // up its layout space.
                this._Visible = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    });
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        #endregion Controls

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        private static void ChangingFrameIndex(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs ev)
        {
            var gifImage = obj as AnimatedImageControl;
            if (gifImage != null)
            {
                gifImage.ChangeFrameIndex((int)ev.NewValue);
            }
        }

        /// <summary>
        /// Does nothing until a decoder exists. The animation only produces indexes from 0 to frame
        /// count - 1, so anyone setting FrameIndex directly must stay in that range.
        /// </summary>
        private void ChangeFrameIndex(int index)
        {
            if (_Decoder != null)
            {
                this.Source = _Decoder.Frames[index];
            }
        }

        private static void GifSourceChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs ev)
        {
            var gifImage = obj as AnimatedImageControl;
            if (gifImage != null)
            {
                gifImage.GifSourceChanged(ev.NewValue.ToString());
            }
        }

        private void GifSourceChanged(string newSource)
        {
            if (_Animation != null)
            {
                // Removes the running animation before the decoder is replaced, so the old clock
                // no longer drives indexes that may not exist in the new frame set.
                this.BeginAnimation(FrameIndexProperty, null);
            }

            // Requires Device and its Package to be set before GifSource is assigned. The stream
            // is closed when the block ends, so the decoder reads all frames while it is open.
            using (Stream stream = this.Device.Package.GetFileStream(newSource))
            {
                _Decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                if (_Decoder != null)
                {
                    this.Source = _Decoder.Frames[0];
                    int frameCount = _Decoder.Frames.Count;
                    // The duration is frameCount / 10 seconds, split into whole seconds and
                    // milliseconds, which gives 100 ms per frame. For example, 25 frames give 2 s
                    // plus (2.5 - 2) * 1000 = 500 ms, so frames 0 to 24 play over 2.5 s. A single
                    // frame gives 0 to 0 over 100 ms.
                    _Animation = new Int32Animation(0, frameCount - 1, new Duration(new TimeSpan(0, 0, 0, frameCount / 10, (int)((((frameCount / 10.0) - (frameCount / 10)) * 1000)))));
                    if (_Animation != null)
                    {
                        // Forever restarts at frame 0 after the last frame.
                        _Animation.RepeatBehavior = RepeatBehavior.Forever;
                        this.BeginAnimation(FrameIndexProperty, _Animation);
                    }
                }
            }
        }

        /// <summary>
        /// Loads frames from a stream the caller owns: the stream is not closed here, and Default
        /// caching is used instead of OnLoad. Device is not needed on this path. The frame timing
        /// matches GifSourceChanged.
        /// </summary>
        public void InitializeImage(Stream stream)
        {
            if (_Animation != null)
            {
                this.BeginAnimation(FrameIndexProperty, null);
            }

            _Decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

            if (_Decoder != null)
            {
                this.Source = _Decoder.Frames[0];
                int frameCount = _Decoder.Frames.Count;
                _Animation = new Int32Animation(0, frameCount - 1, new Duration(new TimeSpan(0, 0, 0, frameCount / 10, (int)((((frameCount / 10.0) - (frameCount / 10)) * 1000)))));
                if (_Animation != null)
                {
                    _Animation.RepeatBehavior = RepeatBehavior.Forever;
                    this.BeginAnimation(FrameIndexProperty, _Animation);
                }
            }
        }

        /// <summary>
        /// Does nothing; images are loaded through GifSource or InitializeImage.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
		/// Disposing an instance of the control, releasing its references
		/// </summary>
		public void Dispose()
        {
            this.Dispose(true);
        }
        /// <summary>
        /// Only clears references; it does not remove the animation from FrameIndex or reset
        /// Source. With false nothing happens.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                this.Device = null;
                this.Controller = null;
                this.Definition = null;
                this._Decoder = null;
                this._Animation = null;
            }
        }
    }
}
