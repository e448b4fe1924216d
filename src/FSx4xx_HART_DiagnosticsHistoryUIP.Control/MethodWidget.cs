/*
 * Hosts a WPF wizard that walks the user through a device method as a sequence of pages. The pages
 * sit in a linked list, and each pairs a layout with a page definition from the widget's
 * configuration. Initialize must run before Launch, which fills the list from the default page and
 * loads its head. Next, Back, Finish and Cancel clicks are passed to the current IMethodPage,
 * which calls back into the widget to move along the list. Error, abort and cancel pages can be
 * inserted around the current one. Two shared flags, _IsMethodCancelled and
 * _ProcessingAbortMethods, gate page and button changes while a cancel runs queued abort methods
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using uFdiUIP.Core.UI;
using uFdiUIP.Core;
using uFdiUIP.Core.Log;

using uFdiUIP.DataTypes;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Configuration;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public partial class MethodWidget : WidgetControl, IWizard
    {
        /// <summary>
        /// Caps the widget at 650 by 450, starts with no cancel in progress and creates an empty
        /// abort-method queue. AddAbortMethod and ProcessAbortMethods rely on that dictionary being
        /// non-null until Dispose clears it.
        /// </summary>
        public MethodWidget()
        {
            InitializeComponent();
            MaxWidth = 650;
            MaxHeight = 450;
            _IsMethodCancelled = _ProcessingAbortMethods = false;
            _AbortMethodCollection = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Creates the widget controller
        /// </summary>
        /// <returns></returns>
        protected override IWidgetController CreateController()
        {
            // Returns null when no Device is set, so the widget runs without a controller and the
            // Controller null checks below cover that case. The device's logger is handed to the
            // controller.
            return Device != null ? new MethodWidgetController(Device, Device.Logger) : null;
        }

        /// <summary>
        /// Initializes the controls
        /// </summary>
        public override void Initialize()
        {
            // Base initialization runs first. If Device, its resource provider or Definition is
            // missing, the method stops after logging and leaves _MethodWidgetDefinition null, so
            // a later Launch logs and returns.
            base.Initialize();

            if (Device == null || Device.ResourceProvider == null || Definition == null)
            {
                Logger.Error("MethoWidget::Initialize:Failed to initialize. Device or Definition is Null", LogType.UserLogType);
                return;
            }

            ApplyLabel();
            // Button captions are refreshed through OnLanguageChanged on each language change;
            // Dispose removes this handler.
            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            // Becomes null when Definition is of another type. Launch, both Invoke methods and
            // CreatePageNode read this field, so Initialize has to run before Launch.
            _MethodWidgetDefinition = Definition as MethodWidgetDefinition;
        }

        /// <summary>
        /// Captions come from the resource keys res_Back, res_Cancel, res_Next and res_Finish.
        /// Device and its ResourceProvider must be non-null, which Initialize checks before the
        /// first call.
        /// </summary>
        private void ApplyLabel()
        {
            btnBack.Content = Device.ResourceProvider.GetString("res_Back");
            btnCancel.Content = Device.ResourceProvider.GetString("res_Cancel");
            btnNext.Content = Device.ResourceProvider.GetString("res_Next");
            btnFinish.Content = Device.ResourceProvider.GetString("res_Finish");
        }

        private void OnLanguageChanged(string culture)
        {
            ApplyLabel();
        }

        /// <summary>
        /// Write-only: it toggles only the content area and leaves the four action buttons as they
        /// are.
        /// </summary>
        public bool IsWidgetEnabled
        {
            set
            {
                WidgetPlaceHolder.IsEnabled = value;
            }
        }

        /// <summary>
        /// Launches method widget
        /// </summary>
        public void Launch()
        {
            // Requires Initialize to have set a MethodWidgetDefinition that names a default page;
            // otherwise it asserts in debug builds, logs and does nothing.
            if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.DefaultMethodPage))
            {
                System.Diagnostics.Debug.Assert(false, "MethodWidget::Launch:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty");
                Logger.Error("MethodWidget::Launch:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.UserLogType);
                return;
            }

            // The default page's definition decides the flow. A condition page asks its
            // IMethodPage which page to show next, and any other page is shown directly.
            MethodPageDefinition pageDefinition = GetPageDefinition(_MethodWidgetDefinition.DefaultMethodPage);
            if (pageDefinition == null || Device == null || Device.TypeLoader == null)
            {
                Logger.Error($"MethodWidget::Launch:Failed to Load Method page. Method page definition or device is Null", LogType.UserLogType);
                return;
            }

            //Invoke Condition flow
            if (pageDefinition.IsConditionPage)
            {
                InvokeConditionPage(pageDefinition);
            }
            else
            {
                InvokeNonConditionPage(pageDefinition);
            }
        }

        /// <summary>
        /// Creates an instance of the condition page's type, shows the default page with its
        /// buttons locked, then asks the instance for the flow. When GetFlow calls back with a
        /// page, the default page is dropped from the list and the layout is rebuilt from the
        /// returned page. This instance serves only GetFlow, because Load creates its own page
        /// instance for each node.
        /// </summary>
        private void InvokeConditionPage(MethodPageDefinition pageDefinition)
        {
            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.UserLogType);
                return;
            }

            IMethodPage methodPage = null;
            string defaultMethodName = _MethodWidgetDefinition.DefaultMethodPage;
            // Unlike the non-condition path, a type that fails to load stops the launch here, so
            // nothing is shown.
            Type readPageType = Device.TypeLoader.LoadType(pageDefinition.Type);
            if (readPageType == null)
            {
                Logger.Error($"MethodWidget::InvokeConditionPage:Failed to Load Method page for {defaultMethodName}. Unable to load the page type {pageDefinition.Type}", LogType.UserLogType);
                return;
            }

            try
            {
                // The page type needs a constructor that takes the logger. A missing constructor
                // throws and is logged, and a type that is not an IMethodPage yields null.
                methodPage = Activator.CreateInstance(readPageType, Device.Logger) as IMethodPage;
            }
            catch (Exception exp)
            {
                Logger.Exception($"MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {methodPage}", exp, LogType.UserLogType);
                return;
            }

            if (methodPage == null)
            {
                Logger.Error($"MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {methodPage}", LogType.UserLogType);
                return;
            }

            // The controller is attached before GetFlow, so the page has it while it works out the
            // flow.
            methodPage.Controller = Controller;

            //Load DefaultMethod Page Flow layout
            BuildMethodPageLayout(defaultMethodName);

            //Disable Next Button
            //Disable Cancel Button
            SetActionButtonState(MethodPageButtonState.DisableNext);
            // Runs right after DisableNext, which collapses Back and Finish and shows Next
            // disabled. OnlyCancelEnabled then sets only btnCancel.IsEnabled to false, so no
            // action button can be used while the flow is being looked up.
            SetActionButtonState(MethodPageButtonState.OnlyCancelEnabled);

            // Invke the flow
            methodPage.GetFlow(callbackPage =>
            {
                // GetFlow may call back from another thread, so list and view changes are posted
                // to the dispatcher. callbackPage is turned into a page name with ToString.
                // RemovePage disposes the default page only if it is not the current node.
                // BuildMethodPageLayout then loads the new list head and calls Leave on whatever
                // page was current.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                // Remove the Active page
                RemovePage(defaultMethodName);

                // Build PageList based on Callback page
                BuildMethodPageLayout(callbackPage.ToString());
                }));
            });
        }

        /// <summary>
        /// Shows the default page without a flow lookup. If its type cannot be loaded, the layout
        /// is still built. If the type loads but cannot be instantiated as an IMethodPage, the
        /// method logs and returns without building anything.
        /// </summary>
        private void InvokeNonConditionPage(MethodPageDefinition pageDefinition)
        {
            IMethodPage methodPage = null;
            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeNonConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.UserLogType);
                return;
            }

            string methodName = _MethodWidgetDefinition.DefaultMethodPage;
            Type readPageType = Device.TypeLoader.LoadType(pageDefinition.Type);
            if (readPageType == null)
            {
                BuildMethodPageLayout(methodName);
            }
            else
            {
                try
                {
                    methodPage = Activator.CreateInstance(readPageType, Device.Logger) as IMethodPage;
                }
                catch (Exception exp)
                {
                    Logger.Exception($"MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {methodPage}", exp, LogType.UserLogType);
                    return;
                }

                if (methodPage == null)
                {
                    Logger.Error($"MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {methodPage}", LogType.UserLogType);
                    return;
                }

                methodPage.Controller = Controller;

                // Both branches end in the same layout build; the instance created above is not
                // stored in the page list.
                BuildMethodPageLayout(methodName);
            }
        }

        /// <summary>
        /// Looks up a page definition by name in the first child of Definition, which must be a
        /// MethodPagesDefinition; only that first child is searched. It returns null, after an
        /// assert or a log entry, when there are no children, when the first child has another
        /// type, or when no element of that name is a MethodPageDefinition.
        /// </summary>
        private MethodPageDefinition GetPageDefinition(string pageName)
        {
            MethodPageDefinition pageDefinition = null;
            IConfigurationElement configurationElement = Definition.Children.FirstOrDefault();
            if (configurationElement == null)
            {
                System.Diagnostics.Debug.Assert(false, $"MethodWidget::GetPageDefinition:Failed to Get Method page definition for {pageName}. MethodWidget have no childrens");
                return pageDefinition;
            }

            if (!(configurationElement is MethodPagesDefinition))
            {
                Logger.Error($"MethodWidget::GetPageDefinition:Failed to Get Method page definition for {pageName}. Children is not a MethodPagesDefintion", LogType.UserLogType);
                return pageDefinition;
            }

            MethodPagesDefinition methodPagesDefinition = configurationElement as MethodPagesDefinition;
            if (methodPagesDefinition == null)
            {
                Logger.Error($"MethodWidget::GetPageDefinition:Failed to Get Method page definition for {pageName}. Unable to type cast ConfigurationElement to MethodPagesDefintion", LogType.UserLogType);
                return pageDefinition;
            }

            //Get PageLayout Definition from methodPages definition
            pageDefinition = methodPagesDefinition.GetElement(pageName) as MethodPageDefinition;
            if (pageDefinition == null)
            {
                Logger.Error($"MethodWidget::GetPageDefinition:Failed to typecast methodPaths path name as MethodPath definition for {pageName}. Method path definition is Null", LogType.UserLogType);
                return pageDefinition;
            }

            return pageDefinition;
        }

        /// <summary>
        /// Builds the method page layout. Inits the method controller, loads the controls and adds to method controller collection
        /// </summary>
        /// <param name="pageName">method page name</param>
        private void BuildMethodPageLayout(string pageName)
        {
            // Add MethodPage to PageList
            AddMethodPage(pageName);

            //Reset the method Buttons state before load new page.
            SetActionButtonState(MethodPageButtonState.Default);

            //Initialize the Method controls
            if (Controller != null)
            {
                // Controller.Initialize runs after the pages are queued and the buttons reset, but
                // before Load creates the first page view with this controller.
                Controller.Initialize();
            }

            //Load the first page
            if (_PageList.Count > 0)
            {
                // Loads the list head, which is not always pageName. Example: for page B whose
                // PreviousPage is A, AddMethodPage gives [A, B], so A is shown first. Nothing is
                // loaded when every node creation failed and the list is still empty.
                Load(_PageList.First);
            }
        }
        #region Page List Handlers

        /// <summary>
        /// List of Pages
        /// </summary>
        private LinkedList<PageNode> _PageList = new LinkedList<PageNode>();

        /// <summary>
        /// Current Page Node of the Page list
        /// </summary>
        private LinkedListNode<PageNode> _CurrentPage = null;

        /// <summary>
        /// Node of the page loaded by LoadLastPage, the page marked IsLast; Dispose clears it.
        /// </summary>
        private LinkedListNode<PageNode> _MethodCompletePage = null;

        /// <summary>
        /// Pagelist create page node
        /// </summary>
        /// <param name="pageName">Page Name</param>
        /// <returns></returns>
        private PageNode CreatePageNode(string pageName)
        {
            // A node needs both a layout of this name in the widget's View and a page definition
            // of the same name from GetPageDefinition. If either is missing, the error is logged
            // and null is returned, and callers then skip the add. The new node holds no page
            // instance or view yet; Load fills those in.
            PageNode newNode = null;

            MethodPageLayoutDefinition pageDefinition = _MethodWidgetDefinition.View.GetElement(pageName) as MethodPageLayoutDefinition;
            if (pageDefinition == null)
            {
                Logger.Error($"MethodWidget::CreatePageNode:Failed to create page node for {pageName}. Method page layout definition is null", LogType.UserLogType);
                return newNode;
            }

            //Get page definition
            MethodPageDefinition methodPageDefinition = GetPageDefinition(pageName);
            if (methodPageDefinition == null)
            {
                Logger.Error($"MethodWidget::CreatePageNode:Failed to create page node for {pageName}. Method page definition is null", LogType.UserLogType);
                return newNode;
            }

            newNode = new PageNode { PageLayoutDefinition = pageDefinition, PageDefinition = methodPageDefinition };
            return newNode;
        }

        /// <summary>
        /// Removes the page from the PageList
        /// </summary>
        /// <param name="pageName"></param>
        public void RemovePage(string pageName)
        {

            // A name that is not in the list is logged and ignored.
            PageNode pageNode = GetPageNode(pageName);
            if (pageNode == null)
            {
                Logger.Error($"MethodWidget::RemovePage:Failed to remove page node for {pageName}. Page Node is null", LogType.UserLogType);
                return;
            }

            // The current page's node is only unlinked, not disposed, since its view is what the
            // placeholder shows; _CurrentPage must be non-null here. Any other page is disposed
            // before it is removed.
            if (pageNode != _CurrentPage.Value)
            {
                pageNode.Dispose();
            }

            // LinkedList.Remove by value unlinks the first node that holds this PageNode.
            _PageList.Remove(pageNode);

        }

        /// <summary>
        /// Removes all the pages from the PageList
        /// </summary>
        public void RemoveAllPages()
        {
            if (_PageList != null)
            {
                // Iterates a copy made by ToList, so nodes can be removed from _PageList during
                // the loop. Every page except the current one is disposed and removed, and the
                // current page stays in the list. A page appended afterwards therefore follows the
                // current one.
                _PageList.ToList().ForEach(P =>
                {
                    if (P != null && P != _CurrentPage.Value)
                    {
                        P.Dispose();
                        _PageList.Remove(P);
                    }
                });
            }
            // remove all methodPage from controller
            if (Controller != null)
            {
                // The controller's control dictionary is cleared too, whether or not any pages
                // were removed.
                Controller.ClearControlDictionary();
            }
        }

        /// <summary>
        /// Get the Node of the pagename
        /// </summary>
        /// <param name="pageName"> Node's Pagename</param>
        /// <returns></returns>
        private LinkedListNode<PageNode> GetNode(string pageName)
        {
            // Searches linearly from the head, comparing layout names. It returns the first
            // matching node, or null when the name is absent or the list is empty.
            LinkedListNode<PageNode> page = _PageList.First;
            while (page != null)
            {
                if (page.Value.PageLayoutDefinition.Name == pageName)
                {
                    break;
                }
                page = page.Next;
            }
            return page;
        }

        /// <summary>
        /// Returns the PageNode stored in the first node of that name; when there is none, it logs
        /// and returns null.
        /// </summary>
        public PageNode GetPageNode(string pageName)
        {
            PageNode pageNode = null;

            LinkedListNode<PageNode> node = GetNode(pageName);
            if (node == null)
            {
                Logger.Error($"MethodWidget :: GetPageNode : Failed to get node for {pageName}. Node is null", LogType.UserLogType);
                return pageNode;
            }

            pageNode = node.Value;
            return pageNode;
        }

        /// <summary>
        /// Handles the add method page. Creates the node and add it to the Linkedlist depending on the page setting.
        /// </summary>
        /// <param name="pageName">page name</param>
        public void AddMethodPage(string pageName)
        {
            // Once a cancel has started, page additions are ignored unless abort methods are being
            // processed. The same guard appears in AddPageAfter, AddPageBefore,
            // SetActionButtonState and the Next and Back handlers.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            var methodPageDefinition = GetPageDefinition(pageName);
            if (methodPageDefinition == null)
            {
                Logger.Error($"MethodWidget :: AddMethodPage : Failed to get method page for {pageName}. Method page definition is Null", LogType.UserLogType);
                return;
            }

            // The named page goes to the end, its PreviousPage to the front and its NextPage to
            // the end. Example: into an empty list, page B with PreviousPage A and NextPage C
            // gives [B], then [A, B], then [A, B, C]. A name already present is moved by AddFirst
            // and AddLast rather than listed twice.
            AddLast(methodPageDefinition.Name);

            if (!string.IsNullOrEmpty(methodPageDefinition.PreviousPage))
            {
                AddFirst(methodPageDefinition.PreviousPage);
            }

            if (!string.IsNullOrEmpty(methodPageDefinition.NextPage))
            {
                AddLast(methodPageDefinition.NextPage);
            }
        }

        /// <summary>
        /// Add Page node to the FirstNode of HTMLList
        /// </summary>
        /// <param name="pageName">NodeName</param>
        public void AddFirst(string pageName)
        {
            // Create pageNode
            PageNode newNode = GetNode(pageName)?.Value ?? CreatePageNode(pageName);
            if (newNode == null)
            {
                Logger.Error($"MethodWidget::AddFirst:Failed to create page node for {pageName}. Page Node is null", LogType.UserLogType);
                return;
            }

            // An existing node of this name keeps its PageNode, so its page instance and view
            // survive. The old link is removed and the same value is linked again at the head,
            // which leaves one entry for the name.
            PageNode existingNode = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (existingNode != null)
            {
                _PageList.Remove(existingNode);
            }

            _PageList.AddFirst(newNode); // add the pagenode to the first in the pageList
            // Adding at the head resets the buttons to Default, which collapses Back and enables
            // Next and Cancel.
            SetActionButtonState(MethodPageButtonState.Default);
        }

        /// <summary>
        /// Add Page node to the list in the Last
        /// </summary>
        /// <param name="pageName">NodeName</param>
        public void AddLast(string pageName)
        {
            // Always builds a fresh node. A page moved to the end therefore loses its page
            // instance and view, and both are created again when the page is next loaded. The old
            // entry of that name is unlinked.
            PageNode newNode = CreatePageNode(pageName);
            if (newNode == null)
            {
                Logger.Error($"MethodWidget::AddLast:Failed to create page node for {pageName}. Page Node is null", LogType.UserLogType);
                return;
            }

            PageNode existingNode = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (existingNode != null)
            {
                _PageList.Remove(existingNode);
            }

            _PageList.AddLast(newNode);
        }

        /// <summary>
        /// Add Page node in the list adter the current Page node
        /// </summary>
        /// <param name="pageName"></param>
        public void AddAfter(string pageName)
        {
                // A page already in the list is linked again; any other page is created.
                PageNode pageNode = GetNode(pageName)?.Value ?? CreatePageNode(pageName);
                // Needs a current page: before the first Load, or when no node can be built,
                // nothing is inserted.
                if (_CurrentPage != null && pageNode != null)
                {
                    _PageList.AddAfter(_CurrentPage, pageNode);
                }
        }

        /// <summary>
        /// Add the page node after the specific page node with the page name
        /// </summary>
        /// <param name="afterPage">Page after the page needs to add</param>
        /// <param name="pageName">page to add after</param>
        public void AddPageAfter(string afterPage, string pageName)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            // The anchor page must already be in the list; a missing anchor is logged and nothing
            // changes.
            LinkedListNode<PageNode> position = GetNode(afterPage);
            if (position == null)
            {
                Logger.Error($"MethodWidget :: AddPageAfter : Failed to get node after {afterPage} for page {pageName}. position is null", LogType.UserLogType);
                return;
            }

            // A node is built even when the page already exists. If building fails the call stops,
            // so the page must have both a layout and a definition.
            PageNode newNode = CreatePageNode(pageName);
            if (newNode == null)
            {
                Logger.Error($"MethodWidget :: AddPageAfter : Failed to create page node after {afterPage} for page {pageName}. position is null", LogType.UserLogType);
                return;
            }

            // A page already in the list stays where it is and only gets its next and previous
            // pages placed around it. A new page is first linked right after the anchor. Example:
            // list [X] with anchor X and new page E whose NextPage is F gives [X, E], then [X, E,
            // F].
            PageNode existingNode = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (existingNode != null)
            {
                AddNextPreviousPage(existingNode);
            }
            else
            {
                _PageList.AddAfter(position, newNode);
                AddNextPreviousPage(newNode);
            }
        }

        /// <summary>
        /// Add Page node in the list before the current Page node
        /// </summary>
        /// <param name="pageName">NodeName</param>
        public void AddBefore(string pageName)
        {
            // Mirror of AddAfter: the page is linked just before the current node, reusing an
            // existing PageNode of that name, and nothing happens without a current page.
            PageNode pageNode = GetNode(pageName)?.Value ?? CreatePageNode(pageName);
            if (_CurrentPage != null && pageNode != null)
            {
                    _PageList.AddBefore(_CurrentPage, pageNode);
                }
        }

        /// <summary>
        /// Add a page before a specific page
        /// </summary>
        /// <param name="beforePage">Add page befor this Page</param>
        /// <param name="pageName">Page to add</param>
        public void AddPageBefore(string beforePage, string pageName)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            // A missing anchor is ignored without logging, unlike AddPageAfter. The new page's own
            // next and previous pages are not added.
            LinkedListNode<PageNode> beforePageNode = GetNode(beforePage);
            if (beforePageNode != null)
            {
                // Add page to the linkedlist; a page not yet in it is created
                PageNode newNode = GetNode(pageName)?.Value ?? CreatePageNode(pageName);
                if (newNode != null)
                {
                    _PageList.AddBefore(beforePageNode, newNode);
                }
            }
        }

        /// <summary>
        /// Creates the next previous page node for the page node and add to the PageList
        /// </summary>
        /// <param name="pageNode">PageNode</param>
        private void AddNextPreviousPage(PageNode pageNode)
        {
            // Finds the page's node by its definition name, and GetNode compares that with layout
            // names, so both names must match. NextPage is linked directly after the node and
            // PreviousPage directly before it, each as a fresh node even if that name is already
            // listed. If the next node cannot be built, the previous page is not added either.
            LinkedListNode<PageNode> newElementPosition = GetNode(pageNode.PageDefinition.Name);
            if (newElementPosition == null)
            {
                Logger.Error($"MethodWidget::AddNextPreviousPage:Failed to get node for page {pageNode.PageDefinition.Name}. position is null", LogType.UserLogType);
                return;
            }
            // Add Nextpage
            if (!string.IsNullOrEmpty(pageNode.PageDefinition.NextPage))
            {
                PageNode nextPageNode = CreatePageNode(pageNode.PageDefinition.NextPage);
                if (nextPageNode == null)
                {
                    Logger.Error($"MethodWidget::AddNextPreviousPage:Failed to create nextpage node {pageNode.PageDefinition.NextPage}. Unable to add nextpage to the PageList", LogType.UserLogType);
                    return;
                }
                _PageList.AddAfter(newElementPosition, nextPageNode);
            }
            // Add previous page
            if (!string.IsNullOrEmpty(pageNode.PageDefinition.PreviousPage))
            {
                PageNode previousPageNode = CreatePageNode(pageNode.PageDefinition.PreviousPage);
                if (previousPageNode == null)
                {
                    Logger.Error($"MethodWidget::AddNextPreviousPage:Failed to create nextpage node {pageNode.PageDefinition.PreviousPage}. Unable to add previous page to the PageList", LogType.UserLogType);
                    return;
                }
                _PageList.AddBefore(newElementPosition, previousPageNode);
            }
        }

        /// <summary>
        /// Loads the PageNode
        /// </summary>
        /// <param name="pageNode">PageNode which needs to be loaded</param>
        private void Load(LinkedListNode<PageNode> pageNode)
        {
            // Shows a list node. The outgoing page gets Leave and the node becomes current. A node
            // without a page instance gets its view from the control factory, plus a new
            // IMethodPage that is wired to this wizard and the controller and then entered. A node
            // that already has a page is re-entered with its existing view.
            if (pageNode == null)
            {
                Logger.Error("MethodWidget :: Load : Failed to load new page. Newpage is null", LogType.UserLogType);
                return;
            }

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.Leave();
            }

            // From here _CurrentPage points at the new node, even if the rest of Load returns
            // early.
            _CurrentPage = pageNode;

            if (pageNode == null || pageNode.Value == null)
            {
                System.Diagnostics.Debug.Assert(false, "MethodWidget::Load:Unable to load the page node, pagenode or PageNode value is null");
                Logger.Error("MethodWidget::Load:Unable to load the page node, pagenode or PageNode value is null", LogType.UserLogType);
                return;
            }



            // Create the view
            if (pageNode.Value.Page == null && Device != null && Device.ControlFactory != null && Controller != null)
            {
                // The view is built from the layout definition with this controller. The page
                // instance comes from the definition's Type, or is a plain MethodPage when no Type
                // is given.
                pageNode.Value.View = Device.ControlFactory.CreateControl(Controller, pageNode.Value.PageLayoutDefinition) as UIElement;

                //Create the page
                if (!string.IsNullOrEmpty(pageNode.Value.PageDefinition.Type))
                {
                    Type methodPageType = Device.TypeLoader.LoadType(pageNode.Value.PageDefinition.Type);
                    try
                    {
                        // The page type must have a constructor taking the logger. On failure the
                        // node keeps its view but no page, and the early return leaves the
                        // placeholder showing the previous view.
                        pageNode.Value.Page = Activator.CreateInstance(methodPageType, Device.Logger) as IMethodPage;
                    }
                    catch (Exception exp)
                    {
                        Logger.Exception($"MethodWidget::Load: Failed to create Page Type instance for the type {methodPageType}", exp, LogType.UserLogType);
                        return;
                    }

                    if (pageNode.Value.Page == null)
                    {
                        Logger.Error($"MethodWidget::Load: Failed to create Page Type instance for the type {methodPageType}",
                        LogType.UserLogType);
                        return;
                    }
                }
                else
                {
                    pageNode.Value.Page = new MethodPage(Device.Logger);
                }

                pageNode.Value.Page.Wizard = this;
                pageNode.Value.Page.Controller = Controller;
                pageNode.Value.Page.PageDefinition = pageNode.Value.PageLayoutDefinition;
                // Wizard, Controller and PageDefinition are set before Enter, so the page has them
                // when it starts. The page's PageDefinition receives the layout definition, not
                // the MethodPageDefinition.
                pageNode.Value.Page.Enter();
            }
            else
            {
                pageNode.Value.Page.ReEnter();
            }

            // Set the buttons state
            if (pageNode.Value.PageDefinition.IsLast)
            {
                // Only a last page changes the buttons here. Other pages keep whatever state was
                // set before, such as Default from BuildMethodPageLayout or a state set through
                // SetActionButtonState.
                SetActionButtonState(MethodPageButtonState.OnlyFinishEnabled);
            }

            // Show the page view
            WidgetPlaceHolder.Content = pageNode.Value.View;
        }

        /// <summary>
        /// Loads the last page from the PageList
        /// </summary>
        private void LoadLastPage()
        {
            // Picks the first page in the list whose definition is marked IsLast, which need not
            // be the page most recently added. It is remembered in _MethodCompletePage and loaded.
            // A list with no such page only trips a debug assert.
            PageNode lastPageNode = _PageList.Where(p => p.PageDefinition.IsLast).FirstOrDefault();
            if (lastPageNode != null)
            {
                _MethodCompletePage = _PageList.Find(lastPageNode);
                Load(_MethodCompletePage);
            }
            else
            {
                System.Diagnostics.Debug.Assert(false, "MethodWidget::LoadLastPage:PageList doesn't have a last page node.");
            }
        }

        #endregion

        #region Buttons Handlers

        /// <summary>
        /// Sets the visibility and enabled state of the action buttons
        /// </summary>
        /// <param name="state"> change button state</param>
        public void SetActionButtonState(MethodPageButtonState state)
        {
            // While a cancel is in progress outside abort processing, button changes are dropped.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            // Calls from other threads are re-posted to the dispatcher and return at once, so the
            // change lands later.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SetActionButtonState(state);
                    }));
                return;
            }

            switch (state)
            {
                // Default and DisableNext differ only in whether Next is enabled; both collapse
                // Back and Finish.
                case MethodPageButtonState.Default:
                    // Back Button Invisible. Hide the Back btn For the first page
                    btnBack.Visibility = System.Windows.Visibility.Collapsed;

                    //Next button visible and Enable by Default
                    btnNext.Visibility = System.Windows.Visibility.Visible;
                    btnNext.IsEnabled = true;

                    btnFinish.Visibility = System.Windows.Visibility.Collapsed;

                    //Cancel Button Visibility is Visible and Enable by default
                    btnCancel.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    break;

                case MethodPageButtonState.DisableNext:
                    // Back Button Invisible. Hide the Back btn For the first page
                    btnBack.Visibility = System.Windows.Visibility.Collapsed;

                    //Next button visible and Disable
                    btnNext.Visibility = System.Windows.Visibility.Visible;
                    btnNext.IsEnabled = false;

                    //Firish Button collapsed
                    btnFinish.Visibility = System.Windows.Visibility.Collapsed;

                    //Cancel button visible and enable
                    btnCancel.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.IsEnabled = true;

                    break;
                // This is the only state that shows Back.
                case MethodPageButtonState.EnableNext:
                    //back Button visible and enable
                    btnBack.IsEnabled = true;
                    btnBack.Visibility = System.Windows.Visibility.Visible;

                    //Next button Visible and Enable
                    btnNext.Visibility = System.Windows.Visibility.Visible;
                    btnNext.IsEnabled = true;

                    //Finish button Collapsed
                    btnFinish.Visibility = System.Windows.Visibility.Collapsed;

                    //cancel button visible and enable
                    btnCancel.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    break;
                // On a last page Cancel stays visible but disabled, so Finish is the one way out.
                case MethodPageButtonState.OnlyFinishEnabled:
                    //Back button collapsed
                    btnBack.Visibility = System.Windows.Visibility.Collapsed;

                    //Next button collapsed
                    btnNext.Visibility = System.Windows.Visibility.Collapsed;

                    //Finish Button Visible
                    btnFinish.Visibility = System.Windows.Visibility.Visible;
                    btnFinish.IsEnabled = true;

                    //Cancel button visible and disable
                    btnCancel.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.IsEnabled = false;
                    break;
                // Changes only Cancel's enabled flag and leaves every button's visibility as it
                // was.
                case MethodPageButtonState.OnlyCancelEnabled:
                    btnCancel.IsEnabled = false;
                    break;
                // Finish stays visible but disabled, while Back and Next are collapsed.
                case MethodPageButtonState.DisableAllButtons:
                    btnBack.Visibility = System.Windows.Visibility.Collapsed;
                    btnNext.Visibility = System.Windows.Visibility.Collapsed;
                    btnFinish.Visibility = System.Windows.Visibility.Visible;
                    btnFinish.IsEnabled = false;
                    btnCancel.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Chooses between the abort page and the error page after a read. A null list, or one with
        /// no bad or warning item, goes to the abort page. Otherwise the error page is placed after
        /// the current page and resultCallback runs. The ErrorMessage label then gets the custom
        /// message or, when that is empty, the message found in the results.
        /// </summary>
        public void LoadAbortOrErrorPageAfterReadFail(DpiList<ReadResult> readResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            if (readResponse == null)
            {
                Logger.Error($"MethodWidget :: LoadErrorWarningPage : read response is null", LogType.UserLogType);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            // Find returns the first item with a bad or warning status; it is used only to choose
            // the branch.
            var readStatusBad = readResponse.Find(I => I.IsStatusBad() || I.IsStatusWarning());
            if (readStatusBad == null)
            {
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            string errorMsg = string.Empty;
            // The message comes from the first bad or warning item with non-empty error text,
            // translated as a resource key when a resource provider exists. Example: A is good
            // with text t, B is bad with empty text, C is a warning with text k. A fails the
            // status test, B is skipped for its empty text, and C gives GetString(k). When every
            // bad item lacks text, errorMsg stays empty.
            foreach (var response in readResponse)
            {
                if (response == null || response.DiagnosticInfo == null || response.DiagnosticInfo.ErrorText == null)
                {
                    Logger.Debug("MethodWidget::LoadErrorWarningPage:Item result is null.");
                    continue;
                }

                if (string.IsNullOrEmpty(response.DiagnosticInfo.ErrorText.Text))
                {
                    Logger.Debug($"MethodWidget :: LoadErrorWarningPage : {response.Name} status message is empty.");
                    continue;
                }

                if (response.IsStatusBad() || response.IsStatusWarning())
                {
                    if (Device == null || Device.ResourceProvider == null)
                    {
                        errorMsg = response.DiagnosticInfo.ErrorText.Text;
                        Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.");
                    }
                    else
                    {
                        errorMsg = Device.ResourceProvider.GetString(response.DiagnosticInfo.ErrorText.Text);
                    }
                    break;
                }
            }

            // _CurrentPage must be set. The error page goes right after it, so loading
            // _CurrentPage.Next, as LoadNextCallbackHandler does, shows it.
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            // The label is looked up after resultCallback returns, because Load creates page views
            // with this controller through the control factory. An empty errorMsg still overwrites
            // the label when no custom message is given.
            var control = Controller.GetControl("ErrorMessage");
            if (control != null)
            {
                if (control is StaticTextBlock textcontrol)
                {
                    if (string.IsNullOrEmpty(customErrorMsg))
                    {
                        textcontrol.SetLabelText(errorMsg);
                    }
                    else
                    {
                        textcontrol.SetLabelText(customErrorMsg);
                    }
                }
            }
            else
            {
                Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterReadFail : failed to load control.", LogType.UserLogType);
            }
        }

        /// <summary>
        /// Follows the same steps as the read variant, applied to write results.
        /// </summary>
        public void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResponse, string customErrorMsg,  string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            if (writeResponse == null)
            {
                Logger.Error($"MethodWidget :: LoadErrorWarningPage : read response is null", LogType.UserLogType);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            var writeStatusBad = writeResponse.Find(I => I.IsStatusBad() || I.IsStatusWarning());
            if (writeStatusBad == null)
            {
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            string errorMsg = string.Empty;
            // Picks the message the same way as the read variant: the first bad or warning item
            // with non-empty text wins.
            foreach (var response in writeResponse)
            {
                if (response == null || response.DiagnosticInfo == null || response.DiagnosticInfo.ErrorText == null)
                {
                    Logger.Debug("MethodWidget :: LoadErrorWarningPage : Item result is null.");
                    continue;
                }

                if (string.IsNullOrEmpty(response.DiagnosticInfo.ErrorText.Text))
                {
                    Logger.Debug($"MethodWidget :: LoadErrorWarningPage : {response.Name} status message is empty.");
                    continue;
                }

                if (response.IsStatusBad() || response.IsStatusWarning())
                {
                    if (Device == null || Device.ResourceProvider == null)
                    {
                        errorMsg = response.DiagnosticInfo.ErrorText.Text;
                        Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.");
                    }
                    else
                    {
                        errorMsg = Device.ResourceProvider.GetString(response.DiagnosticInfo.ErrorText.Text);
                    }
                    break;
                }
            }

            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            var control = Controller.GetControl("ErrorMessage");
            if (control != null)
            {
                if (control is StaticTextBlock textcontrol)
                {
                    if (string.IsNullOrEmpty(customErrorMsg))
                    {
                        textcontrol.SetLabelText(errorMsg);
                    }
                    else
                    {
                        textcontrol.SetLabelText(customErrorMsg);
                    }
                }
            }
            else
            {
                Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterWriteFail : failed to load control.", LogType.UserLogType);
            }
        }

        /// <summary>
        /// Places errorPage after the current page, runs resultCallback, then sets the ErrorMessage
        /// label. Unlike the read and write variants, an empty errorMsg leaves the label's text
        /// unchanged.
        /// </summary>
        public void LoadErrorPage(string errorMsg, string errorPage, LoadNextCallback resultCallback)
        {
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();

            var control = Controller.GetControl("ErrorMessage");
            if (control != null)
            {
                if (control is StaticTextBlock textcontrol)
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        textcontrol.SetLabelText(errorMsg);
                    }
                }
            }
            else
            {
                Logger.Debug("MethodWidget :: LoadErrorPage : failed to load control.", LogType.UserLogType);
            }
        }

        /// <summary>
        /// Affects Back, Next and the content area only; Finish and Cancel are left alone. Off the
        /// UI thread the call is re-posted to the dispatcher.
        /// </summary>
        public override void SetEnableState(bool state)
        {
            if (this.Dispatcher.CheckAccess())
            {
                btnBack.IsEnabled = btnNext.IsEnabled = WidgetPlaceHolder.IsEnabled = state;
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        SetEnableState(state);
                    }));
            }
        }
        /// <summary>
        /// Keeps only the current page and clears the controller's controls. It then appends
        /// abortPage with its neighbours through AddMethodPage and runs resultCallback. If a cancel
        /// is in progress outside abort processing, AddMethodPage ignores the page but
        /// resultCallback still runs.
        /// </summary>
        public void LoadAbortPage(LoadNextCallback resultCallback, string abortPage)
        {
            RemoveAllPages();
            AddMethodPage(abortPage);
            resultCallback();
        }

        /// <summary>
        /// Invokes when user clicks next button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            // Work is posted to the dispatcher. Next is disabled before OnNext so repeated clicks
            // cannot start a second step while the page is busy, and LoadNextCallbackHandler turns
            // it back on.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
            {
                btnNext.IsEnabled = false;
                //////////////////////////////////////// NextPage Handler//////////////////////////////////////////
                //// - Check if the Next Page is already in the PageList if it is avaialble continue
                //// - if not add the NextPage to the PageList and continue
                //// - if the NextPage is not available Exception case
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                {
                    IMethodPage methodPage = _CurrentPage.Value.Page;
                    methodPage.OnNext(LoadNextCallbackHandler);
                }
            }));
        }

        /// <summary>
        /// Called by the page when it has finished with Next. After re-enabling Next and checking
        /// the cancel guard, it moves to the following node if there is one. Otherwise it adds the
        /// page's NextPage and loads it, and failing both it asserts and logs.
        /// </summary>
        public void LoadNextCallbackHandler()
        {
            // Re-enabled before the cancel check, so a cancelled method still gets Next back.
            // SetActionButtonState may hide it afterwards. The button is set on the UI thread.
            this.Dispatcher.Invoke(new Action(() => btnNext.IsEnabled = true));
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            DispatcherOperation dispatcherOperation =  this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
            {
                if (_CurrentPage != null && _CurrentPage.Next != null)
                {
                    Load(_CurrentPage.Next);
                }
                else if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.NextPage))
                {
                    AddMethodPage(_CurrentPage.Value.PageDefinition.NextPage);
                    Load(_CurrentPage.Next);
                }
                else
                {
                    System.Diagnostics.Debug.Assert(false, "MethodWidget::LoadNextCallbackHandler: NextPage is not defined or PageList doesn't have NextPage");
                    Logger.Error("MethodWidget::LoadNextCallbackHandler: NextPage is not defined or PageList doesn't have NextPage", LogType.UserLogType);
                }

            }));

            // Till Method widget is not loaded new page. prevent user from visible the previous page and controls
            if(dispatcherOperation != null)
            {
                dispatcherOperation.Wait();
            }
        }

        /// <summary>
        /// Invokes when user clicks back button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackClick(object sender, RoutedEventArgs e)
        {
            //////////////////////////////////////// BackView Handler//////////////////////////////////////////
            //// - Check If the page have Previous view define, if so load the defined previous view
            //// - if the previous view is undefined take the PageList's PreviousPage
            //// - if the PreviousPage is undefined exception case
            /////////////////////////////////////////////////////////////////////////////////////////////////
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                // The page gets OnBack before any list change, and it is told even when going back
                // then fails.
                IMethodPage methodPage = _CurrentPage.Value.Page;
                methodPage.OnBack();
            }

            //Add PreviousPage if defined
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.PreviousPage))
            {
                // When the current page names a PreviousPage, that page is re-added together with
                // its own neighbours through AddMethodPage, before the list position is checked.
                AddMethodPage(_CurrentPage.Value.PageDefinition.PreviousPage);
            }

            // Handle the back view
            if (_CurrentPage == null || _CurrentPage.Previous == null)
            {
                System.Diagnostics.Debug.Assert(false, "MethodWidget::BackClick: Previous is not defined or PageList doesn't have Previous");
                Logger.Error("MethodWidget::BackClick: Previous is not defined or PageList doesn't have Previous", LogType.UserLogType);
                return;
            }

            // The cancel guard comes after OnBack and AddMethodPage, so during a cancel the page
            // is still notified but stays on screen.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
            {
                return;
            }

            // Load the LinkedListNode of Current page
            Load(_CurrentPage.Previous);
        }

        /// <summary>
        /// Invokes when user clicks finish button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                IMethodPage methodPage = _CurrentPage.Value.Page;
                methodPage.OnFinish();
            }

            // Subscribers receive the widget and the current page instance after the page's
            // OnFinish has run; _CurrentPage must be set when the event has handlers.
            if (_FinishMethodClicked != null)
            {
                _FinishMethodClicked(this, _CurrentPage.Value.Page);
            }
        }

        /// <summary>
        /// Invokes when user click cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            //To prevent user from clicking Continue buttons
            SetEnableState(false);
            // Disables Back, Next, the content and then Cancel itself, and cancels pending
            // controller requests before the page gets OnCancel. The page calls
            // LoadCancelCallbackHandler when it is done.
            SetActionButtonState(MethodPageButtonState.OnlyCancelEnabled);
            //Canceling all block user request
            if (Controller != null)
            {
                Controller.CancelRequests();
            }

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                IMethodPage methodPage = _CurrentPage.Value.Page;
                methodPage.OnCancel(LoadCancelCallbackHandler);
            }
        }

        /// <summary>
        /// Runs on the UI thread and blocks the caller until it is done. With abort methods queued,
        /// it marks the method cancelled and hands over to ProcessAbortMethods. Otherwise the
        /// cancel page goes after the current page and the IsLast page is loaded.
        /// _IsMethodCancelled is set only after that, so the guarded AddPageAfter and button
        /// changes still run.
        /// </summary>
        public void LoadCancelCallbackHandler()
        {
            DispatcherOperation dispatcherOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
           new Action(() =>
           {
               if (_AbortMethodCollection.Count > 0)
               {
                   _IsMethodCancelled = true;
                   // The completion callback is empty, because ProcessAbortMethods loads the
                   // cancel page itself once the queue drains.
                   ProcessAbortMethods(methodCallback =>
                   {
                       //Nothing to do here
                   });
               }
               else
               {
                   var pageDefinition = GetCancelPageDefinition();
                   if (pageDefinition == null)
                   {
                       Logger.Error($"MethodWidget::LoadCancelCallback:Failed to get cancel page definition from definition, it is not defined for method", LogType.UserLogType);
                       return;
                   }
                   AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, pageDefinition.Name);
                   LoadLastPage();
                   _IsMethodCancelled = true;
               }
           }));

            // To wait till cancel loading didnot happens
            if (dispatcherOperation != null)
            {
                dispatcherOperation.Wait();
            }
        }

        /// <summary>
        /// Uses the same lookup path as GetPageDefinition, but selects the first child
        /// MethodPageDefinition flagged IsCancelPage instead of matching a name. It returns null,
        /// with an assert or log entry, when none is found.
        /// </summary>
        private MethodPageDefinition GetCancelPageDefinition()
        {
            MethodPageDefinition cancelPageDefinition = null;
            IConfigurationElement configurationElement = Definition.Children.FirstOrDefault();
            if (configurationElement == null)
            {
                System.Diagnostics.Debug.Assert(false, "MethodWidget::LoadCancelCallbackHandler:Failed to Get Method page definition for {0}. MethodWidget have no childrens");
                return cancelPageDefinition;
            }

            if (!(configurationElement is MethodPagesDefinition))
            {
                Logger.Error($"MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Children is not a MethodPagesDefintion", LogType.UserLogType);
                return cancelPageDefinition;
            }

            MethodPagesDefinition methodPagesDefinition = configurationElement as MethodPagesDefinition;
            if (methodPagesDefinition == null)
            {
                Logger.Error($"MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Unable to type cast ConfigurationElement to MethodPagesDefintion", LogType.UserLogType);
                return cancelPageDefinition;
            }

            //Get PageDefinition from definition
            cancelPageDefinition = methodPagesDefinition.Children.Where(PD => PD is MethodPageDefinition ? (PD as MethodPageDefinition).IsCancelPage : false).FirstOrDefault()
                 as MethodPageDefinition;
            if (cancelPageDefinition == null)
            {
                System.Diagnostics.Debug.Assert(false, $"MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. CancelPage is not defined for the method");
                Logger.Error($"MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. CancelPage is not defined for the method", LogType.UserLogType);
                return cancelPageDefinition;
            }
            return cancelPageDefinition;
        }


        #endregion

        #region cancel method process handlers

        /// <summary>
        /// Mehod Cancel is initiated
        /// </summary>
        private bool _IsMethodCancelled = false;

        /// <summary>
        /// Process abort methods in background
        /// </summary>
        private bool _ProcessingAbortMethods = false;

        /// <summary>
        /// Dictionary to hold the Abort methods queued
        /// </summary>
        private Dictionary<string, bool> _AbortMethodCollection = null;

        /// <summary>
        /// Latest abort-method instance created by ProcessAbortMethod. Each non-GUI abort replaces
        /// it, and Dispose disposes the one held last.
        /// </summary>
        private object _AbortMethod = null;

        /// <summary>
        /// Adds abort methods to the queue
        /// </summary>
        /// <param name="name">methodName</param>
        /// <param name="hasGUI">has GUI of not</param>
        public void AddAbortMethod(string name, bool hasGUI)
        {
            // Adding an existing name overwrites its hasGUI flag, so each name is queued once.
            // hasGUI true makes ProcessAbortMethod show the abort as a page; false runs it through
            // the configured AbortMethodType.
            if (_AbortMethodCollection.ContainsKey(name))
            {
                _AbortMethodCollection[name] = hasGUI;
            }
            else
            {
                _AbortMethodCollection.Add(name, hasGUI);
            }
        }

        /// <summary>
        /// Removes the sbort method from the queue
        /// </summary>
        /// <param name="name"></param>
        public void RemoveAbortMethod(string name)
        {
            if (_AbortMethodCollection.ContainsKey(name))
            {
                _AbortMethodCollection.Remove(name);
            }
        }

        /// <summary>
        /// Returns the abort method collection
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, bool> GetAbortMethodList()
        {
            // Returns the live dictionary, so changes made by the caller affect the queue
            // directly.
            return _AbortMethodCollection;
        }

        /// <summary>
        /// Process all Abort methods
        /// </summary>
        public void ProcessAbortMethods(AbortMethodCallback callback)
        {
            // The action adds the cancel page after the current page and loads the IsLast page. It
            // runs only after the queue empties with a true result.
            Action action = new Action(() =>
            {
                var pageDefinition = GetCancelPageDefinition();
                if (pageDefinition == null)
                {
                    Logger.Error($"MethodWidget::ProcessAbortMethods:Failed to get cancel page definition from definition, it is not defined for method", LogType.UserLogType);
                    return;
                }

                AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, pageDefinition.Name);
                LoadLastPage();
            });

            if (_AbortMethodCollection != null && _AbortMethodCollection.Count > 0)
            {
                // One abort method runs at a time; the next one is started from this one's
                // completion callback.
                var methodName = _AbortMethodCollection.Keys.First();
                var hasGUI = _AbortMethodCollection[methodName];
                ProcessAbortMethod(methodName, hasGUI, result =>
               {
                   if (_AbortMethodCollection != null)
                   {
                       // The finished name is removed before the result is checked. With result
                       // true, the next name is processed recursively; when none remain, both
                       // flags are cleared before the action is posted at background priority, so
                       // its guarded AddPageAfter is not skipped. With result false, as for a GUI
                       // abort, the queue stops here and the flags stay set. callback(true) is
                       // called in every case.
                       _AbortMethodCollection.Remove(methodName);
                   }

                   //Abort methods are not expected to return value
                   if (result)
                   {
                       //process queue of methods
                       if (_AbortMethodCollection.Count > 0)
                       {
                           ProcessAbortMethods(callback);
                       }
                       else
                       {
                           _ProcessingAbortMethods = false;
                           _IsMethodCancelled = false;

                           this.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
                       }
                   }
                   callback(true);
               });
            }
        }

        /// <summary>
        /// Marks abort processing so the cancel guards let page changes through. A GUI abort is
        /// shown as the page of that name, right after the current page, and reports false at once.
        /// Otherwise an instance of AbortMethodType runs on a thread pool thread and reports true
        /// on the UI thread when it completes. The early returns on absent configuration report
        /// nothing.
        /// </summary>
        public void ProcessAbortMethod(string name, bool hasGUI, AbortMethodCallback callback)
        {
            if (!string.IsNullOrEmpty(name))
            {
                _ProcessingAbortMethods = true;
                if (hasGUI)
                {
                    AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, name);
                    Load(_CurrentPage.Next);
                    callback(false);
                    return;
                }

                if (Device == null || Device.TypeLoader == null)
                {
                    Logger.Error($"MethodWidget::ProcessAbortMethods:Failed to process the abort methods, Device or TypeLoader is null", LogType.UserLogType);
                    return;
                }

                if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.AbortMethodType))
                {
                    Logger.Error($"MethodWidget::ProcessAbortMethods:Failed to process the abort methods, MethodWidgetDefinition or AbortMethodType is empty", LogType.UserLogType);
                    return;
                }

                Type abortMethodType = Device.TypeLoader.LoadType(_MethodWidgetDefinition.AbortMethodType);
                if (abortMethodType == null)
                {
                    Logger.Error($"MethodWidget::ProcessAbortMethods:Failed to initialize the type {_MethodWidgetDefinition.AbortMethodType}",
                        LogType.UserLogType);
                    return;
                }

                // The abort type needs a constructor that takes the controller and the logger; the
                // instance is kept in _AbortMethod for disposal.
                _AbortMethod = Activator.CreateInstance(abortMethodType, Controller, Logger);
                if (_AbortMethod == null)
                {
                    Logger.Error($"MethodWidget::ProcessAbortMethods:Failed to create instance of DTMAbortMethods", LogType.UserLogType);
                    return;
                }

                if (_AbortMethod is AbortMethod)
                {
                    // ExecuteAbortMethod runs off the UI thread, so its result handler re-posts to
                    // the dispatcher before calling back, keeping queue processing and page
                    // handling on the UI thread.
                    ThreadPool.QueueUserWorkItem((state) =>
                    {
                        (_AbortMethod as AbortMethod).ExecuteAbortMethod(_AbortMethod, name, result =>
                        {
                            if (_AbortMethodCollection != null)
                            {
                                _AbortMethodCollection.Remove(name);
                            }

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        callback(true);
                                    }));
                        });
                    });
                }
            }
        }

        #endregion

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Click handlers are detached first. Then every page is disposed and the list is
                // cleared and set to null. Finally the language handler, the abort instance, the
                // queue and the controller's registration with the device are released.
                if (btnBack != null)
                {
                    btnBack.Click -= BackClick;
                }
                if (btnCancel != null)
                {
                    btnCancel.Click -= OnCancelClick;
                }
                if (btnFinish != null)
                {
                    btnFinish.Click -= FinishClick;
                }
                if (btnNext != null)
                {
                    btnNext.Click -= OnNextClick;
                }

                if (_PageList != null)
                {
                    foreach (var page in _PageList)
                    {
                        if (page != null)
                        {
                            page.Dispose();
                        }
                    }
                    _PageList.Clear();
                    _PageList = null;
                }

                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                //Dispose Abort Method
                if (_AbortMethod != null && _AbortMethod is AbortMethod)
                {
                    (_AbortMethod as AbortMethod).Dispose();
                    _AbortMethod = null;
                }

                //Clear the collections
                if (_AbortMethodCollection != null) { _AbortMethodCollection.Clear(); _AbortMethodCollection = null; }

                //Remove the method controller from device 
                if (Controller != null) { Device.RemoveWidget(Controller); }

                // Clearing the placeholder detaches the current page's view from the widget.
                WidgetPlaceHolder.Content = null;

                if (_CurrentPage != null)
                {
                    _CurrentPage = null;
                }

                if (_MethodCompletePage != null)
                {
                    _MethodCompletePage = null;
                }

                if (_MethodWidgetDefinition != null)
                {
                    _MethodWidgetDefinition = null;
                }
            }

            // base.Dispose runs whether or not isDisposable is true, after the widget's own
            // cleanup.
            base.Dispose(isDisposable);
        }

        /// <summary>
        /// Raised by FinishClick with the widget and the current page instance; subscribers are
        /// kept in _FinishMethodClicked.
        /// </summary>
        public event OverlayFinishMethodEventHandler FinishMethodClicked
        {
            add
            {
                _FinishMethodClicked += value;
            }
            remove
            {
                _FinishMethodClicked -= value;
            }
        }
        private OverlayFinishMethodEventHandler _FinishMethodClicked = null;

        /// <summary>
        /// Method widget definition configuration associated with this method
        /// </summary>
        private MethodWidgetDefinition _MethodWidgetDefinition = null;

        public void NavigateBack()
        {
        }
    }
}
