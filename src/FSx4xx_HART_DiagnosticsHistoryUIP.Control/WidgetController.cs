/*
 * Drives one configured widget against a device model. It holds the widget's bindable data items,
 * its named UI controls, its mediators and its device data subscriptions, and moves values between
 * them. Initialize builds subscriptions and mediators from the control definition and hooks the
 * device online state. Activate then hands feature, formatter and validator names to the device
 * managers, runs a one-shot read of every bindable item and starts the periodic subscriptions;
 * Deactivate undoes these steps. Read results flow into bindable items, the items that depend on
 * them and the device's own item copies, then to mediators. User edits mark items hot, and
 * WriteHotItemsAsync writes the hot items and feeds the results back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Delegates;
using uFdiUIP.Core.UI;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.DataValues;
using uFdiUIP.Core.Util;
using uFdiUIP.Core.Log;
using System.Text;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Subscription;
using uFdiUIP.Core.Common;
using Utility = uFdiUIP.Core.Util;
using uFdiUIP.Core.Device;
using uFdiUIP.Core;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
	/// <summary>
	/// The constructor only allocates empty collections. Widget, Definition and a non-null device
	/// must be in place before Initialize, because Initialize reads the definition, reads
	/// Widget.Mode for every subscription it creates and hooks the device online event. Activate
	/// and Deactivate may then be called repeatedly. Dispose tears everything down and leaves the
	/// collections, the device and the definition null, after which the null checks in many methods
	/// make them return early.
	/// </summary>
	public class WidgetController : IWidgetController, IDisposable
	{
		#region Protected Variables
		/// <summary>
		/// Maps a control definition name to every control registered under it. Several controls
		/// may share one name, but GetControl and the Enable, Disable, Show and Hide helpers only
		/// act on the first control in the list.
		/// </summary>
		protected Dictionary<string, List<IControl>> _ControlDictionary;
		/// <summary>
		/// Set by Activate and cleared by Deactivate. It decides whether an online event resumes
		/// the subscriptions or pauses them, and whether a finished one-shot read enables the
		/// widget again.
		/// </summary>
		protected bool _IsActive = false;
		protected ILogger _Log = null;
		/// <summary>
		/// Taken from Widget when it is a WPF FrameworkElement. Read and write completion callbacks
		/// are posted through it with BeginInvoke, so user callbacks run on that element's thread.
		/// </summary>
		protected System.Windows.Threading.Dispatcher _Dispatcher = null;

		/// <summary>
		/// Bindable data items keyed by name. This is the source for one-shot reads, hot-item
		/// writes, the dirty and hot state, and the value lookups by name.
		/// </summary>
		protected DataItemCollection _BindableItemCollection;
		/// <summary>
		/// Feature names parsed from the IncludeIf and EnableIf expressions of controls. They are
		/// handed to the device FeatureManager when the widget activates or the device comes online
		/// while the widget is active.
		/// </summary>
		protected List<string> _Features = null;
		/// <summary>
		/// Formatter names, or data type names when no formatter is given, gathered by AddDataItem.
		/// They are subscribed to the device FormatterManager together with the features.
		/// </summary>
		protected List<string> _Formatters = null;
		/// <summary>
		/// Free-form object bag behind SetObject and GetObject. Storing a key again overwrites the
		/// earlier value.
		/// </summary>
		protected Dictionary<string, object> _ObjectCollections;
		/// <summary>
		/// Maps the name of a related device item to the bindable items that depend on it.
		/// UpdateReadItemValue uses it to pass a read result to each dependent item, and it is
		/// filled by Subscribe() and by RefreshWidgetItems.
		/// </summary>
		protected Dictionary<string, List<IDataItem>> _RelatedItemToBindableItemMap;
		/// <summary>
		/// Validator type names gathered from the ValidatorDefinition children of each added data
		/// item. They are subscribed to the ValidatorManager together with the widget mode.
		/// </summary>
		protected List<string> _Validators = null;
		protected MediatorCollection _MediatorCollection = null;
		/// <summary>
		/// Backing delegate for the WidgetHotStateChanged event. It is raised through
		/// OnWidgetHotStateChanged after each user edit of a bindable item.
		/// </summary>
		protected WidgetHotStateChangeDelegate _WidgetHotStateChanged = null;
		/// <summary>
		/// Taken around adds and removals on the subscription collection and around the pause and
		/// resume loops, so these steps do not interleave between threads.
		/// </summary>
		protected object _SubscriptionLock;
		/// <summary>
		/// Periodic subscriptions owned by this widget. Dispose sets the field to null.
		/// </summary>
		protected DeviceDataSubscriptionCollection _SubscriptionCollection;
		protected IWidget _Widget = null;
		protected IDeviceModel _Device = null;

		/// <summary>
		/// Configuration tree of the widget. Its children supply the subscription, mediator and
		/// EventSubscription elements.
		/// </summary>
		protected ControlDefinition _Definition;

		/// <summary>
		/// Id returned by FeatureManager.Subscribe. It is kept so that the same manager
		/// subscription can be released on deactivation or when the device goes offline. The
		/// formatter and validator ids below follow the same pattern.
		/// </summary>
		protected string _FeatureSubscriptionId;
		protected string _FormatterSubscriptionId;
		protected string _ValidatorSubscriptionId;
		/// <summary>
		/// Cleared at the end of Activate and set at the end of Deactivate. It is volatile, so a
		/// read on another thread sees the latest write.
		/// </summary>
		protected volatile bool _IsStopped = false;
        /// <summary>
        /// One-shot subscription created by RefreshWidgetItems for ordinary device items. It
        /// detaches its handler and unsubscribes itself on its first response.
        /// </summary>
        protected IDeviceDataSubscription _ReadSubscription;
        /// <summary>
        /// One-shot subscription for DD items, created by RefreshWidgetItems and ended by its first
        /// response in the same way as the one above.
        /// </summary>
        protected IDeviceDataSubscription _ReadDDSubscription;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the controller for the given device and logger
        /// </summary>
        /// <param name="device">IDeviceModel</param>
        /// <param name="logger">ILogger</param>
        public WidgetController(IDeviceModel device, ILogger logger)
        {
            // The logger and device are stored as given. The logger is called without null checks
            // throughout the class, so it is expected to be non-null.
            _Log = logger;
            _Device = device;
            _MediatorCollection = new MediatorCollection();
            _SubscriptionCollection = new DeviceDataSubscriptionCollection();
            _RelatedItemToBindableItemMap = new Dictionary<string, List<IDataItem>>();
            _ControlDictionary = new Dictionary<string, List<IControl>>();
            _ObjectCollections = new Dictionary<string, object>();
            _BindableItemCollection = new DataItemCollection();
            _Features = new List<string>();
            _Formatters = new List<string>();
            _SubscriptionLock = new object();
            _Validators = new List<string>();
        }
        #endregion

        #region API's
        /// <summary>
        /// Gets the IsActive
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
        }

        /// <summary>
        /// Gets all the mediators owner by the controller
        /// </summary>
        public MediatorCollection MediatorCollection
        {
            get
            {
                return _MediatorCollection;
            }
        }

        /// <summary>
        /// Gets the BindableItemCollection
        /// </summary>
        public DataItemCollection BindableItemCollection
        {
            get
            {
                return _BindableItemCollection;
            }
        }

        /// <summary>
        /// Sets the state of the hot state has been changed
        /// </summary>
        public event WidgetHotStateChangeDelegate WidgetHotStateChanged
        {
            add
            {
                _WidgetHotStateChanged += value;
            }
            remove
            {
                _WidgetHotStateChanged -= value;
            }
        }

        /// <summary>
        /// Gets/Sets the IsSubscribable
        /// </summary>
        public bool IsSubscribable { get; set; }

        /// <summary>
        /// Gets/Sets the _Widget
        /// </summary>
        public IWidget Widget
        {
            get
            {
                return _Widget;
            }
            set
            {
                // The dispatcher is captured only when the new widget is a FrameworkElement.
                // Assigning any other widget keeps the previous dispatcher, which stays null if
                // none was ever captured.
                _Widget = value;

                if (value is System.Windows.FrameworkElement)
                {
                    _Dispatcher = (value as System.Windows.FrameworkElement).Dispatcher;

                }
            }
        }

        /// <summary>
        /// Gets WidgetSubscriptions
        /// </summary>
        public DeviceDataSubscriptionCollection WidgetSubscriptions
        {
            get
            {
                return _SubscriptionCollection;
            }
        }

        /// <summary>
        /// Gets the Name of the UI
        /// </summary>
        public string Name
        {
            get
            {
                // Null until a definition has been assigned.
                return this.Definition == null ? null : this.Definition.Name;
            }
        }

        /// <summary>
        /// Gets/Sets the _Device
        /// </summary>
        public IDeviceModel Device
        {
            get
            {
                return _Device;
            }
            set
            {
                _Device = value;
            }
        }

        /// <summary>
        /// Gets the _ResourceProvider
        /// </summary>
        public uFdiUIP.Core.Localization.IResourceProvider ResourceProvider
        {
            get
            {
                // Null when there is no device or the device has no resource provider. The
                // error-message handlers test this before they localize any text.
                return this._Device == null || this._Device.ResourceProvider == null ? null : this._Device.ResourceProvider;
            }
        }

        /// <summary>
        /// Gets/Sets the _Definition
        /// </summary>
        public ControlDefinition Definition
        {
            get
            {
                return _Definition;
            }
            set
            {
                _Definition = value;
            }
        }

        /// <summary>
        /// Gets the IsDirty
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // True as soon as one bindable item is hot. For example, three items of which only
                // the second is hot give true, and three items with none hot give false. A missing
                // collection counts as clean.
                if (this._BindableItemCollection == null)
                    return false;
                else
                    return this._BindableItemCollection.Where(D => D.IsHot).FirstOrDefault() == null ? false : true;
            }
        }

        /// <summary>
        /// API to invoke the event to notify HotStateHasBeenChanged
        /// </summary>
        public void OnWidgetHotStateChanged()
        {
            // Raised only when a handler is attached. OnItemValueUserChanged calls this on every
            // user edit.
            if (_WidgetHotStateChanged == null)
                return;
            _WidgetHotStateChanged();
        }

        /// <summary>
        /// Initializes the WidgetController
        /// </summary>
        /// <returns>bool</returns>
        public virtual bool Initialize()
        {
            // Subscriptions are built first, then mediators. A subscription failure is only
            // logged, so the returned value reflects the mediator step alone. A widget whose
            // definition has no mediators element therefore returns false even when its
            // subscriptions were created.
            bool returnValue = false;
            returnValue = InitializeSubscriptions();
            if (!returnValue)
            {
                this._Log.Debug("WidgetController :: Initialize : Failed to initialize the subscriptions");
            }
            returnValue = InitializeMediators();
            if (!returnValue)
            {
                this._Log.Debug("WidgetController :: Initialize : Failed to initialize the mediators");
            }

            // Hooked on every call, whatever the results above were; Dispose removes this handler.
            // _Device must be non-null at this point.
            _Device.OnlineStateChangedEvent += new OnlineStateChangeEventDelegate(OnOnlineStateChangedEvent);

            return returnValue;
        }

        /// <summary>
        /// Creates the operation based on the operationDefinition
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public IOperation CreateOperation(OperationDefinition definition)
        {
            // Returns null on every failure path, and each is logged: a missing definition or
            // name, device, type loader or type string, a type that cannot be loaded, or an
            // exception from the constructor.
            IOperation operation = null;

            if (definition == null || string.IsNullOrEmpty(definition.Name))
            {
                this._Log.Error("WidgetController :: CreateOperation : Failed to create Operation, Operation definition or Name is null or Empty");
                return operation;
            }

            if (_Device == null)
            {
                this._Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device object is null");
                return operation;
            }

            if (_Device.TypeLoader == null)
            {
                this._Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device TypeLoader is null");
                return operation;
            }
            if (string.IsNullOrEmpty(definition.Type))
            {
                this._Log.Error("WidgetController :: CreateOperation : Failed to create operation, Definition type not defined");
                return operation;
            }

            Type type = this._Device.TypeLoader.LoadType(definition.Type);

            if (type == null)
            {
                this._Log.Error("WidgetController :: CreateOperation : Failed to create the operation, Operation Type is null");
                return operation;
            }
            try
            {
                // The loaded type needs a constructor taking the operation definition, this
                // controller and the logger, in that order. A type that does not implement
                // IOperation yields null through the as cast rather than an exception.
                operation = Activator.CreateInstance(type, new object[] { definition, this, this._Log }) as IOperation;
            }
            catch (Exception e)
            {
                this._Log.Exception("WidgetController :: CreateOperation : Failed to create the operation", e);
            }

            return operation;
        }

        /// <summary>
        /// Initializes all the subscriptions for the UIP
        /// </summary>
        /// <returns>bool</returns>
        protected bool InitializeSubscriptions()
        {
            // Returns false only when there is no definition. A definition without a subscription
            // collection, or with an empty one, returns true.
            bool returnValue = false;
            if (Definition == null)
            {
                this._Log.Debug("WidgetController :: InitializeSubscriptions : WidgetConfiguration is null");
                return returnValue;
            }
            returnValue = true;
            // The match is on the exact runtime type, so a subclass of
            // SubscriptionCollctionDefinition is not found. Only the first such child is used.
            IConfigurationElement Subscriptions = Definition.Children.Where(C => C.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();
            if (Subscriptions != null)
            {
                SubscriptionCollctionDefinition subscriptionCollection = Subscriptions as SubscriptionCollctionDefinition;
                if (subscriptionCollection == null)
                {
                    this._Log.Info(string.Format("WidgetController :: InitializeSubscriptions : Subscription is not available for {0} widget", Definition.Name));
                    return returnValue;
                }
                foreach (IConfigurationElement element in subscriptionCollection.Children)
                {
                    // Children that are not ConfigurationElement instances are skipped, and
                    // children that are neither subscription kind are ignored.
                    ConfigurationElement configElement = element as ConfigurationElement;
                    if (configElement == null)
                    {
                        continue;
                    }

                    // Plain definitions become periodic interval subscriptions and DD definitions
                    // become DD interval subscriptions. Both are added to the collection, but
                    // neither is started until Subscribe runs.
                    if (configElement is SubscriptionDefinition)
                    {
                        CreateSubscription(configElement as SubscriptionDefinition);
                    }
                    else if (configElement is DDSubscriptionDefinition)
                    {
                        CreateDDSubscription(configElement as DDSubscriptionDefinition);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Method to Create DD subscription
        /// </summary>
        /// <param name="subscriptionDefinition"></param>
        /// <returns></returns>
        public IDeviceDataSubscription CreateDDSubscription(DDSubscriptionDefinition subscriptionDefinition)
        {
            // Returns null only for a null definition. Otherwise the new subscription is returned
            // and also kept in the collection.
            if (subscriptionDefinition == null)
            {
                this._Log.Error("WidgetController :: CreateSubscription : Failed to create subscription, Device or subscriptionDefinition is null");
                return null;
            }
            // The name is the definition name, a space-colon-space separator and a new GUID. For
            // example, a definition named Status gives "Status : " followed by the GUID, so two
            // definitions with the same name still get distinct subscription names.
            IDeviceDataSubscription subscription = new DDDataIntervalSubscription(string.Format("{0} : {1}", subscriptionDefinition.Name, Guid.NewGuid()), this._Device);
            if (subscription != null)
            {
                foreach (IConfigurationElement element in subscriptionDefinition.Children)
                {
                    if (element is IConfigurationElement == false)
                    {
                        continue;
                    }
                    // Each child element's Name becomes a read specifier. SubscribeItem adds it,
                    // together with any related items it pulls in.
                    ReadSpecifier item = new ReadSpecifier(element.Name);
                    SubscribeItem(item, ref subscription);
                }
                // Widget must be assigned before this call, because the subscription takes its
                // operation mode from it.
                subscription.OperationMode = _Widget.Mode;

                // Added under the lock, and only when the collection does not already hold this
                // subscription.
                lock (_SubscriptionLock)
                {
                    if (_SubscriptionCollection != null && !_SubscriptionCollection.Contains(subscription))
                    {
                        _SubscriptionCollection.Add(subscription);
                    }
                }
            }
            return subscription;
        }

        /// <summary>
        /// API to create subscription for the name, publishingInterval, subscriptionItems and priority
        /// </summary>
        /// <param name="name"></param>
        /// <param name="publishingInterval"></param>
        /// <param name="subscriptionItems">List&lt;string&gt;</param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription(string name, float publishingInterval, List<string> subscriptionItems, Priorities priority)
        {
            // An empty or null name is logged at info level and yields null. Null entries in
            // subscriptionItems are skipped, and a null list gives a subscription with no items.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Info("WidgetController :: CreateSubscription : Failed to create subscription, Argument(subscription name) is null");
                return null;
            }
            // Built with the caller's publishing interval. The name gets the same GUID suffix as
            // in the definition-based overloads.
            IDeviceDataSubscription subscription = new DeviceDataIntervalSubscription(string.Format("{0} : {1}", name, Guid.NewGuid()), this._Device, publishingInterval);
            if (subscriptionItems != null)
            {
                foreach (string item in subscriptionItems)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    ReadSpecifier element = new ReadSpecifier(item);
                    SubscribeItem(element, ref subscription);
                }
            }
            // Priority comes from the argument here, while the definition overload parses it from
            // text.
            subscription.OperationMode = _Widget.Mode;
            subscription.Priority = priority;
            lock (_SubscriptionLock)
            {
                if (_SubscriptionCollection != null && !_SubscriptionCollection.Contains(subscription))
                {
                    _SubscriptionCollection.Add(subscription);
                }
            }
            return subscription;
        }

        /// <summary>
        /// API to create subscription using the subscriptionDefinition
        /// </summary>
        /// <param name="subscriptionDefinition"></param>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefinition)
        {
            if (subscriptionDefinition == null)
            {
                this._Log.Error("WidgetController :: CreateSubscription : Failed to create subscription, Device or subscriptionDefinition is null");
                return null;
            }
            IDeviceDataSubscription subscription = new DeviceDataIntervalSubscription(string.Format("{0} : {1}", subscriptionDefinition.Name, Guid.NewGuid()), this._Device, subscriptionDefinition.PublishingInterval);
            if (subscription != null)
            {
                foreach (IConfigurationElement element in subscriptionDefinition.Children)
                {
                    if (element is IConfigurationElement == false)
                    {
                        continue;
                    }
                    ReadSpecifier item = new ReadSpecifier(element.Name);
                    SubscribeItem(item, ref subscription);
                }
                subscription.OperationMode = _Widget.Mode;
                // Enum.Parse is case-sensitive and accepts a member name or a number written as
                // text. Any other text, or null, throws; in that case the subscription has its
                // items but never reaches the collection.
                subscription.Priority = (Priorities)Enum.Parse(typeof(Priorities), subscriptionDefinition.Priority);
                lock (_SubscriptionLock)
                {
                    if (_SubscriptionCollection != null && !_SubscriptionCollection.Contains(subscription))
                    {
                        _SubscriptionCollection.Add(subscription);
                    }
                }
            }
            return subscription;
        }

        /// <summary>
        /// API to get a subscription based on the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns>IDeviceDataSubscription</returns>
        public IDeviceDataSubscription GetSubscription(string name)
        {
            // Returns null for an empty name, logged, or when the collection does not hold the
            // name, not logged.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Info("WidgetController :: GetSubscription : Failed to get subscription, Input Argument(subscription name) is null");
                return null;
            }
            if (_SubscriptionCollection != null && _SubscriptionCollection.Contains(name))
            {
                return _SubscriptionCollection[name];
            }
            else
                return null;
        }

        /// <summary>
        /// API to pause a perticular subscription based on the name of the subscription
        /// </summary>
        /// <param name="name">string</param>
        public void PauseSubscription(string name)
        {
            // Pausing only unsubscribes. The subscription stays in the collection, so
            // ResumeSubscription or ResumeAllSubscription can start it again.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("WidgetController::PauseSubscription: Failed to pause subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                this._Log.Error("WidgetController :: PauseSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Unsubscribe();
        }

        /// <summary>
        /// API to pause the subscription based on the subscription instance
        /// </summary>
        /// <param name="subscription">IDeviceDataSubscription</param>
        public void PauseSubscription(IDeviceDataSubscription subscription)
        {
            // Works on any subscription instance, whether or not it is in the collection. Nothing
            // is added to or removed from the collection.
            if (subscription == null)
            {
                this._Log.Error("WidgetController :: PauseSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Unsubscribe();
        }

        /// <summary>
        /// API to pause all the subscription
        /// </summary>
        public void PauseAllSubscription()
        {
            // ToList takes a snapshot under the lock, so the loop is not affected by changes to
            // the collection made by the calls inside it. Null entries are logged and skipped. The
            // online-state handler calls this whenever it does not resume.
            if (_SubscriptionCollection == null)
            {
                this._Log.Error("WidgetController :: ResumeAllSubscription : Could not pause all subscription, Subscription Collection is null");
                return;
            }
            lock (_SubscriptionLock)
            {
                foreach (IDeviceDataSubscription item in _SubscriptionCollection.ToList())
                {
                    if (item == null)
                    {
                        this._Log.Error("WidgetController :: PauseAllSubscription : Failed to pause subscription, subscription is null");
                        continue;
                    }
                    item.Unsubscribe();
                }
            }
        }

        /// <summary>
        /// API to resume the paused subscription based on the subscription name
        /// </summary>
        /// <param name="name">string</param>
        public void ResumeSubscription(string name)
        {
            // Only the subscription is restarted and no handler is attached here. Results reach
            // OnDeviceSubscriptionEvent only while a handler added by one of the Subscribe methods
            // is still attached.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("WidgetController::ResumeSubscription: Failed to pause subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                this._Log.Error("WidgetController :: ResumeSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Subscribe();
        }

        /// <summary>
        /// API to resume the paused subscription based on the subscription instance of the subscription
        /// </summary>
        /// <param name="subscription">IDeviceDataSubscription</param>
        public void ResumeSubscription(IDeviceDataSubscription subscription)
        {
            if (subscription == null)
            {
                this._Log.Error("WidgetController :: ResumeSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Subscribe();
        }

        /// <summary>
        /// API to resume all the paused subscriptions
        /// </summary>
        public void ResumeAllSubscription()
        {
            // Uses the same snapshot-under-lock pattern as PauseAllSubscription. The online-state
            // handler calls this when the device comes online while the widget is active.
            if (_SubscriptionCollection == null)
            {
                this._Log.Error("WidgetController :: ResumeAllSubscription : Could not resume all subscription, Subscription Collection is null");
                return;
            }
            lock (_SubscriptionLock)
            {
                foreach (IDeviceDataSubscription item in _SubscriptionCollection.ToList())
                {
                    if (item == null)
                    {
                        this._Log.Error("WidgetController :: ResumeAllSubscription : Failed to resume subscription, subscription is null");
                        continue;
                    }
                    item.Subscribe();
                }
            }
        }

        /// <summary>
        /// API to remove the subscription based on the subscription name from the subscription collection and device
        /// </summary>
        /// <param name="name"></param>
        public void RemoveSubscription(string name)
        {
            // Looks the name up and defers to the instance overload. Unknown names are logged and
            // ignored.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("WidgetController::RemoveSubscription: Failed to remove subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                this._Log.Error("WidgetController::RemoveSubscription:Failed to remove subscription, subscription is null");
                return;
            }
            RemoveSubscription(subscription);
        }

        /// <summary>
        /// API to remove the subscription from the subscription collection and device
        /// </summary>
        /// <param name="subscription">IDeviceDataSubscription</param>
        public void RemoveSubscription(IDeviceDataSubscription subscription)
        {
            // Removal and Unsubscribe both run under the lock. A subscription that is not in the
            // collection is still unsubscribed.
            lock (_SubscriptionLock)
            {
                if (subscription == null)
                {
                    this._Log.Error("WidgetController :: RemoveSubscription : Failed to remove subscription, Subscription is null");
                    return;
                }
                if (_SubscriptionCollection != null && _SubscriptionCollection.Contains(subscription))
                {
                    _SubscriptionCollection.Remove(subscription);
                }
                subscription.Unsubscribe();
            }
        }

        /// <summary>
        /// API to remove all the subscriptions from subscription collection
        /// </summary>
        public void RemoveAllSubscription()
        {
            // Iterates a snapshot, because each RemoveSubscription call changes the collection.
            // The lock is taken once per item, not around the whole loop.
            if (_SubscriptionCollection == null)
            {
                this._Log.Error("WidgetController::RemoveAllSubscription:Unable to remove all subscription, failed to get subscriptionCollections.");
                return;
            }
            foreach (IDeviceDataSubscription item in _SubscriptionCollection.ToList<IDeviceDataSubscription>())
            {
                if (item == null)
                {
                    this._Log.Error("WidgetController :: RemoveAllSubscription : Failed to remove subscription, subscription is null");
                    continue;
                }
                RemoveSubscription(item);
            }

        }

        /// <summary>
        /// API to subscribe all the subscriptions from subscriptioncollection
        /// </summary>
        public virtual void Subscribe()
        {
            // Does nothing unless IsSubscribable has been set to true. The property defaults to
            // false, so the call from Activate only starts subscriptions for widgets that have set
            // it.
            if (IsSubscribable == false || _SubscriptionCollection == null)
            {
                this._Log.Error("WidgetController::Subscribe:Unable to subscribe the items, SubscripptionCollection is invalid or not subscribable");
                return;
            }

            foreach (IDeviceDataSubscription item in _SubscriptionCollection)
            {
                if (item == null) continue;
                // The related-item map is filled inside the subscription loop, once per
                // subscription. Every bindable item is registered under the name of each related
                // item it reports. For example, with one subscription and item Flow reporting
                // related items Unit and Range, the map gets Unit mapped to Flow and Range mapped
                // to Flow.
                foreach (IDataItem element in _BindableItemCollection)
                {
                    foreach (ReadSpecifier childItem in element.GetRelatedDataItems())
                    {
                        List<IDataItem> container = null;
                        if (_RelatedItemToBindableItemMap != null)
                        {
                            if (_RelatedItemToBindableItemMap.ContainsKey(childItem.Name))
                            {
                                container = _RelatedItemToBindableItemMap[childItem.Name];
                            }
                            else
                            {
                                container = new List<IDataItem>();
                                _RelatedItemToBindableItemMap[childItem.Name] = container;
                            }
                        }

                        container.Add(element);
                    }
                }
                // The handler is attached before Subscribe, so the first response already reaches
                // this controller. UnSubscribe() removes it again.
                item.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                item.Subscribe();
            }
        }

        /// <summary>
        /// API to subscribe for the subscription based on the subscription name
        /// </summary>
        /// <param name="name">string</param>
        public virtual void Subscribe(string name)
        {
            // Unlike the parameterless form, this does not check IsSubscribable and does not fill
            // the related-item map.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("WidgetController::Subscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                this._Log.Error(string.Format("WidgetController::Subscribe:Failed to subscribe the subscription, Subscription is null for the item", name));
                return;
            }
            subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
            subscription.Subscribe();
        }

        /// <summary>
        /// API to subscribe for the subscription based on the subscription instance
        /// </summary>
        /// <param name="subscription">IDeviceDataSubscription</param>
        public virtual void Subscribe(IDeviceDataSubscription subscription)
        {
            // Same as the named overload but takes the instance directly, so the subscription need
            // not be in the collection.
            if (subscription == null)
            {
                this._Log.Error("WidgetController::Subscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
            subscription.Subscribe();
        }

        /// <summary>
        /// API to unsubscribe all the subscription
        /// </summary>
        public virtual void UnSubscribe()
        {
            // Detaches the handler and stops each subscription but keeps them in the collection,
            // so a later Subscribe() can start the same set again. Deactivate, CancelRequests and
            // Close go through here.
            if (_SubscriptionCollection == null) return;
            foreach (IDeviceDataSubscription element in _SubscriptionCollection.ToList())
            {
                if (element == null) continue;
                // A new delegate instance removes the earlier one, because delegates compare equal
                // by target object and method.
                element.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                element.Unsubscribe();
            }
        }

        /// <summary>
        /// API to unsubscribe the subscription based on the subscription name
        /// </summary>
        /// <param name="name">string</param>
        public virtual void UnSubscribe(string name)
        {
            // Unlike the parameterless form, this also removes the subscription from the
            // collection through RemoveSubscription, so it cannot be resumed by name afterwards.
            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("WidgetController::UnSubscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                this._Log.Error(string.Format("WidgetController::UnSubscribe:Failed to subscribe the subscription, Subscription is null for the item", name));
                return;
            }
            if (subscription != null)
            {
                subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// API to unsubscribe the subscription based on subscription instance
        /// </summary>
        /// <param name="subscription">IDeviceDataSubscription</param>
        public virtual void UnSubscribe(IDeviceDataSubscription subscription)
        {
            // Returns without any action when Device is null. Otherwise it detaches the handler
            // and removes the subscription, as the named overload does.
            if (subscription == null || this.Device == null)
            {
                return;
            }
            subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
            RemoveSubscription(subscription);
        }

       /// <summary>
       /// Method to route the deepdive calls to paraent items if the 
       /// parent is not part of the subscription
       /// </summary>
       /// <param name="item"></param>
       /// <param name="subscription"></param>
        protected void SubscribeItem(ReadSpecifier item, ref IDeviceDataSubscription subscription)
        {
            // travel in the tree uppaward and subscribe for the deepDive paramaters
            if (subscription.ContainsItem(item.Name))
            {
                // The item is already present. Stopping here also ends the recursion when related
                // items refer back to each other: with A related to B and B related to A, this
                // adds A, then B, then stops at A.
                return;
            }
            if (_Device == null)
            {
                this._Log.Error("WidgetController :: SubscribeItem : Failed to get variable definition, Device is null");
                return;
            }
            // Names without a variable definition in the device configuration are skipped, and so
            // are fixed-unit variables. In both cases their related items are not followed either.
            VariableDefinition variableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(item.Name);
            if (variableDefinition == null)
            {
                return;
            }
            if (variableDefinition is FixedUnitVariableDefinition)
                return;
            // The item is added before its related items are visited, which is what lets the
            // containment check above stop cycles.
            subscription.AddItem(item);
            // Related items are found through the bindable item of the same name, so an item that
            // is subscribed but not bound in this widget contributes no related items.
            IDataItem bindableDataItem = GetItem(item.Name);
            if (bindableDataItem != null)
            {
                foreach (ReadSpecifier childItem in bindableDataItem.GetRelatedDataItems())
                {
                    SubscribeItem(childItem, ref subscription);
                }
            }
        }

        /// <summary>
        /// Invokes on completion of each subscription
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void OnDeviceSubscriptionEvent(object sender, ReadResultItemsEventArgs eventArgs)
        {
            // Each periodic response first updates bindable and device items, then goes to the
            // mediators' post-read action, so mediators see values that are already updated.
            if (eventArgs == null || eventArgs.Response == null) return;
            this.UpdateReadItemsValue(eventArgs.Response);
            this.OnAfterRead(eventArgs.Response);
        }

        /// <summary>
        /// Only the combination of online and active resumes. Every other case, including coming
        /// online while the widget is inactive, pauses all subscriptions and releases the manager
        /// ids. For example, state true with _IsActive false takes the else branch.
        /// </summary>
        private void OnOnlineStateChangedEvent(bool state)
        {
            if (state && this._IsActive)
            {
                this.ResumeAllSubscription();
				
				if (this._Device != null)
                {
					if (this._Device.FeatureManager != null)
						this._FeatureSubscriptionId = this._Device.FeatureManager.Subscribe(this._Features);

					if (this._Device.FormatterManager != null)
						this._FormatterSubscriptionId = this._Device.FormatterManager.Subscribe(this._Formatters);

					if (this._Device.ValidatorManager != null)
						this._ValidatorSubscriptionId = this._Device.ValidatorManager.Subscribe(this._Validators, _Widget.Mode);
				}
			}
            else
            {
                // Pausing keeps the subscriptions in the collection, so the next online event can
                // resume them.
                this.PauseAllSubscription();
                if (this._Device != null)
                {
					if (this._Device.FeatureManager != null)
						this._Device.FeatureManager.Unsubscribe(this._FeatureSubscriptionId);

					if (this._Device.FormatterManager != null)
						this._Device.FormatterManager.Unsubscribe(this._FormatterSubscriptionId);

					if (this._Device.ValidatorManager != null)
						this._Device.ValidatorManager.Unsubscribe(this._ValidatorSubscriptionId);
				}
			}
				
		}
                                        
        /// <summary>
        /// Registers all the widget mediator to the controller
        /// </summary>
        /// <param name="mediator"></param>
        public virtual void RegisterMediator(IWidgetMediator mediator)
        {
            // A mediator with an empty name is not registered, and a name already present keeps
            // the existing mediator. Neither case is logged.
            if (mediator == null)
            {
                this._Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }
            if (this._MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }

            if (!string.IsNullOrEmpty(mediator.Name))
            {
                if (this._MediatorCollection.Contains(mediator.Name) == false)
                {
                    this._MediatorCollection.Add(mediator);
                }
            }
        }

        /// <summary>
        /// Registers all the widget mediators based on the configuration document
        /// </summary>
        /// <param name="mediatorDefinition"></param>
        /// <param name="logger"></param>
        /// <returns>IWidgetMediator</returns>
        public IWidgetMediator RegisterMediator(WidgetMediatorDefinition mediatorDefinition, ILogger logger)
        {
            // The supplied logger replaces the controller's own, so all later logging of this
            // controller goes to it.
            this._Log = logger;
            IWidgetMediator mediator = null;

            if (Definition == null)
            {
                this._Log.Debug("WidgetController :: RegisterMediator : WidgetConfiguration is null ");
                return null;
            }
            if (mediatorDefinition == null)
            {
                this._Log.Debug("WidgetController :: RegisterMediator : Failed to register the mediator, mediator definition is null");
                return null;
            }
            if (_Device == null)
            {
                this._Log.Error("WidgetController :: RegisterMediator : Failed to register the mediator, Device is null");
                return null;
            }
            // A non-empty IncludeIf that does not match the device feature set skips the mediator
            // without logging.
            if (string.IsNullOrEmpty(mediatorDefinition.IncludeIf) == false)
            {
                if (this._Device.IsFeatureSetMatch(mediatorDefinition.IncludeIf) == false)
                {
                    return null;
                }
            }

            //Load the type from the assembly
            Type type = this._Device.TypeLoader.LoadType(mediatorDefinition.Type);
            if (type == null)
            {
                this._Log.Error(string.Format("WidgetController :: RegisterMediator : Unable to load the type {0} part of mediator element {1}", mediatorDefinition.Type, mediatorDefinition.Name));
                return null;
            }
            try
            {
                if (this != null)
                {
                    // The type needs a constructor taking the mediator name, this controller and
                    // the logger. Initialize runs before registration. If it throws, the catch
                    // logs it and the mediator that was built but not registered is still
                    // returned.
                    mediator = Activator.CreateInstance(type, mediatorDefinition.Name, this, this._Log) as IWidgetMediator;
                    mediator.Initialize();
                    RegisterMediator(mediator);
                }
            }
            catch (Exception e)
            {
                this._Log.Exception(string.Format("WidgetController :: RegisterMediator : Failed to register a mediator Instance for the Mediator {0}", mediatorDefinition.Name), e);
            }
            return mediator;
        }

        /// <summary>
        /// Registers all the widget mediators based on the configuration document
        /// </summary>
        /// <param name="mediatorsDefinition">WidgetMediatorsDefinition</param>
        /// <returns>bool</returns>
        public bool RegisterMediators(WidgetMediatorsDefinition mediatorsDefinition)
        {
            // Returns false only when the group's IncludeIf does not match, and true otherwise,
            // whatever happened to each mediator. Each child is cast directly, so a child of
            // another type throws InvalidCastException out of this method.
            bool returnValue = false;
            if (string.IsNullOrEmpty(mediatorsDefinition.IncludeIf) == false)
            {
                if (this._Device.IsFeatureSetMatch(mediatorsDefinition.IncludeIf) == false)
                {
                    return returnValue;
                }
            }

            foreach (IConfigurationElement element in mediatorsDefinition.Children)
            {
                WidgetMediatorDefinition mediatorDefinition = (WidgetMediatorDefinition)element;
                RegisterMediator(mediatorDefinition, this._Log);
            }
            return returnValue = true;
        }

        /// <summary>
        /// Unregisters the mediators from the controller
        /// </summary>
        /// <param name="mediator"></param>
        public void UnRegisterMediator(IWidgetMediator mediator)
        {
            // Presence is checked by name but removal is by instance. A null mediator or an empty
            // collection leaves everything as it is.
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: UnRegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }
            if (mediator != null && this.MediatorCollection.Count > 0)
            {
                if (_MediatorCollection.Contains(mediator.Name))
                {
                    _MediatorCollection.Remove(mediator);
                }
            }
        }

        /// <summary>
        /// Initializes the Mediators based on the configuration
        /// </summary>
        /// <returns>bool</returns>
        protected bool InitializeMediators()
        {
            // Returns false when there is no definition, no children or no mediators element;
            // otherwise RegisterMediators decides. The exact-type match means a subclass of
            // WidgetMediatorsDefinition is not found.
            bool returnValue = false;
            if (Definition == null || Definition.Children == null)
            {
                this._Log.Debug("WidgetController :: InitializeMediators : WidgetConfiguration is null ");
                return returnValue;
            }

            IConfigurationElement mediators = Definition.Children.Where(M => M.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();
            if (mediators == null)
            {
                return returnValue;
            }
            WidgetMediatorsDefinition mediatorsDefinition = mediators as WidgetMediatorsDefinition;
            if (mediatorsDefinition != null)
            {
                returnValue = RegisterMediators(mediatorsDefinition);
            }
            return returnValue;
        }

        /// <summary>
        /// API to add a control to bindable controlCollection
        /// </summary>
        /// <param name="control">IControl</param>
        public void AddControl(IControl control)
        {
            // Feature names from the control's IncludeIf and EnableIf are registered first, so
            // Activate can subscribe them. The whole expression is checked against _Features, but
            // AddFeature stores the individual names parsed from it.
            if (control == null)
            {
                return;
            }
            if (control.Definition != null)
            {
                if (string.IsNullOrEmpty(control.Definition.IncludeIf) == false)
                {
                    if (!this._Features.Contains(control.Definition.IncludeIf))
                    {
                        AddFeature(control.Definition.IncludeIf);
                    }
                }
                if (string.IsNullOrEmpty(control.Definition.EnableIf) == false)
                {
                    if (!this._Features.Contains(control.Definition.EnableIf))
                    {
                        AddFeature(control.Definition.EnableIf);
                    }
                }
            }

            // Controls are grouped by definition name. Adding a second control with the same name
            // appends it to the same list.
            if (_ControlDictionary != null)
            {
                List<IControl> container = null;
                if (_ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    container = _ControlDictionary[control.Definition.Name];
                }
                else
                {
                    container = new List<IControl>();
                    _ControlDictionary[control.Definition.Name] = container;
                }
                container.Add(control);

            }
        }

        /// <summary>
        /// API to remove a control from the bindable controlCollection
        /// </summary>
        /// <param name="control">IControl</param>
        public void RemoveControl(IControl control)
        {
            // Removes the bindable item with the control's definition name and every control
            // registered under that name, not only this instance.
            if (control == null)
            {
                return;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(control.Definition.Name))
                {
                    _BindableItemCollection.Remove(control.Definition.Name);
                }
            }
            if (this._ControlDictionary != null)
            {
                if (_ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    _ControlDictionary.Remove(control.Definition.Name);
                }
            }
        }

        /// <summary>
        /// API to get a control from the bindable controlCollection
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>IControl</returns>
        public virtual IControl GetControl(string name)
        {
            // Returns the first control registered under the name. An empty name, an unknown name
            // or an empty list gives null.
            if (!string.IsNullOrEmpty(name))
            {
                if (this._ControlDictionary != null)
                {
                    if (this._ControlDictionary.ContainsKey(name) && this._ControlDictionary[name].Count > 0)
                    {
                        return this._ControlDictionary[name][0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes the control by evaluate the hide/unhide and enable/disable state of the controls
        /// </summary>
        public void RefreshControls()
        {
            // Each control with an EnableIf gets Enabled from the feature match, and each with an
            // IncludeIf gets Visible. An empty expression leaves that property as it is. Child
            // widgets' controllers are refreshed afterwards, so the walk covers the whole widget
            // tree.
            if (this._ControlDictionary == null)
            {
                this._Log.Error("WidgetController :: RefreshControl :: _ControlDictionary is null, failed to refresh controls");
                return;
            }
            // Values are copied with ToList before the loop, and controls that are null or lack a
            // definition are logged and skipped.
            this._ControlDictionary.Values.ToList().ForEach(controls =>
            {
                if (controls != null && controls.Count > 0)
                {
                    foreach (IControl control in controls)
                    {
                        if (control == null || control.Definition == null)
                        {
                            this._Log.Error("WidgetController :: RefreshControl:: Failed to get control definition. control object or ControlDefintion is Null");
                            continue;
                        }
                        if (string.IsNullOrEmpty(control.Definition.EnableIf) == false)
                        {
                            control.Enabled = CanEnable(control.Definition.EnableIf);
                        }
                        if (string.IsNullOrEmpty(control.Definition.IncludeIf) == false)
                        {
                            control.Visible = CanInclude(control.Definition.IncludeIf);
                        }
                    }
                }
            });// end of for each

            if (_Widget != null && _Widget.Widgets != null)
            {
                foreach (IWidget childWidget in _Widget.Widgets.ToList<IWidget>())
                {
                    if (childWidget == null || childWidget.Controller == null)
                    {
                        continue;
                    }
                    childWidget.Controller.RefreshControls();
                }
            }// end of if
        }

        /// <summary>
        /// Refreshes the controls by forcefully formatting the current value and then update the target control
        /// </summary>
        public void RefreshFormattedValue()
        {
            // Re-applies formatting to every item that holds a user value, feeding that value
            // through SetFormatedValue. Items with a null UserValue are skipped.
            if (this._BindableItemCollection == null)
            {
                this._Log.Error("WidgetController::RefreshFormattedValue::_BindableItemCollection is null, failed to refresh formatted values");
                return;
            }
            this._BindableItemCollection.ToList<IDataItem>().ForEach(
                dataItem =>
                {
                    if (dataItem != null && dataItem.UserValue != null)
                    {
                        dataItem.SetFormatedValue(dataItem.UserValue);
                    }
                });
            // Child widgets are then passed to RefreshControls, which updates their enabled and
            // visible state.
            if (_Widget != null && _Widget.Widgets != null)
            {
                foreach (IWidget childWidget in _Widget.Widgets.ToList<IWidget>())
                {
                    if (childWidget == null || childWidget.Controller == null)
                    {
                        continue;
                    }
                    childWidget.Controller.RefreshControls();
                }
            }
        }

        /// <summary>
        /// Enables the control based on the name of the control
        /// </summary>
        /// <param name="controlName">string</param>
        public void EnableControl(string controlName)
        {
            // Enabling is refused when the device is an observer, while DisableControl has no such
            // check. Through these helpers an observer can therefore only move controls towards
            // disabled.
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control == null)
            {
                return;
            }
            if (!_Device.IsObserver)
            {
                control.Enabled = true;
            }
        }

        /// <summary>
        /// Disables the control based on the name of the control
        /// </summary>
        /// <param name="controlName">string</param>
        public void DisableControl(string controlName)
        {
            // Acts on the first control registered under the name. Unknown names are ignored.
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control == null)
            {
                return;
            }
            control.Enabled = false;
        }

        /// <summary>
        /// Visible the control based on the name of the control
        /// </summary>
        /// <param name="controlName">string</param>
        public void ShowControl(string controlName)
        {
            // Shows only the first control under the name, without looking at its IncludeIf. A
            // later RefreshControls sets Visible again for controls that have an IncludeIf.
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control == null)
            {
                return;
            }
            control.Visible = true;
        }

        /// <summary>
        /// Hides the control based on the name of the control
        /// </summary>
        /// <param name="controlName">string</param>
        public void HideControl(string controlName)
        {
            // Hides only the first control registered under the name. A later RefreshControls can
            // make it visible again when its IncludeIf matches.
            if (string.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control == null)
            {
                return;
            }
            control.Visible = false;
        }

        /// <summary>
        /// Enables all the control based on the string of controls sent
        /// </summary>
        /// <param name="controls">string[]</param>
        public void EnableControls(string[] controls)
        {

            // Null or empty names in the array are skipped. Each remaining name goes through
            // EnableControl, so the observer check applies to each control.
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (string.IsNullOrEmpty(control))
                {
                    continue;
                }
                EnableControl(control);
            }
        }

        /// <summary>
        /// Disables all the control based on the string of controls sent
        /// </summary>
        /// <param name="controls">string[]</param>
        public void DisableControls(string[] controls)
        {
            // Null or empty names are skipped, and each other name disables the first control
            // registered under it.
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (string.IsNullOrEmpty(control))
                {
                    continue;
                }
                DisableControl(control);
            }
        }

        /// <summary>
        /// Visible all the control based on the string of controls sent
        /// </summary>
        /// <param name="controls">string[]</param>
        public void ShowControls(string[] controls)
        {
            // Null or empty names are skipped, and each other name shows the first control
            // registered under it.
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (string.IsNullOrEmpty(control))
                {
                    continue;
                }
                ShowControl(control);
            }
        }

        /// <summary>
        /// Hides all the control based on the string of controls sent
        /// </summary>
        /// <param name="controls">string[]</param>
        public void HideControls(string[] controls)
        {
            // Null or empty names are skipped, and each other name hides the first control
            // registered under it.
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (string.IsNullOrEmpty(control))
                {
                    continue;
                }
                HideControl(control);
            }
        }


        /// <summary>
        /// Will be called after each service activity and invokes EditAction method of all the attached mediator.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void OnDataItemEdit(DataItemEventArgs eventArgs)
        {
            // Each mediator gets OnPreEditAction with the same event arguments. The collection is
            // copied first, so a mediator can register or unregister others during the call.
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController::BeforeUserSelect:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection.ToList<IWidgetMediator>())
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPreEditAction(this, eventArgs);
            }

        }

        /// <summary>
        /// Invokes before service activity of the widget. 
        /// </summary>
        public virtual void OnBeforeRead(DpiList<ReadSpecifier> itemsToRead)
        {
            // A new ReadItemsEventArgs is built for each mediator, all wrapping the same list of
            // items to read.
            if (itemsToRead == null)
            {
                this._Log.Error("WidgetController::OnBeforeRead:Failed to execute the event, invalid input arguments");
                return;
            }
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController::OnBeforeRead:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection.ToList<IWidgetMediator>())
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPreReadAction(this, new ReadItemsEventArgs(itemsToRead));
            }
        }

        /// <summary>
        /// Invokes after service activity completed. 
        /// </summary>
        /// <param name="readResults"></param>
        public virtual void OnAfterRead(DpiList<ReadResult> readResults)
        {
            // Both the periodic and the one-shot read handlers call this after values have been
            // written into the items.
            if (readResults == null)
            {
                this._Log.Error("WidgetController::OnAfterRead:Failed to execute the event, input response is null");
                return;
            }
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController::OnAfterRead:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection.ToList<IWidgetMediator>())
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPostReadAction(this, new ReadResultItemsEventArgs(readResults));
            }
        }

        /// <summary>
        /// Invokes before write response appear. 
        /// </summary>
        /// <param name="itemsToWrite"></param>
        public virtual void OnBeforeWrite(DpiList<WriteSpecifier> itemsToWrite)
        {
            // Unlike OnBeforeRead, a null list is not rejected here and is passed on to mediators.
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: OnBeforeWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection.ToList<IWidgetMediator>())
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPreWriteAction(this, new WriteItemsEventArgs(itemsToWrite));
            }
        }

        /// <summary>
        /// Invokes on completion of all write responses. 
        /// </summary>
        /// <param name="writeResults"></param>
        public virtual void OnAfterWrite(DpiList<WriteResult> writeResults)
        {
            // In the WriteHotItemsAsync completion this runs before item results are applied. In
            // WriteAsync it runs after the device copies have been updated.
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: OnAfterWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection.ToList<IWidgetMediator>())
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPostWriteAction(this, new WriteResultItemsEventArgs(writeResults));
            }
        }
        #endregion

        #region Data Handling

        /// <summary>
        /// Add all the parameter ubject to the bindable itemCollection
        /// </summary>
        /// <param name="bindableDataItem"></param>
        protected void AddDataItem(IDataItem bindableDataItem)
        {
            // An item whose name is already in the collection is not added again, but its
            // formatter and validators are still merged into the lists.
            if (bindableDataItem == null || _BindableItemCollection == null)
            {
                this._Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or _BindableItemCollection is null");
                return;
            }
            if (_BindableItemCollection.Contains(bindableDataItem.Name) == false)
            {
                _BindableItemCollection.Add(bindableDataItem);
            }
            if (bindableDataItem == null || bindableDataItem.Definition == null)
            {
                this._Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or bindableDataItem.Definition is null");
                return;
            }

            // The formatter is the definition's Formatter, else its DataType, else an empty
            // string. For example, an empty Formatter with DataType Float gives Float. The empty
            // string is stored as well when both are empty.
            string formatter = string.Empty;
            if (string.IsNullOrEmpty(bindableDataItem.Definition.Formatter) == false)
            {
                formatter = bindableDataItem.Definition.Formatter;
            }
            else if (string.IsNullOrEmpty(bindableDataItem.Definition.DataType) == false)
            {
                formatter = bindableDataItem.Definition.DataType;
            }

            // Validator types are collected without duplicates, and only from direct
            // ValidatorDefinition children.
            foreach (IConfigurationElement configElement in bindableDataItem.Definition.Children)
            {

                if (configElement is ValidatorDefinition)
                {
                    ValidatorDefinition validatorDefinition = configElement as ValidatorDefinition;
                    if (validatorDefinition != null)
                    {
                        if (this._Validators.Contains(validatorDefinition.Type) == false)
                        {
                            this._Validators.Add(validatorDefinition.Type);
                        }
                    }
                }
            }
            if (!this._Formatters.Contains(formatter))
            {
                this._Formatters.Add(formatter);
            }
        }

        /// <summary>
        /// Gets the IResuestValueCollection desired to each call Read service
        /// </summary>
        /// <returns> DpiList&lt;ReadSpecifier&gt;</returns>
        public DpiList<ReadSpecifier> GetDeviceItemToReadCollection()
        {
            // Always returns a list, which is empty when there is no collection. Null items, and
            // items whose GetItemToRead gives null, are left out.
            DpiList<ReadSpecifier> responseItems = new DpiList<ReadSpecifier>();

            if (_BindableItemCollection == null) return responseItems;
            foreach (IDataItem dataItem in _BindableItemCollection)
            {
                if (dataItem == null)
                {
                    continue;
                }
                ReadSpecifier item = dataItem.GetItemToRead();
                if (item != null)
                {
                    responseItems.Add(item);
                }
            }
            return responseItems;
        }

        /// <summary>
        /// Checks whether given item is exists in subscription or not
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        private bool IsIncludedInSubscription(string itemName)
        {
            // True as soon as any subscription in the collection holds the name. Null
            // subscriptions are skipped, and an empty name returns false with a warning.
            bool returnValue = false;
            if (string.IsNullOrEmpty(itemName))
            {
                this._Log.Warning("WidgetController :: IsIncludedInSubscription : Failed to check condition, itemName (argument) is null");
                return returnValue;
            }

            foreach (IDeviceDataSubscription deviceDataSubscription in _SubscriptionCollection)
            {
                if (deviceDataSubscription != null)
                {
                    returnValue = deviceDataSubscription.ContainsItem(itemName);
                    if (returnValue)
                    {
                        break;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Updates the read item based on the value resultCollection
        /// </summary>
        /// <param name="valueResultCollection">DpiList&lt;ReadResult&gt;</param>
        public virtual void UpdateReadItemsValue(DpiList<ReadResult> valueResultCollection)
        {
            // Null results are skipped, and each remaining result is applied on its own.
            if(valueResultCollection == null)
            {
                return;
            }
            foreach (ReadResult readResult in valueResultCollection)
            {
                if (readResult == null)
                {
                    continue;
                }
                UpdateReadItemValue(readResult);
            }
        }

        /// <summary>
        /// Updates the read item based on the valueResult
        /// </summary>
        /// <param name="valueResult">ReadResult</param>
        private void UpdateReadItemValue(ReadResult valueResult)
        {
            // Hot items are left untouched, so a pending user edit is not overwritten by device
            // data. When the result's name is a hot bindable item, neither that item nor the items
            // depending on it receive the result.
            if (valueResult == null)
            {
                return;
            }
            if (IsItemHot(valueResult.Name) == false)
            {
                IDataItem target = GetItem(valueResult.Name);

                // Dependent items are given the result before the named item takes it as its
                // device value.
                if (_RelatedItemToBindableItemMap != null)
                {
                    if (_RelatedItemToBindableItemMap.ContainsKey(valueResult.Name))
                    {
                        foreach (IDataItem element in _RelatedItemToBindableItemMap[valueResult.Name])
                        {
                            element.UpdateRelatedItem(valueResult);
                        }
                    }
                }

                if (target != null)
                {
                    target.SetDeviceValue(valueResult);
                }
            }

            // The device's own item copy is updated on every named result, whatever the hot state.
            // Widget must be set, because the mode comes from it.
            if (_Device != null && string.IsNullOrEmpty(valueResult.Name) == false)
            {
                IDataItem targetItem = _Device.GetOrCreateDataItem(valueResult.Name, _Widget.Mode);
                if (targetItem != null)
                {
                    targetItem.SetValue(valueResult.GetValue());
                }
            }
        }

        /// <summary>
        /// updates the itemresponse if the service completed
        /// </summary>
        /// <param name="writeResults"></param>
        public void UpdateItemsWriteResult(DpiList<WriteResult> writeResults)
        {
            // Null results are skipped, and each other result goes through UpdateItemWriteResult.
            if (writeResults == null)
            {
                return;
            }
            foreach (WriteResult itemResult in writeResults)
            {
                if (itemResult == null)
                {
                    continue;
                }
                UpdateItemWriteResult(itemResult);
            }
        }

        /// <summary>
        /// updates response of the each item
        /// </summary>
        /// <param name="itemResult">WriteResult</param>
        public void UpdateItemWriteResult(WriteResult itemResult)
        {
            // Names not bound in this widget are ignored. On success the item stops being hot, and
            // its device value is set from its user value converted through the definition's data
            // type, so the written value becomes the new device baseline. On a bad status the item
            // is flagged invalid, which keeps it hot: ClearHotItem and ClearAllHotItems skip
            // invalid items, GetHotItems leaves them out and IsInValidHotItemsExist reports them.
            if (itemResult == null)
            {
                this._Log.Error("WidgetController :: UpdateItemWriteResultInternal : Failed to update item write result, ItemResult is null");
                return;
            }
            IDataItem item = GetItem(itemResult.Name);
            if (item == null)
            {
                return;
            }
            if (!itemResult.IsStatusBad())
            {
                ClearHotItem(itemResult.Name);
                if (item != null)
                {
                    DataValue deviceValue = DataValue.GetDataValue(DPIUtility.GetDataType(item.Definition.DataType), item.UserValue);
                    item.SetDeviceValue(new ReadResult() { Name = itemResult.Name, Value = deviceValue });
                }
            }
            else
            {
                item.IsInvalidData = true;
            }
        }

        /// <summary>
        /// Clears the control dictionary
        /// </summary>
        public void ClearControlDictionary()
        {
            // Empties the bindable item collection as well as the control dictionary.
            if (_ControlDictionary != null)
            {
                _ControlDictionary.Clear();
            }
            if (_BindableItemCollection != null)
            {
                _BindableItemCollection.Clear();
            }
        }

        /// <summary>
        /// Gets the list of writeRequest based on the hot data items 
        /// </summary>
        /// <returns>DpiList&lt;WriteSpecifier&gt;</returns>
        public DpiList<WriteSpecifier> GetHotItems()
        {
            // An item qualifies when it is hot, not flagged invalid and has a writable value, and
            // is either a device item or has a definition source of exactly "Application".
            DpiList<WriteSpecifier> itemCollection = new DpiList<WriteSpecifier>();
            foreach (IDataItem element in _BindableItemCollection)
            {
                if (element == null)
                {
                    continue;
                }
                WriteSpecifier writableValue = element.GetWritableValue();
                if (element.IsHot && element.IsDeviceItem && !element.IsInvalidData) // Device data item
                {
                    if (writableValue != null)
                    {
                        itemCollection.Add(writableValue);
                    }
                }
                if (element.IsHot && element.Definition.Source == "Application" && !element.IsInvalidData) // Application data Item
                {
                    if (writableValue != null)
                    {
                        itemCollection.Add(writableValue);
                    }
                }
            }
            return itemCollection;
        }

        /// <summary>
        /// Check if any invalid data exist 
        /// </summary>
        public bool IsInValidHotItemsExist()
        {
            // Stops at the first item that is both hot and flagged invalid, which is the state a
            // failed write leaves behind.
            bool returnValue = false;

            foreach (IDataItem element in this._BindableItemCollection)
            {
                if (element==null)
                {
                    continue;
                }
                if (element.IsHot && element.IsInvalidData)
                {
                    returnValue = true;
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the list of writeRequest based on the hot data items based on the source
        /// </summary>
        /// <param name="source">string</param>
        /// <returns>DpiList&lt;WriteSpecifier&gt;</returns>
        public DpiList<WriteSpecifier> GetHotItemsBySource(string source)
        {
            // Only the exact string "Application" selects non-device hot items. Any other value,
            // including null, selects hot device items. Unlike GetHotItems, neither the
            // invalid-data flag nor the definition's Source is looked at here.
            DpiList<WriteSpecifier> itemCollection = new DpiList<WriteSpecifier>();
            foreach (IDataItem element in _BindableItemCollection)
            {
                if (element == null)
                {
                    continue;
                }
                WriteSpecifier writableValue = element.GetWritableValue();
                if (source == "Application") // Application data Item
                {
                    if (!element.IsDeviceItem && element.IsHot)
                    {
                        if (writableValue != null)
                        {
                            itemCollection.Add(writableValue);
                        }
                    }
                }
                else // Device data item
                {
                    if (element.IsHot && element.IsDeviceItem)
                    {
                        if (writableValue != null)
                        {
                            itemCollection.Add(writableValue);
                        }
                    }
                }
            }
            return itemCollection;
        }

        /// <summary>
        /// gets the valueResult collection based on the item name
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>WriteSpecifier</returns>
        public WriteSpecifier GetItemValue(string itemName)
        {
            // Returns the item's writable value, or null for an empty or unknown name.
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem bindableItem = GetItem(itemName);
                if (bindableItem != null)
                {
                    return bindableItem.GetWritableValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Check for hot item based on the item name
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>bool</returns>
        public bool IsItemHot(string itemName)
        {
            // Unknown or empty names count as not hot, which lets UpdateReadItemValue pass results
            // for unbound names on to dependent items and device copies.
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem bindableItem = GetItem(itemName);
                if (bindableItem != null)
                {
                    return bindableItem.IsHot;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the data item bsed on the item name
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>IDataItem</returns>
        public IDataItem GetItem(string itemName)
        {
            // Null for an empty name, a missing collection (as after Dispose) or an unknown name.
            if (!string.IsNullOrEmpty(itemName))
            {
                if (_BindableItemCollection != null)
                {
                    return _BindableItemCollection.Contains(itemName) ? _BindableItemCollection[itemName] : null;
                }
                else
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// gets the writeSpecifier collection
        /// </summary>
        /// <param name="bindableItemCollection">DataItemCollection</param>
        /// <returns>DpiList&lt;WriteSpecifier&gt;</returns>
        public DpiList<WriteSpecifier> GetWritableItems(DataItemCollection bindableItemCollection)
        {
            // Returns null, not an empty list, for a null argument. Null writable values are added
            // as they are, unlike in GetHotItems.
            if (bindableItemCollection == null)
            {
                this._Log.Error("WidgetController :: GetWritableitems : Failed to get writable items, argument is null");
                return null;
            }
            DpiList<WriteSpecifier> responseItems = new DpiList<WriteSpecifier>();
            foreach (IDataItem dataItem in bindableItemCollection)
            {
                responseItems.Add(dataItem.GetWritableValue());
            }
            return responseItems;
        }

        /// <summary>
        /// Gets the list of ReadRequest available in bindable itemscollection
        /// </summary>
        /// <param name="itemsToRefresh"></param>
        /// <returns></returns>
        public DpiList<ReadSpecifier> GetItemsToReadFromBindableCollection(DataItemCollection itemsToRefresh)
        {
            // Returns null for a null argument. Each item's read specifier is added as it is, null
            // included.
            if (itemsToRefresh == null)
            {
                this._Log.Error("WidgetController :: GetItemsToReadFromBindableCollection : Failed to read item, argument is null");
                return null;
            }
            DpiList<ReadSpecifier> responseItems = new DpiList<ReadSpecifier>();
            foreach (IDataItem dataItem in itemsToRefresh)
            {
                responseItems.Add(dataItem.GetItemToRead());
            }
            return responseItems;
        }

        /// <summary>
        /// Checks whether the given item is exists in bindable itemscollection
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>bool</returns>
        public bool IsItemExists(string itemName)
        {
            // False for an empty name; otherwise the bindable collection answers by name.
            bool result = false;
            if (!string.IsNullOrEmpty(itemName))
            {
                result = _BindableItemCollection.Contains(itemName);
            }
            return result;
        }

        /// <summary>
        /// Checks whether the given item is visible
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>bool</returns>
        public bool IsItemVisible(string itemName)
        {
            // Reports the data item's Visible flag, not that of a control with the same name.
            // Unknown names give false.
            if (string.IsNullOrEmpty(itemName))
            {
                this._Log.Error("WidgetController :: IsItemVisible : Failed to check condition, argument is null");
                return false;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem bindableItem = _BindableItemCollection[itemName];
                    if (bindableItem != null)
                    {
                        return bindableItem.Visible;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the given item is enabled
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>bool</returns>
        public bool IsItemEnabled(string itemName)
        {
            // Reports the data item's Enabled flag. Empty or unknown names give false.
            if (string.IsNullOrEmpty(itemName))
            {
                this._Log.Error("WidgetController :: IsItemEnabled : Failed to check condition, argument is null");
                return false;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem bindableItem = _BindableItemCollection[itemName];
                    if (bindableItem != null)
                    {
                        return bindableItem.Enabled;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the particular item to hot
        /// </summary>
        /// <param name="itemName">string</param>
        public void SetHotItem(string itemName)
        {
            // An empty name is only warned about. Execution continues, but GetItem returns null
            // for it, so nothing changes.
            if (string.IsNullOrEmpty(itemName))
            {
                this._Log.Warning("WidgetController :: SetHotItem : Failed to set hot item, argument is null");
            }
            IDataItem bindableItem = GetItem(itemName);
            if(bindableItem != null)
            {
                bindableItem.IsHot = true;
            }
        }

        /// <summary>
        /// Sets the particular list of items to hot
        /// </summary>
        /// <param name="itemCollection">DpiList&lt;ReadResult&gt;</param>
        public void SetHotItems(DpiList<ReadResult> itemCollection)
        {
            // Marks the items named in the results as hot. Null results are skipped and unknown
            // names are ignored.
            if (itemCollection == null)
            {
                this._Log.Error("WidgetController :: SetHotItems : Set Hot Items failed. itemCollection is Null");
                return;
            }
            foreach (ReadResult result in itemCollection)
            {
                if (result == null)
                {
                    continue;
                }
                SetHotItem(result.Name);
            }
        }

        /// <summary>
        /// Clears the hot item based on the item name
        /// </summary>
        /// <param name="itemName">string</param>
        public void ClearHotItem(string itemName)
        {
            // An item flagged invalid stays hot, so a failed write keeps it marked until
            // ClearInvalidHotItems or CancelChanges runs.
            if (!string.IsNullOrEmpty(itemName))
            {
                IDataItem bindableItem = GetItem(itemName);

                if (bindableItem != null && // valid item
                    !bindableItem.IsInvalidData) // And should not be invalid data.
                {
                    bindableItem.IsHot = false;
                }
            }
        }

        /// <summary>
        /// Clears the particular list of items from hot
        /// </summary>
        /// <param name="itemCollection">DpiList&lt;ReadResult&gt;</param>
        public void ClearHotItems(DpiList<ReadResult> itemCollection)
        {
            // Clears by name for each non-null result. Invalid items stay hot, as ClearHotItem
            // decides.
            if (itemCollection == null)
            {
                this._Log.Error("WidgetController :: ClearHotItems : Item collection is Null");
                return;
            }
            foreach (ReadResult item in itemCollection)
            {
                if(item != null)
                {
                    ClearHotItem(item.Name);
                }
            }
        }

        /// <summary>
        /// Clears all the items from hot
        /// </summary>
        public void ClearAllHotItems()
        {
            // Applies the ClearHotItem rule to all items: invalid items keep their hot flag.
            if (this._BindableItemCollection == null)
            {
                this._Log.Error("WidgetController :: ClearAllHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem element in _BindableItemCollection)
            {
                if (element == null) continue;

                if ((element.IsInvalidData == false) && (element.IsHot == true))
                {
                    element.IsHot = false;
                }
            }
        }

        /// <summary>
        /// Clear the invalid_Hot Item
        /// </summary>
        public void ClearInvalidHotItems()
        {
            // Invalid items lose their hot flag and their validation error. IsInvalidData itself
            // stays set.
            if (this._BindableItemCollection == null)
            {
                this._Log.Error("WidgetController :: ClearInvalidHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem element in _BindableItemCollection)
            {
                if (element == null) continue;

                if (element.IsInvalidData)
                {
                    element.IsHot = false;
                    element.ValidationError = null;
                }
            }
        }

        /// <summary>
        /// Gets the state of the hot and dirty
        /// </summary>
        public bool IsHot
        {
            // Gives the same answer as IsDirty and skips null entries.
            get
            {
                if (this._BindableItemCollection == null)
                    return false;
                foreach (IDataItem element in _BindableItemCollection)
                {
                    if (element == null) continue;
                    if (element.IsHot)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Clears the particular list of items from hot
        /// </summary>
        /// <param name="itemResultCollection">DpiList&lt;WriteResult&gt;</param>
        public void ClearHotItems(DpiList<WriteResult> itemResultCollection)
        {
            // Clears by name for every result, whatever its status. ClearHotItem still keeps
            // invalid items hot.
            if (itemResultCollection != null)
            {
                foreach (WriteResult item in itemResultCollection)
                {
                    ClearHotItem(item.Name);
                }
            }
        }

        /// <summary>
        /// Event is invoked when service (write) has been completed
        /// </summary>
        /// <param name="writeResponse"></param>
        public void OnWriteCompleted(DpiList<WriteResult> writeResponse)
        {
            // Builds one parameter-change notification for each successful result whose item is
            // bound, using the item's old and current values as text and empty text for null. For
            // example, an item going from 4 to 5 yields BeforeChange with 4 and AfterChange with
            // 5. The list is sent to the device audit trail even when it is empty, provided a
            // device exists.
            if (writeResponse == null)
            {
                this._Log.Error("WidgetController :: OnWriteComplete : Failed to get write response. writeResponse is null.");
                return;
            }

            DpiList<AuditTrailNotification> auditTrailEvents = new DpiList<AuditTrailNotification>();

            foreach (WriteResult itemResult in writeResponse)
            {
                if (itemResult == null)
                {
                    continue;
                }

                if (itemResult.IsStatusBad())
                {
                    continue;
                }

                IDataItem item = GetItem(itemResult.Name);
                if (item == null)
                {
                    this._Log.Error(string.Format("WidgetController::OnWriteComplete:DataItem is not found for {0}", itemResult.Name));
                    continue;

                }

                string oldValue = item.OldValue == null ? string.Empty : item.OldValue.ToString();
                string newValue = item.Value == null ? string.Empty : item.Value.ToString();
                auditTrailEvents.Add(new ParameterChangeNotification()
                {                                     
                    BeforeChange = new ParameterDescription(item.Name, oldValue, string.Empty),
                    AfterChange = new ParameterDescription(item.Name, newValue, string.Empty)
                });
            }

            if (this._Device == null)
            {
                this._Log.Error("WidgetController:: OnWriteComplete: Device Instance is null, failed to log Audit trail events");
                return;
            }

            this._Device.NotifyAuditTrailEvents(auditTrailEvents, "On Parameter Successful commission to Device", true);
        }

        /// <summary>
        /// Talks to service (Write) and update the write result on completion.
        /// </summary>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null)
        {
            // With nothing hot, the callback is invoked at once with null on the calling thread
            // and null is returned, so callers must handle both.
            DpiList<WriteSpecifier> valueCollection = this.GetHotItems();
            if (valueCollection.Count == 0)
            {
                this._Log.Debug("WidgetController :: WriteHotItemsAsync : Value collection is empty.");
                if (callback != null)
                {
                    callback(null);
                }
                return null;
            }

            // Mediators see the list before the write is issued.
            this.OnBeforeWrite(valueCollection);

            // Priority comes from the caller and the operation mode from the widget.
            OperationContext context = new OperationContext() { Priority = priority, OperationMode = _Widget.Mode };
            return this._Device.Write(context, valueCollection,
                (DpiList<WriteResult> writeResponse) =>
                {
                    // A null response skips every step below, including the caller's callback.
                    if (writeResponse != null)
                    {
                        // The order is: mediators, then item results, then the device copy, then
                        // the queued UI callback, then the audit trail. Only the UI callback needs
                        // a callback to be supplied.
                        this.OnAfterWrite(writeResponse);

                        this.UpdateItemsWriteResult(writeResponse);

                        this.UpdateVariableCollection(valueCollection, writeResponse);
                        if (callback != null)
                        {
                            // The callback is posted through the widget's dispatcher, so it runs
                            // later on that thread, while the audit-trail step below runs in this
                            // handler without waiting for it.
                            this._Dispatcher.BeginInvoke(callback, writeResponse);
                        }
                        OnWriteCompleted(writeResponse);
                    }

                }, null, null);
        }

        /// <summary>
        /// Talks to service (Write) and update the write result on the specified valueresult on completion
        /// </summary>
        /// <param name="itemsToWrite"></param>
        /// <param name="deviceWritecallback"></param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback deviceWritecallback)
        {
            // Returns null without any action for a null or empty list. When the device is
            // missing, it returns null after the mediators' pre-write step.
            IAsyncResult returnValue = null;
            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                return returnValue;
            }
            OnBeforeWrite(itemsToWrite);

            // The count is checked again after the mediators' pre-write step.
            if (itemsToWrite.Count > 0)
            {
                if (this._Device == null)
                {
                    return returnValue;
                }

                // The caller's context object is changed in place: its operation mode is set to
                // the widget's.
                context.OperationMode = _Widget.Mode;
                returnValue = this._Device.Write(context, itemsToWrite,
                    (DpiList<WriteResult> writeResponse) =>
                    {
                        // Here the device copies are updated before the mediators run, and the
                        // bindable items' write results are not applied, unlike in
                        // WriteHotItemsAsync.
                        UpdateVariableCollection(itemsToWrite, writeResponse);
                        OnAfterWrite(writeResponse);
                        _Dispatcher.BeginInvoke(deviceWritecallback, writeResponse);
                        OnWriteCompleted(writeResponse);
                    }, null, null);
            }
            return returnValue;
        }

       /// <summary>
       /// Updates the variable collection of the device
       /// </summary>
       /// <param name="itemsToWrite"></param>
       /// <param name="resultCollection"></param>
        public void UpdateVariableCollection(DpiList<WriteSpecifier> itemsToWrite, DpiList<WriteResult> resultCollection)
        {
            // For each successful result, the device's item copy gets the value that was sent,
            // found by exact name match in itemsToWrite; the result's own value is not used.
            // Results without a variable definition or device item are logged and skipped, and a
            // sent value of null leaves the copy unchanged.
            if (resultCollection == null)
            {
                this._Log.Warning("WidgetController :: UpdateVariableCollection : Failed to update variable collection, argument(resultCollection) is null");
                return;
            }
            foreach (WriteResult itemResult in resultCollection)
            {
                if (itemResult == null || this._Device == null)
                {
                    continue;
                }
                if (!itemResult.IsStatusBad())
                {
                    VariableDefinition variableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(itemResult.Name);
                    if (variableDefinition == null)
                    {
                        this._Log.Error(string.Format("WidgetController :: UpdateVariableCollection : Unable to update variable, variable definition is null for Parameter {0} ", itemResult.Name));
                        continue;
                    }

                    IDataItem deviceItem = this._Device.GetOrCreateDataItem(itemResult.Name, this._Widget.Mode);
                    if (deviceItem == null)
                    {
                        this._Log.Error(string.Format("WidgetController :: UpdateVariableCollection : Failed to update variable, unable to get variable for Parameter {0} ", itemResult.Name));
                        continue;
                    }

                    // Find returns the first specifier with that name, so when a name appears
                    // twice only its first value is written back.
                    WriteSpecifier writtenItem = itemsToWrite.Find(I => I.Name.Equals(itemResult.Name));
                    if (writtenItem != null && writtenItem.GetValue() != null)
                    {
                        object writtenValue = writtenItem.GetValue();
                        deviceItem.SetValue(writtenValue);
                    }
                }
            }
        }

       /// <summary>
       /// Refreshes all the widget items by reading from the device
       /// </summary>
        public void RefreshWidgetItems()
        {
            // Reads every bindable item once through one-shot subscriptions that are separate from
            // the periodic ones. An empty read list returns before mediators are notified.
            DpiList<ReadSpecifier> itemsToRead = GetDeviceItemToReadCollection();
            if (itemsToRead != null && itemsToRead.Count == 0)
            {
                return;
            }
            this.OnBeforeRead(itemsToRead);

            // The related-item map is filled here as well, so dependent items get results even
            // when Subscribe() was never called.
            foreach (IDataItem element in _BindableItemCollection)
            {
                foreach (ReadSpecifier childItem in element.GetRelatedDataItems())
                {
                    List<IDataItem> container = null;
                    if (_RelatedItemToBindableItemMap != null)
                    {
                        if (_RelatedItemToBindableItemMap.ContainsKey(childItem.Name))
                        {
                            container = _RelatedItemToBindableItemMap[childItem.Name];
                        }
                        else
                        {
                            container = new List<IDataItem>();
                            _RelatedItemToBindableItemMap[childItem.Name] = container;
                        }
                    }

                    container.Add(element);
                }
            }

            DpiList<ReadSpecifier> ddItems;
            DpiList<ReadSpecifier> deviceItems;
            // Items are split by definition kind, because DD items need a DD subscription. Either
            // list may stay null, or exist but be empty when none of its items are readable.
            FilterReadItems(itemsToRead, out ddItems,out deviceItems);
            
            if (deviceItems != null && deviceItems.Count > 0)
            {
                // Create a regular subscription to read regular parameters and subscribe
                _ReadSubscription = new DeviceDataSubscription(Guid.NewGuid().ToString(), this._Device);
                _ReadSubscription.OperationMode = _Widget.Mode;
                // First priority is set for the plain read only; the DD read keeps whatever
                // priority it has by default.
                _ReadSubscription.Priority = Priorities.First;
                // OnReadSubscriptionEvent ends this subscription on its first response.
                _ReadSubscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnReadSubscriptionEvent);
                _ReadSubscription.AddItems(deviceItems);
                _ReadSubscription.Subscribe();
            }
            if(ddItems != null && ddItems.Count > 0)
            {
                // Create Dd subscription to read DD parameters and subscribe
                _ReadDDSubscription = new DDDataSubscription(Guid.NewGuid().ToString(), this._Device);
                // Uses the same mode and the same one-shot handler as the plain read.
                _ReadDDSubscription.OperationMode = _Widget.Mode;
                _ReadDDSubscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnReadSubscriptionEvent);
                _ReadDDSubscription.AddItems(ddItems);
                _ReadDDSubscription.Subscribe();
            }
        }

        /// <summary>
        /// Handles the first response of a one-shot read. It detaches itself and unsubscribes the
        /// sender, applies the values, notifies mediators and, while the widget is active, enables
        /// the widget again. GetOrCreateBindableDataItem disables the widget, so this is where it
        /// becomes usable again after items are bound.
        /// </summary>
        private void OnReadSubscriptionEvent(object sender, ReadResultItemsEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.Response == null || sender == null)
            {
                return;
            }
            IDeviceDataSubscription subscription = sender as IDeviceDataSubscription;
            if (subscription != null)
            {
                subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnReadSubscriptionEvent);
                subscription.Unsubscribe();
            }
            this.UpdateReadItemsValue(eventArgs.Response);
            this.OnAfterRead(eventArgs.Response);
            if(_IsActive)
            {
                Widget.SetEnableState(true);
            }
        }

        /// <summary>
        /// Filter the read items to DD read specifier and normal read specifier
        /// </summary>
        /// <param name="itemsToRead"></param>
        /// <param name="ddItems"></param>
        /// <param name="deviceItems"></param>
        private void FilterReadItems(DpiList<ReadSpecifier> itemsToRead,out DpiList<ReadSpecifier> ddItems,out DpiList<ReadSpecifier> deviceItems)
        {
            // Access is compared case-insensitively against the Read and ReadWrite names, so
            // "READWRITE" or "read" pass while any other access text drops the item. Items without
            // a variable definition are logged and skipped.
            ddItems = null;
            deviceItems = null;
            foreach (ReadSpecifier element in itemsToRead)
            {
                if (element == null)
                {
                    continue;
                }
                VariableDefinition variableDefinition = _Device?.FDADeviceConfiguration?.GetVariableDefinition(element.Name);
                if (variableDefinition == null)
                {
                    this._Log.Error("DeviceModel::FilterReadItems:VariableDefinition is not found for the item " + element.Name);
                    continue;
                }
                if (variableDefinition is DDVariableDefinition)
                {
                    // The list is created on the first DD definition even if that item is then
                    // dropped, which is why callers test Count as well as null.
                    if (ddItems == null)
                    {
                        ddItems = new DpiList<ReadSpecifier>();
                    }
                    DDVariableDefinition ddDefinition = variableDefinition as DDVariableDefinition;
                    if (ddDefinition.Access.ToLower() == AccessType.Read.ToString().ToLower() ||
                        ddDefinition.Access.ToLower() == AccessType.ReadWrite.ToString().ToLower())
                    {
                        ddItems.Add(element);
                    }
                }
                else
                {
                    if (deviceItems == null)
                    {
                        deviceItems = new DpiList<ReadSpecifier>();
                    }
                    if (variableDefinition.Access.ToLower() == AccessType.Read.ToString().ToLower() ||
                        variableDefinition.Access.ToLower() == AccessType.ReadWrite.ToString().ToLower())
                    {
                        deviceItems.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// Talks to service (Read) and update the write response on completion
        /// </summary>
        /// <param name="itemsToRead"></param>
        /// <param name="deviceReadcallback"></param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            // Null or empty lists return null before mediators run. After OnBeforeRead, a missing
            // device or widget also returns null.
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                return null;
            }
            OnBeforeRead(itemsToRead);

            if (this._Device == null || this._Widget == null)
            {
                return null;
            }
            // The caller's context is updated in place with the widget mode.
            context.OperationMode = this._Widget.Mode;

            return this._Device.Read(context, itemsToRead,
                (DpiList<ReadResult> readResponse) =>
                {
                    // Only device item copies are updated on completion; bindable items are not.
                    // The caller's callback is posted to the dispatcher with the raw response.
                    UpdateVariableCollection(readResponse);
                    _Dispatcher.BeginInvoke(deviceReadcallback, readResponse);
                }, null, null);
        }

        /// <summary>
        /// Updates the variable  collection once the read cycle has been completed
        /// </summary>
        /// <param name="resultCollection"></param>
        public void UpdateVariableCollection(DpiList<ReadResult> resultCollection)
        {
            // Results with no value or no name are skipped. Each other value goes to the device's
            // item copy for the widget's mode, which the device creates if needed.
            if (resultCollection != null)
            {
                foreach (ReadResult itemResult in resultCollection)
                {
                    if (itemResult == null || itemResult.GetValue() == null)
                    {
                        continue;
                    }
                    if (this._Device != null && this._Widget != null && !string.IsNullOrEmpty(itemResult.Name))
                    {
                        IDataItem deviceItem = this._Device.GetOrCreateDataItem(itemResult.Name, this._Widget.Mode);
                        if (deviceItem != null)
                        {
                            deviceItem.SetValue(itemResult.GetValue());
                        }
                    }
                }
            }
        }
        #endregion

        #region Features
        /// <summary>
        /// Adds the features to the featurelist
        /// </summary>
        /// <param name="feature">string</param>
        public void AddFeature(string feature)
        {
            // The expression is parsed, and each non-empty feature name in it is stored once. An
            // expression that yields no feature list adds nothing.
            ExpressionParser parser = new ExpressionParser(feature);
            if (parser.FeatureList == null)
            {
                return;
            }
            foreach (string item in parser.FeatureList)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                if (_Features.Contains(item) == false)
                {
                    this._Features.Add(item);
                }
            }
        }

        /// <summary>
        /// Checks whether the given expression matches the device feature
        /// </summary>
        /// <param name="expression">string</param>
        /// <returns>bool</returns>
        protected bool IsExpressionMatch(string expression)
        {
            // An empty expression counts as a match; anything else is decided by the device
            // feature set.
            if (string.IsNullOrEmpty(expression))
            {
                return true;
            }
            if (this._Device.IsFeatureSetMatch(expression))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if expression match device feature
        /// </summary>
        /// <param name="expression">string</param>
        /// <returns>bool</returns>
        protected bool CanEnable(string expression)
        {
            // Unlike IsExpressionMatch, an empty expression gives false here. RefreshControls only
            // calls this with non-empty expressions.
            if (!string.IsNullOrEmpty(expression))
            {
                return IsExpressionMatch(expression);
            }
            return false;
        }

        /// <summary>
        /// Check if the enable expression of the control matches device feature
        /// </summary>
        /// <param name="controlDefinition">ControlDefinition</param>
        /// <returns>bool</returns>
        protected bool CanEnable(ControlDefinition controlDefinition)
        {
            // A null definition gives false; otherwise the definition's EnableIf decides.
            if (controlDefinition != null)
            {
                return CanEnable(controlDefinition.EnableIf);
            }
            return false;
        }

        /// <summary>
        /// Check if expression match device feature
        /// </summary>
        /// <param name="expression">string</param>
        /// <returns>bool</returns>
        protected bool CanInclude(string expression)
        {
            // An empty expression gives false; any other is decided by the device feature set.
            if (!string.IsNullOrEmpty(expression))
            {
                return IsExpressionMatch(expression);
            }
            return false;
        }

        /// <summary>
        /// Check if expression match device feature
        /// </summary>
        /// <param name="controlDefinition">ControlDefinition</param>
        /// <returns>bool</returns>
        protected bool CanInclude(ControlDefinition controlDefinition)
        {
            // A null definition gives false; otherwise the definition's IncludeIf decides.
            if (controlDefinition != null)
            {
                return CanInclude(controlDefinition.IncludeIf);
            }
            return false;
        }

       /// <summary>
       /// Gets the bindable data item if the data item is not already available, it creates and returns
       /// </summary>
       /// <param name="dataItemName"></param>
       /// <returns></returns>
        public IDataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            // An existing item is returned as it is. A new one is created by the device for the
            // widget's mode, hooked to the user and device change handlers, added through
            // AddDataItem and, for a Local variable with a default, given that default.
            if (!string.IsNullOrEmpty(dataItemName) && _BindableItemCollection != null)
            {
                IDataItem dataItem = null;
                if (_BindableItemCollection.Contains(dataItemName))
                {
                    return _BindableItemCollection[dataItemName];
                }
                if (this._Device == null)
                {
                    this._Log.Error(string.Format("WidgetController :: GetorCreateBindableDataItem : Failed to create bindable DataItem {0}, Device is null", dataItemName));
                    return null;
                }
                dataItem = this._Device.CreateBindableDataItem(dataItemName, this._Widget.Mode);
                if (dataItem == null)
                {
                    this._Log.Error(string.Format("WidgetController :: GetorCreateBindableDataItem : Error while creating BindableDataItem {0}", dataItemName));
                    return null;
                }
                IDataItem item = dataItem;
                if (item != null)
                {
                    item.UserChangedDataItem += new DataItemValueChangedEventDelegate(OnItemValueUserChanged);
                    item.DeviceValueChanged += new DataItemValueChangedEventDelegate(OnItemValueDeviceChanged);
                    AddDataItem(item);
                }
                VariableDefinition variableDefinition = this.Device.FDADeviceConfiguration.GetVariableDefinition(item.Name);
                if (variableDefinition != null)
                {
                    // Source must equal "Local" exactly, and the default must be non-empty.
                    if (variableDefinition.Source == "Local" && !string.IsNullOrEmpty(variableDefinition.DefaultValue))
                    {
                        item.SetValue(variableDefinition.DefaultValue);
                    }
                }
                else
                {
                    this._Log.Error(string.Format("WidgetController::GetOrCreateBindableDataItem: FDAVariable definition is not found for the item {0}", item.Name));
                }
                // Creating an item disables the widget, and OnReadSubscriptionEvent enables it
                // again after the next one-shot read while the widget is active. Returning an
                // existing item does not disable it.
                this.Widget.SetEnableState(false);
                return dataItem;
            }
            else return null;
        }

        /// <summary>
        /// Method invokes when device value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnItemValueDeviceChanged(object sender, DataItemEventArgs eventArgs)
        {
            // Forwards each device-side value change to every mediator's OnDeviceValueChanged,
            // with this controller as sender.
            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: OnDeviceChangedDataItemValue : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnDeviceValueChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Method invokes when user value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnItemValueUserChanged(object sender, DataItemEventArgs eventArgs)
        {
            // The hot-state event is raised first. Mediators then get OnPostEditAction with the
            // original sender passed through rather than this controller.
            OnWidgetHotStateChanged();

            if (_MediatorCollection == null)
            {
                this._Log.Error("WidgetController :: OnUserChangedDataItemValue : Failed to execute mediator event, MediatorCollection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator == null)
                {
                    continue;
                }
                mediator.OnPostEditAction(sender, eventArgs);
            }
        }
        #endregion

        #region UI Notifications
        /// <summary>
        /// Backing delegate for HelpTextChanged. ShowControlHelp raises it only when a handler is
        /// attached.
        /// </summary>
        private HelpTextChangedDelegate _HelpTextChanged = null;
        /// <summary>
        /// Sets controlHelpText of the widget
        /// </summary>
        public event HelpTextChangedDelegate HelpTextChanged
        {
            add
            {
                _HelpTextChanged += value;
            }
            remove
            {
                _HelpTextChanged -= value;
            }
        }

        /// <summary>
        /// invokes controlHelpText changes event 
        /// </summary>
        /// <param name="text">string</param>
        public void ShowControlHelp(string text)
        {
            if (this._HelpTextChanged == null)
                return;
            this._HelpTextChanged(text);
        }

        /// <summary>
        /// Backing delegate for HelpLabelChanged. ShowControlLabel raises it only when a handler is
        /// attached.
        /// </summary>
        private HelpLabelChangedDelegate _HelpLabelChanged = null;
        /// <summary>
        /// Sets controlHelplabel of the widget
        /// </summary>
        public event HelpLabelChangedDelegate HelpLabelChanged
        {
            add
            {
                _HelpLabelChanged += value;
            }
            remove
            {
                _HelpLabelChanged -= value;
            }
        }

        /// <summary>
        /// invokes controlHelplabel changes event 
        /// </summary>
        /// <param name="text">string</param>
        public void ShowControlLabel(string text)
        {
            if (this._HelpLabelChanged == null)
                return;
            this._HelpLabelChanged(text);
        }

        /// <summary>
        /// Bulk error handling method to collect all error text and responses to display.
        /// constructs and raise popup for error box and warning messages. 
        /// catches all messages for all write response dpilist. 
        /// </summary>
        /// <param name="writeResponse">DpiList&lt;WriteResult&gt;</param>
        /// <returns>bool</returns>
         public bool HandleErrorWarningMessages(DpiList<WriteResult> writeResponse)
        {
            // Collects one entry for each result with error text. A bad status goes to the error
            // text, a warning status to the warning text, and other statuses are ignored. Each
            // entry starts with the string for the res_TransmitterRejected key, followed by the
            // parameter label looked up as a resource key and then the error text. Returns true
            // when at least one box was shown.
            bool returnValue = false;
            StringBuilder errorBuilder = new StringBuilder();
            StringBuilder warningBuilder = new StringBuilder();
            if (writeResponse != null)
            {
                foreach (WriteResult member in writeResponse)
                {
                    if (member == null || member.DiagnosticInfo == null || member.DiagnosticInfo.ErrorText == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(member.DiagnosticInfo.ErrorText.Text))
                    {
                        // A missing device ends the whole loop, not just this entry.
                        if(this._Device == null)
                        {
                            break;
                        }
                        string paramName = string.Empty;
                        if (GetItem(member.Name) != null && GetItem(member.Name).Definition != null)
                        {
                            paramName = GetItem(member.Name).Definition.Label;
                        }

                        if (member.IsStatusBad())
                        {
                            if (this.ResourceProvider != null)
                            {
                                string errorText = member.DiagnosticInfo.ErrorText.Text;
                                // The raw text is kept when its resource lookup returns nothing.
                                // For example, text E1 with no resource gives "Error : E1".
                                if (string.IsNullOrEmpty(ResourceProvider.GetString(errorText)) == false)
                                {
                                    errorText = this.ResourceProvider.GetString(errorText);
                                }
                                errorBuilder.AppendLine(ResourceProvider.GetString("res_TransmitterRejected"));
                                errorBuilder.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + ResourceProvider.GetString(paramName) + "\n" + "Error" + " : " + errorText);
                            }
                        }
                        else if (member.IsStatusWarning())
                        {
                            if(this.ResourceProvider != null)
                            {
                                string errorText = member.DiagnosticInfo.ErrorText.Text;
                                if (string.IsNullOrEmpty(ResourceProvider.GetString(errorText)) == false)
                                {
                                    errorText = this.ResourceProvider.GetString(errorText);
                                }
                                warningBuilder.AppendLine(ResourceProvider.GetString("res_TransmitterRejected")); 
                                warningBuilder.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + ResourceProvider.GetString(paramName) + "\n" + "Warning" + " : " + errorText);
                            }
                        }
                    }
                }
            }
            // The error box is shown before the warning box, and each only when its text is
            // non-empty.
            if (this._Device != null && this._Device.ResourceProvider != null && string.IsNullOrEmpty(errorBuilder.ToString()) == false)
            {
                string title = this._Device.ResourceProvider.GetString("res_ApplicationTitle");
                this._Device.ShowMessageBox(errorBuilder.ToString(), title, MessageButtons.OK, MessageType.Exclamation, MessageBoxResult.Yes);
                returnValue = true;
            }
            if (this._Device != null && this._Device.ResourceProvider != null && string.IsNullOrEmpty(warningBuilder.ToString()) == false)
            {
                string title = this._Device.ResourceProvider.GetString("res_ApplicationTitle");
                this._Device.ShowMessageBox(warningBuilder.ToString(), title, MessageButtons.OK, MessageType.Information, MessageBoxResult.Yes);
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Bulk error handling method to collect all error text and responses to display.
        /// constructs and raise popup for error box and warning messages. 
        /// Catches all messages for all read response dpilist.
        /// </summary>
        /// <param name="readResponse">DpiList&lt;ReadResult&gt;</param>
        /// <returns>bool</returns>
         public bool HandleErrorWarningMessages(DpiList<ReadResult> readResponse)
        {
            // Works like the write overload, except that a null response is logged and returns
            // false, a missing device skips each entry instead of ending the loop, and entries
            // carry no rejection header line.
            if (readResponse == null)
            {
                this._Log.Error("WidgetController :: HandleErrorWarningMessages : Error handling error messages, read response is null");
                return false;
            }
            bool returnValue = false;
            StringBuilder errorBuilder = new StringBuilder();
            StringBuilder warningBuilder = new StringBuilder();

            foreach (ReadResult member in readResponse)
            {
                if (member == null || member.DiagnosticInfo == null || member.DiagnosticInfo.ErrorText == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(member.DiagnosticInfo.ErrorText.Text))
                {
                    if (this._Device != null)
                    {
                        string paramName = string.Empty;
                        if (GetItem(member.Name) != null && GetItem(member.Name).Definition != null)
                        {
                            paramName = GetItem(member.Name).Definition.Label;
                        }
                        if (member.IsStatusBad())
                        {
                            if (this.ResourceProvider != null)
                            {
                                string errorText = member.DiagnosticInfo.ErrorText.Text;
                                if (string.IsNullOrEmpty(ResourceProvider.GetString(errorText)) == false)
                                {
                                    errorText = this.ResourceProvider.GetString(errorText);
                                }
                                errorBuilder.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + ResourceProvider.GetString(paramName) + "\n" + "Error" + " : " + errorText);
                            }
                        }
                        else if (member.IsStatusWarning())
                        {
                            if(this.ResourceProvider != null)
                            {
                                string errorText = member.DiagnosticInfo.ErrorText.Text;
                                if (string.IsNullOrEmpty(ResourceProvider.GetString(errorText)) == false)
                                {
                                    errorText = this.ResourceProvider.GetString(errorText);
                                }
                                warningBuilder.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + ResourceProvider.GetString(paramName) + "\n" + "Warning" + " : " + errorText);
                            }
                        }
                    }
                }
            }
            if (this._Device != null && this._Device.ResourceProvider != null && string.IsNullOrEmpty(errorBuilder.ToString()) == false)
            {
                string title = this._Device.ResourceProvider.GetString("res_ApplicationTitle");
                this._Device.ShowMessageBox(errorBuilder.ToString(), title, MessageButtons.OK, MessageType.Exclamation, MessageBoxResult.Yes);
                returnValue = true;
            }
            if (this._Device != null && this._Device.ResourceProvider != null && string.IsNullOrEmpty(warningBuilder.ToString()) == false)
            {
                string title = this._Device.ResourceProvider.GetString("res_ApplicationTitle");
                this._Device.ShowMessageBox(warningBuilder.ToString(), title, MessageButtons.OK, MessageType.Information, MessageBoxResult.Yes);
                returnValue = true;
            }
            return returnValue;
        }
        #endregion

        #region Helper Methods   
        /// <summary>
        /// Cancel all pending requests and stop all the request in queue.
        /// </summary>
        public virtual void CancelRequests()
        {
            // Stops the periodic subscriptions through UnSubscribe, keeping them in the
            // collection. The one-shot read subscriptions are not touched.
            this.UnSubscribe();
        }

        /// <summary>
        /// Manually execute the event by getting inputs from eventsubscription definition in the configured xml
        /// </summary>
        /// <param name="eventName">string</param>
        public virtual bool ExecuteEvent(string eventName)
        {
            // Runs the operations of the named event from the EventSubscription element in order,
            // skipping those whose IncludeIf fails, and stops at the first that returns false. The
            // result is that of the last operation run, and false when none ran. For example, A
            // true then B false returns false without running C, and A true with B and C skipped
            // returns true.
            bool returnValue = false;
            if (string.IsNullOrEmpty(eventName))
            {
                this._Log.Error("WidgetController :: ExecuteEvent : Failed to execute the event, Event name is null or Empty");
                return returnValue;
            }

            if (Definition == null)
            {
                this._Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Widget Definition is null", eventName));
                return returnValue;
            }
            if (Definition.ContainsElement("EventSubscription") == false)
            {
                this._Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, EventSubscription element not defined", eventName));
                return returnValue;
            }
            IConfigurationElement eventSubscriptions = Definition.GetElement("EventSubscription");
            if (eventSubscriptions == null)
            {
                this._Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to typecast EventSubscription definition as IConfigurationElement for event {0}, Event Subscription Definition is null", eventName));
                return returnValue;
            }

            EventSubscriptionDefinition eventSubscriptionDefinition = null;
            if (eventSubscriptions is EventSubscriptionDefinition)
            {
                eventSubscriptionDefinition = eventSubscriptions as EventSubscriptionDefinition;
            }

            IConfigurationElement configElement = eventSubscriptionDefinition.GetElement(eventName);
            if (configElement == null)
            {
                this._Log.Error(string.Format("WidgetController :: ExecuteEvent :  Failed to typecast Event definition as IConfigurationElement for event {0}, Event Definition is null", eventName));
                return returnValue;
            }

            EventDefinition eventDefinition = null;
            if (configElement is EventDefinition)
            {
                eventDefinition = configElement as EventDefinition;
            }

            if (_Device == null)
            {
                this._Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Device is null", eventName));
                return returnValue;
            }
            if (string.IsNullOrEmpty(eventDefinition.IncludeIf) == false)
            {
                if (this._Device.IsFeatureSetMatch(eventDefinition.IncludeIf) == false)
                {
                    return returnValue;
                }
            }
            foreach (IConfigurationElement element in eventDefinition.Children)
            {
                // Children are cast directly, so a child of another type throws
                // InvalidCastException; only null children are skipped.
                OperationDefinition operationDefinition = (OperationDefinition)element;
                if (operationDefinition == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(operationDefinition.IncludeIf) == false)
                {
                    if (this._Device.IsFeatureSetMatch(operationDefinition.IncludeIf) == false)
                    {
                        continue;
                    }
                }
                // Each operation is disposed when its block ends, also on the early return. A null
                // operation from CreateOperation is skipped without changing the result.
                using (IOperation operation = CreateOperation(operationDefinition))
                {

                    if (operation != null)
                    {
                        returnValue = operation.Execute();
                        if (returnValue == false)//if any exception occured, then we need to break the loop
                        {
                            this._Log.Error(string.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0} and operation {1}", eventName, operationDefinition.Name));
                            return returnValue;
                        }
                    }
                }
            }      
            return returnValue;
        }

        /// <summary>
        /// Sets the user value based on the item name
        /// </summary>
        /// <param name="itemName">string</param>
        /// <param name="value">object</param>
        public void SetUserValue(string itemName, object value)
        {
            // Null values are rejected and unknown names ignored; the item's own SetUserValue does
            // the rest.
            if (string.IsNullOrEmpty(itemName) || value == null)
            {
                this._Log.Error("WidgetController :: SetUserValue : Failed to set user value, arguments is null");
                return;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem bindableItem = _BindableItemCollection[itemName];
                    if (bindableItem != null)
                    {
                        bindableItem.SetUserValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// gets the value based on the itemname
        /// </summary>
        /// <param name="itemName">string</param>
        /// <returns>value</returns>
        public object GetValue(string itemName)
        {
            // Returns null for a null name, an unknown name or an item whose Value is null. An
            // empty name finds nothing.
            if (itemName == null)
            {
                this._Log.Error("WidgetController :: GetValue : Failed to get the value, argument is null");
                return null;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem bindableItem = _BindableItemCollection[itemName];
                    if (bindableItem != null)
                    {
                        if (bindableItem.Value != null)
                        {
                            return bindableItem.Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// sets the value for the item based on the itemname
        /// </summary>
        /// <param name="itemName">string</param>
        /// <param name="value">object</param>
        public void SetValue(string itemName, object value)
        {
            // Uses the same guards as SetUserValue, but calls the item's SetValue.
            if (string.IsNullOrEmpty(itemName) || value == null)
            {
                this._Log.Error("WidgetController :: SetValue : Failed to set value, arguments is null");
                return;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem bindableItem = _BindableItemCollection[itemName];
                    if (bindableItem != null)
                    {
                        bindableItem.SetValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the object to the collection
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetObject(string key, object value)
        {
            // Overwrites any value already stored under the key. A null key throws from
            // Dictionary.
            if (_ObjectCollections != null)
            {
                _ObjectCollections[key] = value;
            }
        }

        /// <summary>
        /// Gets the object based on the name
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetObject(string key)
        {
            // Null when the key is absent.
            if (_ObjectCollections.ContainsKey(key))
            {
                return _ObjectCollections[key];
            }
            return null;
        }

        /// <summary>
        /// Clean all the  memory in controller before device closed
        /// </summary>
        public void Close()
        {
            // Stops the periodic subscriptions. CancelRequests, which stops them again, is reached
            // only when a resource provider exists.
            this.UnSubscribe();
            if (this.ResourceProvider == null)
            {
                return;
            }
            this.CancelRequests();
        }

        /// <summary>
        /// Clears the changes made to the widget and set back the Device value
        /// </summary>
        public void CancelChanges()
        {
            // Each hot item with a device value gets that value back and loses its hot flag,
            // invalid ones included. A hot item with no device value stays hot and keeps its user
            // value.
            if (this._BindableItemCollection != null)
            {
                foreach (IDataItem item in _BindableItemCollection)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.IsHot)
                    {
                        if(item.DeviceValue != null)
                        {
                            item.SetValue(item.DeviceValue);
                            item.IsHot = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to activate the widget and resume all the subscription 
        /// </summary>
        public void Activate()
        {
            // _IsActive is set first, so a one-shot read finishing during activation enables the
            // widget again and an online event resumes rather than pauses.
            _IsActive = true;
			// The managers receive the feature, formatter and validator names gathered by
			// AddControl and AddDataItem, and their ids are kept for Deactivate.
			if (this._Device != null)
            {
				if (this._Device.FeatureManager != null)
					this._FeatureSubscriptionId = this._Device.FeatureManager.Subscribe(this._Features);

				if (this._Device.FormatterManager != null)
					this._FormatterSubscriptionId = this._Device.FormatterManager.Subscribe(this._Formatters);

				if (this._Device.ValidatorManager != null)
					this._ValidatorSubscriptionId = this._Device.ValidatorManager.Subscribe(this._Validators, _Widget.Mode);
			}
            // The one-shot read runs before the periodic subscriptions start. Subscribe() is
            // skipped when the collection is empty.
            this.RefreshWidgetItems();
            if (this._SubscriptionCollection != null && this._SubscriptionCollection.Count > 0)
            {
                this.Subscribe();
            }

            // Mediators are told last, after the reads and subscriptions have been started.
            if (this._MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in this._MediatorCollection)
                {
                    if (mediator == null)
                    {
                        continue;
                    }
                    mediator.OnWidgetActivate();
                }
            }

            _IsStopped = false;
        }

        /// <summary>
        /// Method to deactivate the widget and pause all the subscription 
        /// </summary>
        public void Deactivate()
        {
            // Cleared first, so a one-shot read that completes during deactivation does not enable
            // the widget again.
            _IsActive = false;

            // The periodic subscriptions stop but stay in the collection for the next Activate.
            if (_SubscriptionCollection != null)
            {
                UnSubscribe();
            }
            // The plain one-shot read subscription is stopped, disposed and dropped. The DD
            // one-shot subscription is not handled here.
            if(_ReadSubscription != null)
            {
                _ReadSubscription.Unsubscribe();
                _ReadSubscription.Dispose();
                _ReadSubscription = null;
            }
            if (this._Device != null)
            {
				if (this._Device.FeatureManager != null)
					this._Device.FeatureManager.Unsubscribe(this._FeatureSubscriptionId);

				if (this._Device.FormatterManager != null)
					this._Device.FormatterManager.Unsubscribe(this._FormatterSubscriptionId);
					
				if (this._Device.ValidatorManager != null)
					this._Device.ValidatorManager.Unsubscribe(this._ValidatorSubscriptionId);
			}


            if (this._MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in this._MediatorCollection)
                {
                    if (mediator == null)
                    {
                        continue;
                    }
                    mediator.OnWidgetDeactivate();
                }
            }

            _IsStopped = true;
        }

        /// <summary>
        /// Private dispose invoked by interface
        /// </summary>
        public void Dispose()
        {
            // Calls the virtual overload with true; subclasses override that overload to add their
            // own cleanup.
            Dispose(true);
        }

        /// <summary>
        /// Protected dispose invokes by interface 
        /// </summary>
        /// <param name="disposable">bool</param>
        protected virtual void Dispose(bool disposable)
        {
            // False does nothing, so all cleanup runs only on the true path.
            if (disposable == false)
            {
                return;
            }
            if (_SubscriptionCollection != null)
            {
                // Each subscription is detached, removed and unsubscribed before the collection is
                // disposed and set to null.
                foreach (IDeviceDataSubscription element in _SubscriptionCollection.ToList())
                {
                    if (element == null) continue;
                    element.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                    RemoveSubscription(element);
                }
                if (_SubscriptionCollection != null)
                {
                    _SubscriptionCollection.Dispose();
                    _SubscriptionCollection = null;
                }
            }

            // With the collection already null, the UnSubscribe reached from here returns at once.
            CancelRequests();

            if (_BindableItemCollection != null)
            {
                // Handlers are removed from every item before the collection is cleared, so the
                // items no longer call into this controller.
                foreach (IDataItem element in _BindableItemCollection)
                {
                    if (element == null)
                    {
                        continue;
                    }
                    IDataItem item = element;
                    if (item != null)
                    {
                        item.UserChangedDataItem -= new DataItemValueChangedEventDelegate(OnItemValueUserChanged);
                        item.DeviceValueChanged -= new DataItemValueChangedEventDelegate(OnItemValueDeviceChanged);
                    }
                }
                _BindableItemCollection.Clear();
                _BindableItemCollection = null;
            }
            // The related-item map and the name lists are only cleared and dropped; nothing is
            // unsubscribed from the managers here.
            if (_RelatedItemToBindableItemMap != null)
            {
                _RelatedItemToBindableItemMap.Clear();
                _RelatedItemToBindableItemMap = null;
            }
            if (_MediatorCollection != null)
            {
                _MediatorCollection.Dispose();
                _MediatorCollection = null;
            }
            if (_Features != null)
            {
                _Features.Clear();
                _Features = null;
            }
            if (_Formatters != null)
            {
                _Formatters.Clear();
                _Formatters = null;
            }
            if (_Validators != null)
            {
                _Validators.Clear();
                _Validators = null;
            }
            if (_ControlDictionary != null)
            {
                _ControlDictionary.Clear();
                _ControlDictionary = null;
            }

            // The online-state handler added by Initialize is removed before the device reference
            // is dropped.
            if (_Device != null)
            {
                _Device.OnlineStateChangedEvent -= new OnlineStateChangeEventDelegate(OnOnlineStateChangedEvent);
                this._Device = null;
            }
            _Definition = null;
        }
        #endregion
    }
}
