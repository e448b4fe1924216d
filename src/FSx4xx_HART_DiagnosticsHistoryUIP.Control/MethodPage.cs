    /*
     * Represents one page of a method wizard and ties its device data subscriptions and widget
     * mediators to the page's life cycle. Enter refreshes the controller's widget items, then
     * creates, subscribes and registers the items declared in PageDefinition and keeps them in two
     * lists. Leave unsubscribes and unregisters those same items, ReEnter subscribes and registers
     * them again without rebuilding, and Dispose disposes them and drops the lists. Mediator calls
     * cast Controller to MethodWidgetController, so the page expects that controller type.
     */
    using uFdiUIP.Core.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using uFdiUIP.Core.UI;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.Subscription;
    using uFdiUIP.Core.Configuration;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class MethodPage : IMethodPage
    {
        /// <summary>
        /// Both lists start empty here, so Leave and ReEnter have lists to walk even before Enter
        /// has filled them.
        /// </summary>
        public MethodPage(uFdiUIP.Core.Log.ILogger logger)
        {
            this._Log = logger;
            this._PageSubscriptions = new List<IDeviceDataSubscription>();
            this._PageMediators = new List<IWidgetMediator>();
        }

        public IWizard Wizard
        {
            get;
            set;
        }

        public IWidgetController Controller
        {
            get;
            set;
        }

        public LayoutDefinition PageDefinition
        {
            get;
            set;
        }

        /// <summary>
        /// Each call creates new subscriptions and mediators and appends them to the lists. Calling
        /// Enter again without Dispose therefore leaves both the earlier and the new items in them.
        /// </summary>
        public virtual void Enter()
        {
            if (Controller != null)
            {
                Controller.RefreshWidgetItems();
            }

            InitializeMethodPageSubscriptions();

            InitializeMethodPageMediators();
        }

        /// <summary>
        /// Keeps both lists so that ReEnter can restore the same subscriptions and mediators later.
        /// The mediator loop runs only when the subscription list exists.
        /// </summary>
        public virtual void Leave()
        {
            if (_PageSubscriptions == null)
            {
                _Log.Error("MethodPage :: Leave : PageSubscriptions is Null", LogType.FileOnly);
            }
            else
            {
                foreach (IDeviceDataSubscription item in _PageSubscriptions)
                {
                    Controller.UnSubscribe(item);
                }

                foreach (IWidgetMediator item in _PageMediators)
                {
                    ((MethodWidgetController)Controller).UnRegisterMediator(item);
                }
            }
        }

        /// <summary>
        /// Uses the items kept from Enter rather than reading PageDefinition again, so changes made
        /// to the definition after Enter are not picked up.
        /// </summary>
        public virtual void ReEnter()
        {
            if (Controller == null)
            {
                return;
            }
            Controller.RefreshWidgetItems();
            foreach (IDeviceDataSubscription item in _PageSubscriptions)
            {
                Controller.Subscribe(item);
            }
            foreach (IWidgetMediator item in _PageMediators)
            {
                ((MethodWidgetController)Controller).RegisterMediator(item);
            }
        }

        /// <summary>
        /// Calls the callback straight away so navigation proceeds. A derived page can override
        /// this to finish its own work before calling it.
        /// </summary>
        public virtual void OnNext(LoadNextCallback callback)
        {
            callback.Invoke();
        }

        public virtual void OnBack()
        {
            Controller.ClearAllHotItems();
            Controller.ClearInvalidHotItems();
        }

        public virtual void OnCancel(LoadCancelCallback callback)
        {
            callback.Invoke();
        }

        public virtual void OnFinish()
        {
        }

        public virtual void WidgetClosing()
        {
        }

        public virtual void GetFlow(GenericCallback callback)
        {
        }

        /// <summary>
        /// Initialize the subscription list for this method page
        /// </summary>
        private void InitializeMethodPageSubscriptions()
        {
            if (PageDefinition == null)
            {
                _Log.Error("MethodPageLayout :: InitializeMethodPageSubscriptions : MethodPageDefinition is null", LogType.FileOnly);
                return;
            }

            // Matches the exact runtime type, so a subclass of SubscriptionCollctionDefinition is
            // not found. Only the first matching child is used.
            IConfigurationElement subscriptionElement = PageDefinition.Children.Where(C => C.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();

            if (subscriptionElement != null)
            {
                SubscriptionCollctionDefinition subscriptionCollection = subscriptionElement as SubscriptionCollctionDefinition;
                if (subscriptionCollection == null)
                {
                    _Log.Info(String.Format("MethodPageLayout :: InitializeMethodPageSubscriptions : Subscription is not available for {0} Method Page", PageDefinition.Name), LogType.FileOnly);
                    return;
                }

                foreach (IConfigurationElement Subscription in subscriptionCollection.Children)
                {
                    ConfigurationElement SubscriptionDef = Subscription as ConfigurationElement;

                    if (SubscriptionDef == null)
                        continue;

                    IDeviceDataSubscription deviceSubscription = null;
                    // Each entry becomes a plain or a DD subscription according to its definition
                    // type. Entries of any other type, and null results from the controller, are
                    // skipped without logging.
                    if (SubscriptionDef is SubscriptionDefinition)
                    {
                        deviceSubscription = Controller.CreateSubscription(SubscriptionDef as SubscriptionDefinition);
                    }
                    else if (SubscriptionDef is DDSubscriptionDefinition)
                    {
                        deviceSubscription = Controller.CreateDDSubscription(SubscriptionDef as DDSubscriptionDefinition);
                    }

                    if (deviceSubscription == null)
                        continue;
                    // Subscribing and recording happen together, so Leave, ReEnter and Dispose see
                    // exactly the subscriptions that were made.
                    Controller.Subscribe(deviceSubscription);
                    _PageSubscriptions.Add(deviceSubscription);
                }
            }
        }

        /// <summary>
        /// Mirrors the subscription setup for the first child whose exact type is
        /// WidgetMediatorsDefinition. A missing collection or child list simply leaves no
        /// mediators.
        /// </summary>
        private void InitializeMethodPageMediators()
        {
            if (PageDefinition != null && PageDefinition.Children != null)
            {
                IConfigurationElement WidgetMediatorCollDef = PageDefinition.Children.Where(M => M.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault() as IConfigurationElement;

                if (WidgetMediatorCollDef == null)
                    return;

                WidgetMediatorsDefinition CollDef = WidgetMediatorCollDef as WidgetMediatorsDefinition;

                if (CollDef == null || CollDef.Children == null)
                    return;

                foreach (IConfigurationElement item in CollDef.Children)
                {
                    WidgetMediatorDefinition MediatorDef = item as WidgetMediatorDefinition;

                    if (MediatorDef == null)
                        continue;

                    // The controller both builds and registers the mediator. The returned object
                    // is kept as given, and Dispose skips null entries.
                    IWidgetMediator Mediator = ((MethodWidgetController)Controller).RegisterMediator(MediatorDef, _Log);
                    _PageMediators.Add(Mediator);
                }
            }
        }

        #region IDisposable Interface
        /// <summary>
        /// Dispose Implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose function Implementation
        /// </summary>
        /// <param name="disposable">bool to determine final cleanup to be done</param>
        protected virtual void Dispose(bool disposable)
        {
            // Only a true argument does any cleanup. It disposes each kept subscription and
            // mediator, then clears and nulls both lists. It does not call UnSubscribe or
            // UnRegisterMediator; Leave makes those calls.
            if (disposable == true)
            {
                if (_PageSubscriptions != null)
                {
                    foreach (IDeviceDataSubscription item in _PageSubscriptions)
                    {
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    }
                    _PageSubscriptions.Clear();
                    // With the list set to null, a later Leave logs an error instead of walking
                    // it.
                    _PageSubscriptions = null;
                }

                if (_PageMediators != null)
                {
                    foreach (IWidgetMediator item in _PageMediators)
                    {
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    }

                    _PageMediators.Clear();
                    _PageMediators = null;
                }

                Wizard = null;
                Controller = null;
                PageDefinition = null;
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Filled by Enter and read by Leave, ReEnter and Dispose; Dispose sets both lists to null.
        /// </summary>
        List<IDeviceDataSubscription> _PageSubscriptions = null;
        List<IWidgetMediator> _PageMediators = null;
        /// <summary>
        /// Protected so that derived pages log through the same logger passed to the constructor.
        /// </summary>
        protected ILogger _Log = null;
        #endregion
    }
}
