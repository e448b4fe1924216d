using System;
using System.Linq;
using System.Windows.Controls;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Represents the Menu element as defined in DPI Config file.  
    /// Menu element is a key under DeviceModel element and specifies the 
    /// structure of the Menu Items, SubMenu Items, Widget names for a specific device.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class MenuDefinition : MenuItemDefinition
    {
    }
    /// <summary>
    /// Represents the Wave Date as defined in DPI Config file.  
    /// Wave Date  element is a key under DeviceModel element and specifies 
    /// waveform, date  and unit  for a specific device.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class WaveDateDefinition : WaveControlDefinition
    {
        /// <summary>
        /// Initialize a new instance of the Wave Date class with defualt values.
        /// </summary>
        public WaveDateDefinition()
        {
            // Turned on by default so a wave date element shows its unit unless the config file
            // says otherwise.
            ShowUnit = true;
            // TypeOf is the resource key the control factory looks up to find the DataTemplate, so
            // this string has to match a key in the control dictionary.
            TypeOf = "WaveDate"; 
        }
    }
    /// <summary>
    /// Represents the Widget element as defined in DPI Config file.  
    /// Widget element is a key under DeviceModel element and specifies the 
    /// definition of  a specific widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class WidgetDefinition : ContainerDefinition
    {
        #region Public Properties

        #region Configurable


        /// <summary>
        /// Configurable property to define the name of the widget where this widget will be
        /// displayed. TARGET attribute specifies the region of UI that specified widget 
        /// will be loaded to.
        /// </summary>
        [ConfigXMLField("target")]
        public String Target{ get; set; }

        /// <summary>
        /// Configurable property to define the look of the widget that is whether to white background
        /// or to follow the theme. Example: Measured Variables has white background, hence style = true. 
        /// </summary>
        [ConfigXMLField("style")]
        public Boolean Style { get; set; }

        /// <summary>
        /// Configurable property to help in determine whether the help button should be displayed in the widget header.
        /// </summary>
        [ConfigXMLField("showHelp")]
        public Boolean ShowHelp { get; set; }

        /// <summary>
        /// Configurable property to determine whether widget header should be shown or not.
        /// </summary>
        [ConfigXMLField("showHeader")]
        public Boolean ShowHeader { get; set; }

        /// <summary>
        /// Configurable property to determine whewther the widget should request and load all acknowledgements
        /// </summary>
        [ConfigXMLField("loadAckAll")]
        public Boolean LoadAckAll { get; set; }

        /// <summary>
        ///  Configurable property to enable or disable highlighting of the search result
        ///  from parameter finder. 
        /// </summary>
        [ConfigXMLField("isSearch")]
        public Boolean IsSearch { get; set; }

        /// <summary>
        /// Configurable property to determine whether the widget will be loaded
        /// at the startup. Default is FALSE => widget are loaded when the menu containing
        /// the widget is clicked. TRUE => widgets are loaded at StartUp.
        /// </summary>
        [ConfigXMLField("loadOnStartup")]
        public Boolean LoadOnStartup { get; set; }

        /// <summary>
        /// Widget overide the configurational definition property CanSubscribe to TRUE by default.
        /// </summary>
        [ConfigXMLField("canSubscribe")]
        public Boolean CanSubscribe { get; set; }

   

        /// <summary>
        /// Configurable Property added in DAC 9.6.15 . refer UPD Harmony Issue #L - 362
        /// Note: Update Interval has less effect in 9.6.15 , hence widget level Update interval is utilized.
        /// </summary>
        [ConfigXMLField("updateInterval")]
        public Int32 UpdateInterval { get; set; }

        /// <summary>
        /// Configurable property that by default is true to 
        /// allow widget to request all the parameters under
        /// its own definition. i.e if widget defition contains 
        /// by default widget will use ConfigReader to read
        /// all the parameters definition from DPI package in order to request DD parameter
        /// value using DAC. Default values = TRUE.
        /// </summary>
        /// <remarks>
        /// When the widget cs code does the DAC data request
        /// for any size, this INI option will be made FALSE
        /// just like in Local Display LogVar screen.
        /// Refer to the MR Documentation.
        /// </remarks>
        [ConfigXMLField("syncDataOnLoad")]
        public Boolean SyncDataOnLoad { get; set; }

        /// <summary>
        /// Configurable property to determine which widget class to instantiate from the WDK WidgetLib DLLs.
        /// The WidgetLib contains pre-developed and pre-tested widgets that perform standard functions for FDI UIP Devel-
        /// opers. All WidgetLib widgets take a widget mode as an input when they are initialized. This allows a widget
        /// to behavior differently, depending on the mode (for instance, an edit widget behaves differently depending on
        /// whether it is in view or edit mode). The available widget modes are:
        /// • Base—Corresponds to reading all widget values and writing none.
        /// • Edit—Corresponds to all values in the widget being active, and therefore changeable. Corresponds to reading all
        /// widget values and writing all widget values.
        /// • CriticalConfig—Corresponds to some set number of values being identified as critical and therefore editable. A
        /// critical widget has read, write, and alert capabilities.
        /// • Dashboard—Corresponds to a subset of the widget values being displayed. Dashboard widgets require only
        /// basing capabilities, and use the default Ddx\*.ddl and Ddx\*.xml files.
        /// • Static—Corresponds to none of the values being active and therefore editable. A static widget has read only
        /// capabilities.
        /// • DynamicView—Corresponds to the display of parameters across the full dynamic range and provides a roll-
        /// ing chart interface.
        /// • LoggerView—Corresponds to the display of long-term trending and data capture of parameters over time.
        /// • Index—Corresponds to the display of pre-sorted Analyzer parameter data.
        /// </summary>
        [ConfigXMLField("widgetType")]
        public String WidgetType
        {
            // This value comes from the widgetType attribute; when the attribute is absent it
            // stays null, because the constructor sets no default for it.
            get;
            set;
        }

        /// <summary>
        /// Returns widget View 
        /// </summary>
        public ViewDefinition View
        {
            // Returns null when there is no child named "View", and also when that child is not a
            // ViewDefinition, so callers must check the result for null.
            get { return GetElement("View") as ViewDefinition; }
        }
        #endregion

        /// <summary>
        ///    Initialize a new instance of the WidgetDefinition class with default values
        /// </summary>
        public WidgetDefinition()
            : base()
        {
           
            // These defaults are set in the constructor and are overwritten only when the config
            // file supplies the matching attribute.
            CanSubscribe = true;
            // Zero is the default when the widget's config gives no updateInterval of its own.
            UpdateInterval = 0; // default value 
            SyncDataOnLoad = true;
            LoadAckAll = false;
            // A widget with no target attribute is loaded into the region named
            // ContentHolderWidget.
            Target = "ContentHolderWidget"; 
            IsSearch = true;
            ShowHeader = true;
            ShowHelp = false;
            // Value is inherited from the base class; the widget sets it to "0" as its starting
            // value.
            Value = "0";
            Style = false;
        }

        #endregion
    }

    /// <summary>
    /// Represents the View element as defined in DPI Config file.  
    /// View element is a key under Widget element and specifies the 
    /// Layout of a specific widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class ViewDefinition: LayoutDefinition
    {
        /// <summary>
        /// Initialize a new instance of the View Definition class with default values.
        /// </summary>
        public ViewDefinition() : base()
        {
            // The name is fixed to "View" so that GetElement("View") on a widget or a method page
            // layout can find this element.
            this.Name = "View";
        }
    }

    /// <summary>
    /// Represents the Method Page property as defined in DPI Config file.  
    /// This profile is a key under Widget element and specifies the 
    /// Layout of a specific widget.
    /// <para></para>
    /// </summary>
    [Serializable]   
    public class MethodPageLayoutDefinition : LayoutDefinition
    {
       /// <summary>
        /// Returns widget View 
        /// </summary>
        public ViewDefinition View
        {
            // Returns null when there is no child named "View", or when the child found is some
            // other type.
            get { return GetElement("View") as ViewDefinition; }
        }

        /// <summary>
        /// Returns widget Subscriptions 
        /// </summary>
        public SubscriptionCollctionDefinition Subscriptions
        {
            // The type check is exact, so a child whose type derives from
            // SubscriptionCollctionDefinition is not matched.
            get
            {
                SubscriptionCollctionDefinition ret = null;
                // When there are several matching children, only the first one in Children is
                // returned; when there are none, the result is null.
                IConfigurationElement el = (from C in Children
                                            where C.GetType() == typeof(SubscriptionCollctionDefinition)
                                            select C).FirstOrDefault();
                if (el != null)
                {
                    // The cast always succeeds here, because the query has already checked that
                    // the type is exactly SubscriptionCollctionDefinition.
                    ret = el as SubscriptionCollctionDefinition;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns widget Mediators 
        /// </summary>
        public WidgetMediatorsDefinition Mediators
        {
            // This compares the exact type, so a plain WidgetMediatorDefinition child is never
            // returned; only a WidgetMediatorsDefinition child counts.
            get
            {
                WidgetMediatorsDefinition ret = null;
                // Only the first matching child is returned, and the result is null when no child
                // matches.
                IConfigurationElement el = (from M in Children
                                            where M.GetType() == typeof(WidgetMediatorsDefinition)
                                            select M).FirstOrDefault();
                if (el != null)
                {
                    ret = el as WidgetMediatorsDefinition;
                }
                return ret;
            }
        }
    };
    
    /// <summary>
    /// Represents the WidgetMediators element as defined in DPI Config file.  
    /// Subscription element is a key under Subscription element and specifies the 
    /// configuration of the operations to be performed by the selected widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class WidgetMediatorsDefinition : WidgetMediatorDefinition
    {
        /// <summary>
        /// Initialize a new instance of the WidgetMediatorsDefinition definition class with defualt values.
        /// </summary>
        public WidgetMediatorsDefinition()
        {
        }
    }

    /// <summary>
    /// Represents the WidgetMediator element as defined in DPI Config file.  
    /// Subscription element is a key under Subscription element and specifies the 
    /// configuration of the operations to be performed by the selected widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class WidgetMediatorDefinition : ConfigurationElement
    {
        /// <summary>
        /// Configurable property that defines the enabling rule of the mediator.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }
    }

    /// <summary>
    /// Represents the Event Subscription element as defined in DPI Config file.  
    /// Subscription element is a key under Subscription element and specifies the 
    /// configuration of the operations to be performed by the selected widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class EventSubscriptionDefinition : ConfigurationElement
    {
        /// <summary>
        /// Initialize a new instance of the EventSubscriptionDefinition class with default values.
        /// </summary>
        public EventSubscriptionDefinition()
            : base()
        {
        }
    }

    /// <summary>
    /// Represents the Event element as defined in DPI Config file.  
    /// Subscription element is a key under Subscription element and specifies the 
    /// configuration of the operations to be performed by the selected widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class EventDefinition : ConfigurationElement
    {
        /// <summary>
        /// Configurable property that defines the enabling rule of the mediator.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }
    }

    /// <summary>
    /// Represents the Subscription collection element as defined in DPI Config file.  
    /// SubscriptionCollctionDefinition element is a key under widget element and specifies the 
    /// configuration of the operations to be performed by the selected widget.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class SubscriptionCollctionDefinition : ConfigurationElement
    {
        /// <summary>
        /// Initialize a new instance of the SubscriptionCollctionDefinition definition class with defualt values.
        /// </summary>
        public SubscriptionCollctionDefinition()
            : base()
        {

        }
    }

    /// <summary>
    /// Represents the EventMethod element as defined in DPI Config file.  
    /// EventMethodDefinition element is a key under MethodPageLayoutDefinition and specifies the 
    /// configuration of the methods to be performed on the selected widget event.
    /// <para></para>
    /// </summary>
    [Serializable]
    public class EventMethodDefinition : ConfigurationElement
    {
        /// <summary>
        /// Configurable property that defines the enabling rule of the EventMethodDefinition.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }
    }
}
