/*
 * Shows one image from the device package as a WPF Image element, configured from an
 * ImageDefinition. Logger, Definition and Device must be set before Initialize is called.
 * Initialize checks the definition and loads the bitmap through Device.Package.GetFileStream. It
 * then stores the definition in a dependency property and applies the margin, size and alignment,
 * all of which arrive as strings or numbers. The Enabled and Visible setters can be called from
 * any thread, because they marshal their work to the UI thread through the Dispatcher.
 * Dispose(true) drops the bitmap and every reference the control was given.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using uFdiUIP.Core.Common;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Device;

using wControl = System.Windows.Controls.Image;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
	/// <summary>
	/// Class defining Image control.
	/// </summary>
    public class ImageControl : wControl, IControl, IDisposable
	{
        #region Public variable
        /// <summary>
        /// Backing value for Enabled, which is only stored and read back here; it does not touch
        /// the element's IsEnabled.
        /// </summary>
        public bool _Enabled = false;
        /// <summary>
        /// Backing value for Visible; the element is actually hidden through Visibility in the
        /// setter.
        /// </summary>
        public bool _Visible = false;
        #endregion

        #region Protected variable
        /// <summary>
        /// Holds the subscribers added through the PropertyChanged accessors, and is null while
        /// there are none.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        #endregion

        #region Public variable
        /// <summary>
        /// Registered with empty metadata, so the default is null until Initialize assigns the cast
        /// definition; because Initialize sets DataContext to this control, bindings can reach it
        /// by name.
        /// </summary>
        public static readonly DependencyProperty CurrentStateDefinitionProperty = DependencyProperty.Register("CurrentStateDefinition", typeof(ImageDefinition), typeof(ImageControl), new UIPropertyMetadata());
		#endregion

		#region Public constructor
		public ImageControl()
		{
            // LowQuality scaling gives up smoothness in exchange for faster rendering when the
            // bitmap is resized to Height and Width.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }
		#endregion

		#region Public properties

		///<inheritDoc/>
		public ILogger Logger { get; set; }

		///<inheritDoc/>
		public ControlDefinition Definition { get; set; }

		///<inheritDoc/>
		public IWidgetController Controller { get; set; }

        ///<inheritDoc/>
        public IDeviceModel Device { get; set; }

        /// <summary>
        /// Set by Initialize to the same object as Definition after the cast, and reset to null by
        /// Dispose.
        /// </summary>
        public ImageDefinition CurrentStateDefinition
        {
            get { return (ImageDefinition)GetValue(CurrentStateDefinitionProperty); }
            set { SetValue(CurrentStateDefinitionProperty, value); }
        }

        ///<inheritDoc/>
        public bool Enabled
		{
			get { return _Enabled; }
			set {
			  // A caller off the UI thread is blocked by Invoke until the UI thread has stored the
			  // value.
			  if (!this.Dispatcher.CheckAccess())
			  {
				this.Dispatcher.Invoke((Action)(() =>
				{
				  _Enabled = value;
				}));
			  }
			  else
			  {
				_Enabled = value;
			  }
			}
		}

		///<inheritDoc/>
		public bool Visible
		{
			get 
            {
                return _Visible; 
            }
			set
			{
                // The flag is updated at once on the calling thread, while Visibility follows on
                // the UI thread; Collapsed also frees the element's layout space, which Hidden
                // would not.
                _Visible = value;
              if (!this.Dispatcher.CheckAccess())
              {
                this.Dispatcher.Invoke((Action)(() => {
                  this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }));
              }
              else
              {
                this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
              }
            }
		}
  
        ///<inheritDoc/>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The accessors forward to the protected delegate so that OnPropertyChanged can invoke
            // the subscribers directly.
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        #endregion

        #region Other protected methods

		/// <summary>
		/// Raises property changed event with the parameter specified.
		/// </summary>
		/// <param name="info">Name of the property for which property changed event needs to raised</param>
		protected void OnPropertyChanged(string info)
		{
          // With no subscribers the delegate is null, and calling it would throw.
          if (_PropertyChanged == null)
          {
            return;
          }

          _PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		#endregion

		#region Public methods

		///<inheritDoc/>
        public void Initialize()
        {
            //Check if Definition is null or not
            if (Definition == null)
            {
                // Logger is used here without a check, so it has to be assigned before Initialize.
                Logger.Error("ImageControl:: Initialize : Failed to initialize. Definition is null");
                return;
            }

            // The as cast yields null rather than throwing when the definition is some other
            // ControlDefinition type.
            ImageDefinition imageDefinition = Definition as ImageDefinition;
            
            //Check if Definition is null or not
            if (imageDefinition == null)
            {
                Logger.Error("ImageControl:: Initialize : Failed to typecast Control Definition as Image Definition. Image Definition is null");
                return;
            }

            // If the image fails to load, the failure is only logged, and the definition, margin,
            // size and alignment are still applied below.
            SetImageSource(imageDefinition.ImageSource);



            CurrentStateDefinition = imageDefinition;

            //Get Margin
            SetMargin(imageDefinition);

            // A value of -1 means not specified, so the current value is kept (NaN, meaning auto
            // size, unless set elsewhere). For example, Height 32 gives 32, while -1 leaves Height
            // as it was.
            Height = imageDefinition.Height != -1 ? imageDefinition.Height : Height;
            Width = imageDefinition.Width != -1 ? imageDefinition.Width : Width;
            SetVerticalAlignment(imageDefinition.VerticalAlignment);
            SetHorizontalAlignment(imageDefinition.HorizontalAlignment);
            // Bindings on this element resolve against the control itself, which includes
            // CurrentStateDefinition.
            DataContext = this;
        }

        /// <summary>
        /// Parses a "left,top,right,bottom" string; for example, "5,10,5,0" gives
        /// Thickness(5,10,5,0). Empty entries are removed first, so "5,,10,5" leaves three items
        /// and is rejected. Entries after the fourth are ignored. Any parse failure returns before
        /// Margin is assigned, so a partial margin is never applied.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double leftMargin, topMargin, rightMargin;
            double bottomMargin = 0;

            //Split Margin Data
            string[] mData = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            //Check if Margin Data is empty or not
            if (mData.Count() < 4)
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            //Parse Left Margin
            if (!Double.TryParse(mData[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", mData[0]));
                return;
            }

            //Parse Top Margin
            if (!Double.TryParse(mData[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", mData[1]));
                return;
            }

            //Parse Right Margin
            if (!Double.TryParse(mData[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", mData[2]));
                return;
            }

            //Parse Bottom Margin
            if (!Double.TryParse(mData[3].ToString(), out bottomMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", mData[3]));
                return;
            }
    
            Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        /// <summary>
        /// Method to set Horizontal Alignment of the control.
        /// </summary>
        private void SetHorizontalAlignment(string hAlignment)
        {
            if (string.IsNullOrEmpty(hAlignment))
            {
                return;
            }

            // Matching ignores case, so "Center" and "center" behave the same. Any other text,
            // like a null or empty one, leaves the current alignment unchanged.
            switch (hAlignment.ToLower())
            {
                case "left":
                    HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "right":
                    HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "center":
                    HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "stretch":
                    HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
        }

        /// <summary>
        /// Method to set Vertical Alignment of the control.
        /// </summary>
        private void SetVerticalAlignment(string vAlignment)
        {
            if (string.IsNullOrEmpty(vAlignment))
            {
                return;
            }

            switch (vAlignment.ToLower())
            {
                case "top":
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "bottom":
                    VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "center":
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "stretch":
                    VerticalAlignment = VerticalAlignment.Stretch;
                    break;
            }
        }

        /// <summary>
        /// Loads the named file from the device package as a bitmap, and logs without changing
        /// Source when the device, the package or the stream is missing.
        /// </summary>
        private void SetImageSource(string imageSource)
        {
            if (Device == null || Device.Package == null)
            {
                Logger.Error(string.Format("ImageControl::SetImageSource:Failed to set Image Source {0}. Device is Null", imageSource));
                return;
            }

            using (System.IO.Stream stream = Device.Package.GetFileStream(imageSource))
            {
                if (stream == null)
                {
                    Logger.Error(string.Format("ImageControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", imageSource));
                    return;
                }

                // BitmapCacheOption.OnLoad decodes the whole image during Create, so the bitmap
                // stays usable after the using block disposes the stream.
                Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                stream.Close();
            }
        }

        /// <summary>
        /// Method to Dispose API widgets
        /// </summary>
        public void Dispose()
        {
            // The public Dispose always takes the releasing path.
            Dispose(true);
        }

        ///<inheritDoc/>
        public virtual void Dispose(bool disposable)
        {
            // Clearing Source lets the decoded bitmap go, and clearing the other references
            // detaches the control from its device, controller and definitions.
            if(disposable)
            {
                this.Source = null;
                Definition = null;
                CurrentStateDefinition = null;
                Device = null;
                Controller = null;
            }
        }

        #endregion
    }
}
