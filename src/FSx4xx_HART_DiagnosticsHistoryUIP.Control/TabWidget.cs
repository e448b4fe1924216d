using System;
using System.Linq;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for TabWidget.xaml
    /// </summary>
    public partial class TabWidget : WidgetControl
    {
        #region "Definition"
        /// <summary>
        /// WidgetDefinition
        /// </summary>
        public TabWidgetDefinition WidgetDefinition
        {
            get
            {
                // Yields null when Definition is not a TabWidgetDefinition, and BuildLayout then
                // does nothing without logging.
                return Definition as TabWidgetDefinition;
            }
            set
            {
                Definition = value;
            }
        }
        #endregion

        #region "Constructor"
        /// <summary>
        /// TabWidget constructor
        /// </summary>
        /// <remarks>
        /// If you need to call a factory to construct child controls or initalise the control
        /// do this in the context of an Initialse method (which you will override)
        /// </remarks>
        public TabWidget()
        {
            InitializeComponent();
        }
        #endregion

        #region "Override Methods"
        /// <summary>
        /// Creates the device widget.
        /// </summary>
        /// <returns></returns>
        protected override IWidgetController CreateController()
        {
            // Without a Device there is no controller, so Initialize logs an error and stops.
            return Device != null ?  new WidgetController(Device, Logger) : null;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Checked after base.Initialize(). When null, the layout is never built and nothing is
            // subscribed.
            if (Controller == null)
            {
                Logger.Error("TabWidget :: Initialize :  Failed to initialize. Controller is Null", LogType.FILE_AND_SERVER);
                return;
            }
            // The controller is initialized before the layout is built because the control factory
            // is handed this same controller. Subscribe is the last step, after Content is set.
            Controller.Initialize();
            BuildLayout();
            Controller.Subscribe();
        }

        /// <summary>
        /// Method used to build the widget control layout
        /// </summary>
        private void BuildLayout()
        {
            if (WidgetDefinition != null && WidgetDefinition.View != null)
            {
                //Check for TabControlView Definition
                var tabControlDefinition = WidgetDefinition.View.Children.FirstOrDefault() as TabControlDefinition;

                // Only the first child is tried. An empty Children list or a first child of
                // another type both end here.
                if (tabControlDefinition == null)
                {
                    Logger.Error($"TabWidget:: BuildLayout : Failed to typecast Widget definition children {WidgetDefinition.View.Children.FirstOrDefault()} as TabControl Definition. TabControl Definition is Null", LogType.FILE_AND_SERVER);
                    return;
                }

                if (Device != null && Device.ControlFactory != null && Controller != null)
                {
                    var control = Device.ControlFactory.CreateControl(Controller, tabControlDefinition);
                    // A null control leaves the current Content unchanged and logs nothing.
                    if (control != null)
                    {
                        Content = control;
                    }
                }
                else
                {
                    Logger.Error($"TabWidget:: BuildLayout : Failed to Build Layout for {tabControlDefinition}. Device or Controller is Null", LogType.FILE_AND_SERVER);
                }
            }
        }


        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="isDisposable">if set to <c>true</c> [disposable].</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (Content != null)
                {
                    // Only content implementing IControl is disposed here. Any other content is
                    // left as it is.
                    var content = Content as IControl;
                    if (content != null)
                    {
                        content.Dispose();
                        content = null;
                    }
                }
            }
            // Runs for both true and false.
            base.Dispose(isDisposable);
        }
        #endregion

        #region "Launcher"
        /// <summary>
        /// The widget shown: this widget once built, or the widget added to it.
        /// </summary>
        public IWidget ActiveWidget { get; private set; }

        public void BuildWidget(string widgetName)
        {
            WidgetName = widgetName;
            ActiveWidget = this;
        }

        public void AddWidget(IWidget widget)
        {
            if (Widgets == null)
            {
                Widgets = new UIWidgetCollection();
            }
            Widgets.Add(widget);
            Content = widget;
            ActiveWidget = widget;
        }

        public void ClearTabItemHotStyle(IWidget widget)
        {
            ClearHotItems();
        }
        #endregion

        #region "Culture Changed"

        /// <summary>
        /// Called when [culture changed].
        /// </summary>
        /// <param name="culture">The culture.</param>
        public void OnCultureChanged(string culture)
        {

        }
        #endregion
    }
}
