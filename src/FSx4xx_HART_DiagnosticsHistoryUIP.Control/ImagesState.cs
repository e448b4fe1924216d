/*
 * Shows one of several images inside a DataControl, picking it by matching a data item's device
 * value. Initialize runs the base setup, then resolves DataItem from the definition and subscribes
 * to its PropertyChanged. It then sizes and aligns the inner _Icon from an ImageStateDefinition.
 * On each data item change, the handler walks the definition's child ImageDefinitions. Each child
 * whose Value equals the device value's text has its image loaded on the UI thread, and Tag is set
 * to that child's NavigationEvent. Dispose removes the subscription before clearing the
 * definition.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using wControl = System.Windows.Controls.Image;

using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
	/// <summary>
	/// Class defining Image state control.
	/// </summary>
	public class ImagesState : DataControl
	{
        #region Public variables
        /// <summary>
        /// The Image that is actually shown, placed as Content; the size from the definition is
        /// applied to it and not to this control.
        /// </summary>
        public wControl _Icon = new wControl();
        #endregion
        
        #region Public Constructor
        public ImagesState()
        {
          // Uniform scaling fits the bitmap inside _Icon while keeping its aspect ratio.
          _Icon.Stretch = Stretch.Uniform;
          Content = _Icon;
          RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }
		#endregion
		
		#region Protected methods

		///<inheritDoc/>
		protected override void ApplyControlState()
		{
		}
		#endregion

		#region Other public methods
		
		/// <summary>
        /// This method initializes the API widgets and associates the data item definition.
		/// </summary>
		public override void Initialize()
        {
            //Initialize base widget
            base.Initialize();
            
            //Check if Definition is null or not
            if (Definition == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to initialize. Definition is null");
                return;
            }

            // DataItem is read right after this call; if it is null, the control logs and never
            // subscribes, so no image is ever chosen.
            SetDataItem(Definition.DataItem);

            //Check if Dataitem is null or not
            if (DataItem == null)
            {
                Logger.Error(string.Format("ImagesState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition));
                return;
            }

            // The handler is attached before the type check below, so it stays attached even if
            // that check fails; the handler repeats the cast itself.
            DataItem.PropertyChanged += OnDataItemPropertyChanged;

            // A definition whose Type is null is rejected here as well, which leaves the icon
            // unsized and unaligned.
            ImageStateDefinition imagesState = Definition as ImageStateDefinition;

            //Check if Definition is null or not
            if (imagesState == null || imagesState.Type == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null");
                return;
            }

            //Set Height and Width
            _Icon.Height = imagesState.Height != -1 ? imagesState.Height : _Icon.Height;
            // As with Height, -1 means not specified and keeps the icon's current width.
            _Icon.Width = imagesState.Width != -1 ? imagesState.Width : _Icon.Width;

            //Get Margin
            SetMargin(imagesState);

            SetVerticalAlignment(imagesState.VerticalAlignment);
            SetHorizontalAlignment(imagesState.HorizontalAlignment);
            // Bindings on this control resolve against the control itself.
            DataContext = this;
        }

        /// <summary>
        /// Virtual, so a derived class can change how the file is loaded. OnLoad decodes the image
        /// fully before the stream is disposed at the end of the using block.
        /// </summary>
        protected virtual void SetImageSource(string fileName)
        {
          if(Device == null || Device.Package == null)
          {
            _Log.Error(string.Format("ImageStateControl::GetImageSource:Failed to load Image Source {0}. Device is Null", fileName));
            return;
          }

          using (System.IO.Stream stream = Device.Package.GetFileStream(fileName))
          {
            if (stream == null)
            {
              _Log.Error(string.Format("ImageStateControl::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
              return;
            }

            _Icon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            stream.Close();
          }
        }

        /// <summary>
        /// The handler is removed before Definition is cleared, so no further change notifications
        /// reach this control before the base class finishes disposing.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if(disposable)
            {
                //Remove DataItem Event Handlers.
                if (DataItem != null)
                    DataItem.PropertyChanged -= OnDataItemPropertyChanged;

                Definition = null;
            }

            base.Dispose(disposable);
        }
		#endregion

		#region Event handlers

		/// <summary>
		/// For example, a DeviceValue of 3 becomes "3" and is compared exactly with each child's
		/// Value. Children with an empty Value are skipped. The loop does not stop at the first
		/// match, so when several children match, the last one's image and Tag remain.
		/// </summary>
		protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Definition == null || DataItem == null || DataItem.DeviceValue == null)
            {
                Logger.Error("ImagesState:: DataItem_PropertyChanged : Failed to load Dataitem Definition.");
                return;
            }

            ImageStateDefinition imagesState = Definition as ImageStateDefinition;

            if (imagesState == null)
            {
                Logger.Error("ImagesState:: DataItem_PropertyChanged : Failed to typecast Control Definition as Image State Definition. Image State Definition is null");
                return;
            }

            foreach (IConfigurationElement child in imagesState.Children)
            {
                // This is a direct cast, so a child that is not an ImageDefinition throws
                // InvalidCastException.
                ImageDefinition imageDefinition = (ImageDefinition)child;

                if ((Definition == null || string.IsNullOrEmpty(imageDefinition.Value)) || DataItem.DeviceValue.ToString() != imageDefinition.Value)
                {
                    continue;
                }

                // Change notifications can come from a worker thread, and Invoke blocks that
                // thread until the UI thread has set the image.
                if(Dispatcher.CheckAccess()==false)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // A matching child with no ImageSource changes neither the image nor Tag.
                        if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                        {
                            SetImageSource(imageDefinition.ImageSource);
                            Tag = imageDefinition.NavigationEvent;
                        }
                    }));
                }
                else
                {
                    if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                    {
                        SetImageSource(imageDefinition.ImageSource);
                        Tag = imageDefinition.NavigationEvent;
                    }
                }
            }
        }
		#endregion
	}
}
