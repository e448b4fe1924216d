namespace DTMFSx400HART.Ui.View
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RounderProgressBarControl.xaml
    /// </summary>
    public partial class RounderProgressBarControl : UserControl, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Timer to update the progress control in invdividual intervals.
        /// </summary>
        private Timer _Timer;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the RounderProgressBarControl class.
        /// </summary>
        public RounderProgressBarControl()
        {
            // This uses the same theme rule as the status bar. Failures are ignored, so the
            // spinner still builds.
            try
            {
                string[] InFile;
                string filePath = string.Empty;
                ResourceDictionary resourceFile = new ResourceDictionary();
                var ExecutingAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.Exists(Path.Combine(ExecutingAssemblyLocation, "Theme")) == true)
                {
                    InFile = Directory.GetFiles(Path.Combine(ExecutingAssemblyLocation, "Theme\\"));
                    if (InFile.Count() != 0)
                    {
                        filePath = InFile.Where(package => Path.GetExtension(package).Equals(".xaml")).FirstOrDefault();
                        if (string.IsNullOrEmpty(filePath) == false)
                        {
                            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(filePath, UriKind.Absolute) });
                        }
                    }
                    else
                    {
                        this.Resources.Clear();
                        this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                    }
                }
                else
                {
                    this.Resources.Clear();
                    this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                }
            }
            catch (Exception)
            {
            }

            this.InitializeComponent();
            // The timer starts on Loaded rather than here, so the spinner turns only once it is in
            // a visual tree.
            this.Loaded += this.OnLoaded;
        }
#endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// OnLoaded method used to event is raised when a System.Windows.Controls.UserControl is laid out, rendered, and ready for interaction.
        /// </summary>
        /// <param name="sender">object of the sender</param>
        /// <param name="e">event arguments</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the control re-enters a visual tree; the timer made at
            // the first load keeps running, so no second one is made.
            if (this._Timer != null)
            {
                return;
            }

            // At 100 ms per tick and 30 degrees per tick, a full turn takes 12 ticks, or 1.2
            // seconds.
            this._Timer = new Timer(100);
            this._Timer.Elapsed += this.OnTimerElapsed;
            this._Timer.Start();
        }

        /// <summary>
        /// OnTimerElapsed to handle the timer.
        /// </summary>
        /// <param name="sender">object of the sender</param>
        /// <param name="e">event arguments</param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the angle change is
            // marshalled to the canvas Dispatcher, whose thread owns the RotateTransform.
            this.rotationCanvas.Dispatcher.BeginInvoke(new VoidDelegate(() =>
            {
                this.SpinnerRotate.Angle += 30;
                // Starting at 0, the angle steps 30, 60 … 360 and then resets to 0, so it stays
                // within 0–330 between ticks. A starting angle that is not a multiple of 30 would
                // never equal 360.
                if (this.SpinnerRotate.Angle == 360)
                {
                    this.SpinnerRotate.Angle = 0;
                }
            }));
        }

        /// <summary>
        /// Dispose the base components
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose the base components
        /// </summary>
        /// <param name="isDisposable">indicates whether the base components are disposable or not.</param>
        private void Dispose(bool isDisposable)
        {
            // Unhooking Loaded keeps a later load from starting a new timer. Callbacks already
            // queued to the dispatcher may still run after Dispose; they only change the angle.
            if (isDisposable == true)
            {
                this.Loaded -= this.OnLoaded;
                if (this._Timer != null)
                {
                    this._Timer.Elapsed -= this.OnTimerElapsed;
                    this._Timer.Dispose();
                    this._Timer = null;
                }
            }
        }
#endregion Private Methods

        #region Private Delegates

        /// <summary>
        /// This a delegate called VoidDelegate.
        /// </summary>
        private delegate void VoidDelegate();

        #endregion Private Delegates
    }
}
