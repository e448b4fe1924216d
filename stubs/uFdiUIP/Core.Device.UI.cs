// Stand-in for the maker's device model, UI side (namespace uFdiUIP.Core.Device): what a widget asks of the device
// model - the package's device definition, variable and UI configuration (DeviceModel.xml in the package), the
// control factory it names, data items, and reads and writes passed through the communication channel to the device.
namespace uFdiUIP.Core.Device
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Xml;
    using Fdi.DeviceAccess;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Communication;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Data;
    using uFdiUIP.Core.DataAccess;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.Core.Localization;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.Core.Util;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.Communication;
    using uFdiUIP.Service;

    public partial interface IDeviceModel
    {
        ILogger Logger { get; }
        IDPIPackage Package { get; }
        TypeLoader TypeLoader { get; }
        DeviceDefinition DeviceDefinition { get; }
        UIConfiguration UIConfiguration { get; }
        IControlFactory ControlFactory { get; }
        IFeatureManager FeatureManager { get; }
        IFeatureManager FormatterManager { get; }
        IValidatorManager ValidatorManager { get; }
        bool IsObserver { get; }
        List<IWidgetController> WidgetCollection { get; }
        event OnlineStateChangeEventDelegate OnlineStateChangedEvent;
        void AddWidget(IWidgetController widget);
        void RemoveWidget(IWidgetController widget);
        bool IsFeatureSetMatch(string expression);
        IDataItem CreateBindableDataItem(string name, OperationMode mode);
        IDataItem GetOrCreateDataItem(string name, OperationMode mode);
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback callback, AsyncCallback asyncCallback = null, object asyncState = null);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback callback, AsyncCallback asyncCallback = null, object asyncState = null);
        string GetFormattedText(string formatter, object value, string formatString);
        MessageBoxResult ShowMessageBox(string message, string title, MessageButtons buttons, MessageType type, MessageBoxResult defaultResult);
        void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> events, string reason, bool isSuccessful);
        void LaunchPopup(string widgetName);
        void LaunchMethod(string widgetName);

        /// <summary>Raised by LaunchPopup: the view that hosts the widgets shows the popup widget of that name.</summary>
        event Action<string> PopupRequested;

        /// <summary>Raised by LaunchMethod: the view that hosts the widgets runs the method widget of that name.</summary>
        event Action<string> MethodRequested;
    }

    /// <summary>Feature (and formatter) subscriptions of a widget; the stand-in device model has none.</summary>
    public interface IFeatureManager
    {
        string Subscribe(List<string> names);
        void Unsubscribe(string subscriptionId);
    }

    public interface IValidatorManager
    {
        string Subscribe(List<string> names, OperationMode mode);
        void Unsubscribe(string subscriptionId);
    }

    public partial class DeviceModel
    {
        private readonly Dictionary<string, IDataItem> _DataItems = new Dictionary<string, IDataItem>();
        private ILogger _Logger;
        private IControlFactory _ControlFactory;

        public event OnlineStateChangeEventDelegate OnlineStateChangedEvent;

        public event Action<string> PopupRequested;
        public event Action<string> MethodRequested;

        public ILogger Logger
        {
            get
            {
                return _Logger ?? (_Logger = new Logger(ApplicationName,
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Path.Combine(PackageInformation?.Location ?? string.Empty, "logConfig.xml")));
            }
            set { _Logger = value; }
        }

        public TypeLoader TypeLoader { get; private set; }
        public DeviceDefinition DeviceDefinition { get; private set; }
        public UIConfiguration UIConfiguration { get; private set; }
        public IFeatureManager FeatureManager { get { return null; } }
        public IFeatureManager FormatterManager { get { return null; } }
        public IValidatorManager ValidatorManager { get { return null; } }
        public bool IsObserver { get { return false; } }
        public List<IWidgetController> WidgetCollection { get; } = new List<IWidgetController>();

        /// <summary>Features of the device, from the device definition ("features", separated by commas).</summary>
        public HashSet<string> Features { get; } = new HashSet<string>();

        /// <summary>The control factory the device definition names, created and loaded with its control dictionary on first use.</summary>
        public IControlFactory ControlFactory
        {
            get
            {
                if (_ControlFactory == null && DeviceDefinition != null && TypeLoader != null)
                {
                    Type type = TypeLoader.LoadType(DeviceDefinition.ControlFactory);
                    if (type == null)
                    {
                        Logger.Error("DeviceModel::ControlFactory:Control factory type not found: " + DeviceDefinition.ControlFactory);
                        return null;
                    }
                    _ControlFactory = (IControlFactory)Activator.CreateInstance(type, Logger);
                    _ControlFactory.Initialize(Package, DeviceDefinition.ControlDictionary);
                }
                return _ControlFactory;
            }
        }

        /// <summary>Reads DeviceModel.xml of the package: DeviceDefinition, FDAConfiguration and UIConfiguration.</summary>
        partial void LoadConfiguration();

        partial void LoadConfiguration()
        {
            TypeLoader = new TypeLoader(Package, Logger);
            using (Stream stream = Package.GetFileStream("DeviceModel.xml"))
            {
                if (stream == null)
                    return;
                var document = new XmlDocument();
                document.Load(stream);
                foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    object section = ConfigurationReader.Read(element);
                    var variables = FDADeviceConfiguration as FDAConfiguration;
                    if (section is DeviceDefinition)
                    {
                        // The configuration classes of the UI come from the control factory's assembly.
                        DeviceDefinition = (DeviceDefinition)section;
                        string assembly = (DeviceDefinition.ControlFactory ?? string.Empty).Split(',').Skip(1).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(assembly))
                            Assembly.Load(assembly.Trim());
                    }
                    else if (element.LocalName == "FDAConfiguration" && variables != null)
                    {
                        foreach (IConfigurationElement child in ((ConfigurationElement)section).Children)
                        {
                            if (child is VariableDefinition)
                                variables.VariableDefinitions[child.Name] = (VariableDefinition)child;
                            else if (child is EnumerationDefinition)
                                variables.Enumerations[child.Name] = (EnumerationDefinition)child;
                        }
                    }
                    else if (section is UIConfiguration)
                        UIConfiguration = (UIConfiguration)section;
                }
            }
            foreach (string feature in (DeviceDefinition?.Features ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Features.Add(feature.Trim());
        }

        public void AddWidget(IWidgetController widget)
        {
            lock (WidgetCollection)
                if (widget != null && !WidgetCollection.Contains(widget))
                    WidgetCollection.Add(widget);
        }

        public void RemoveWidget(IWidgetController widget)
        {
            lock (WidgetCollection)
                WidgetCollection.Remove(widget);
        }

        /// <summary>Whether the device's features satisfy the expression (names joined by | or &amp;, ! negates).</summary>
        public bool IsFeatureSetMatch(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return true;
            return expression.Split('|').Any(any => any.Split('&').All(term =>
            {
                string name = term.Trim();
                bool negate = name.StartsWith("!");
                return Features.Contains(negate ? name.Substring(1).Trim() : name) != negate;
            }));
        }

        /// <summary>A new data item of the variable: of the class its definition names (Type), else a plain DataItem.</summary>
        public IDataItem CreateBindableDataItem(string name, OperationMode mode)
        {
            VariableDefinition definition = FDADeviceConfiguration.GetVariableDefinition(name);
            if (definition == null)
            {
                Logger.Debug("DeviceModel::CreateBindableDataItem:No variable definition for " + name);
                return null;
            }
            Type type = string.IsNullOrEmpty(definition.Type) ? typeof(DataItem) : TypeLoader?.LoadType(definition.Type);
            if (type == null)
            {
                Logger.Error("DeviceModel::CreateBindableDataItem:Data item type not found: " + definition.Type);
                return null;
            }
            return (IDataItem)Activator.CreateInstance(type, definition, this, ResourceProvider, Logger, mode);
        }

        /// <summary>The device-wide data item of the variable, which keeps its last known value.</summary>
        public IDataItem GetOrCreateDataItem(string name, OperationMode mode)
        {
            lock (_DataItems)
            {
                IDataItem item;
                if (!_DataItems.TryGetValue(name, out item))
                {
                    item = CreateBindableDataItem(name, mode);
                    if (item != null)
                        _DataItems[name] = item;
                }
                return item;
            }
        }

        /// <summary>
        /// Reads on a worker thread: "Local"/"Application" variables from their device-wide data item, all others from the
        /// device (node /ParameterSet/name) through the communication channel; while communication is disabled they are
        /// read as Bad. The callback gets one result per item.
        /// </summary>
        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback callback, AsyncCallback asyncCallback = null, object asyncState = null)
        {
            var operation = new DpiAsyncOperation<DpiList<ReadResult>>(asyncCallback, asyncState);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var results = new DpiList<ReadResult>();
                foreach (ReadSpecifier item in itemsToRead ?? new DpiList<ReadSpecifier>())
                {
                    IDataItem local = IsLocal(item.Name) ? GetOrCreateDataItem(item.Name, context?.OperationMode ?? OperationMode.Online) : null;
                    if (local != null)
                    {
                        results.Add(new ReadResult { Name = item.Name, StatusCode = StatusCode.Ok, Value = DataTypes.DataValues.DataValue.GetDataValue(DPIUtility.GetDataType(local.Definition.DataType), local.Value) });
                        continue;
                    }
                    ParameterTransactionResponse response = TransferParameter(item.Name, false, null);
                    var result = new ReadResult { Name = item.Name, StatusCode = response?.ResponseCode == 0 ? StatusCode.Ok : StatusCode.Bad };
                    if (result.StatusCode == StatusCode.Ok)
                        result.Value = FdiDeviceModelService.ToDataValue(response.Value);
                    else
                        result.DiagnosticInfo = Diagnostic(response, item.Name, "read");
                    results.Add(result);
                }
                var ordered = new DpiList<ReadResult>(itemsToRead.Select(i => results.First(r => r.Name == i.Name)));
                try
                {
                    callback?.Invoke(ordered);
                }
                catch (Exception e)
                {
                    Logger.Exception("DeviceModel::Read:The completion callback failed", e);
                }
                operation.Complete(ordered);
            });
            return operation;
        }

        /// <summary>Writes on a worker thread, like Read: local variables into their data item, the others to the device.</summary>
        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback callback, AsyncCallback asyncCallback = null, object asyncState = null)
        {
            var operation = new DpiAsyncOperation<DpiList<WriteResult>>(asyncCallback, asyncState);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var results = new DpiList<WriteResult>();
                foreach (WriteSpecifier item in itemsToWrite ?? new DpiList<WriteSpecifier>())
                {
                    IDataItem local = IsLocal(item.Name) ? GetOrCreateDataItem(item.Name, context?.OperationMode ?? OperationMode.Online) : null;
                    if (local != null)
                    {
                        local.SetValue(item.GetValue());
                        results.Add(new WriteResult(item.Name, StatusCode.Ok, null));
                        continue;
                    }
                    ParameterTransactionResponse response = TransferParameter(item.Name, true, item.GetValue());
                    results.Add(response?.ResponseCode == 0 ? new WriteResult(item.Name, StatusCode.Ok, null)
                        : new WriteResult(item.Name, StatusCode.Bad, Diagnostic(response, item.Name, "written")));
                }
                var ordered = new DpiList<WriteResult>(itemsToWrite.Select(i => results.First(r => r.Name == i.Name)));
                try
                {
                    callback?.Invoke(ordered);
                }
                catch (Exception e)
                {
                    Logger.Exception("DeviceModel::Write:The completion callback failed", e);
                }
                operation.Complete(ordered);
            });
            return operation;
        }

        /// <summary>Reads or writes one device parameter through the communication channel; null while communication is disabled.</summary>
        private ParameterTransactionResponse TransferParameter(string name, bool write, object value)
        {
            IOnlineCommunicationChannel channel = CommunicationChannel;
            if (channel == null)
                return null;
            var request = new ParameterTransactionRequest { Id = Guid.NewGuid().ToString(), NodePath = HartDevice.ParameterPath(name), IsWrite = write, Value = value };
            return channel.EndTransaction(channel.BeginTransaction(request, null, null)) as ParameterTransactionResponse;
        }

        /// <summary>The device's response code as SymbolicId, or why no transaction took place.</summary>
        private static DiagnosticInformation Diagnostic(ParameterTransactionResponse response, string name, string access)
        {
            if (response == null)
                return new DiagnosticInformation("CommunicationDisabled", new LocalizedText(name + " could not be " + access + ": communication is disabled", string.Empty));
            return new DiagnosticInformation(response.ResponseCode.ToString(), new LocalizedText(name + " could not be " + access, string.Empty));
        }

        private bool IsLocal(string name)
        {
            VariableDefinition definition = FDADeviceConfiguration.GetVariableDefinition(name);
            return definition != null && (definition.Source == "Local" || definition.Source == "Application");
        }

        /// <summary>The value as text in the current culture; a format string applies to numbers.</summary>
        public string GetFormattedText(string formatter, object value, string formatString)
        {
            if (value == null)
                return string.Empty;
            var formattable = value as IFormattable;
            return formattable != null && !string.IsNullOrEmpty(formatString) ? formattable.ToString(formatString, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>The host frame shows the message; the frame answers nothing, so the default result is returned.</summary>
        public MessageBoxResult ShowMessageBox(string message, string title, MessageButtons buttons, MessageType type, MessageBoxResult defaultResult)
        {
            FrameUiServices?.ShowMessageBox(string.IsNullOrEmpty(title) ? message : title + ": " + message);
            return defaultResult;
        }

        public void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> events, string reason, bool isSuccessful)
        {
            foreach (ParameterChangeNotification change in (events ?? new DpiList<AuditTrailNotification>()).OfType<ParameterChangeNotification>())
                Logger.Info(string.Format("Audit trail: {0}: {1} changed from '{2}' to '{3}'", reason, change.AfterChange.Name, change.BeforeChange.Value, change.AfterChange.Value));
        }

        public void LaunchPopup(string widgetName)
        {
            PopupRequested?.Invoke(widgetName);
        }

        public void LaunchMethod(string widgetName)
        {
            MethodRequested?.Invoke(widgetName);
        }
    }

    /// <summary>The device definition of the package: the control factory and its control dictionary, the package info.</summary>
    [Serializable]
    public class DeviceDefinition : ConfigurationElement
    {
        [ConfigXMLField("path")]
        public string Path { get; set; }

        [ConfigXMLField("controlFactory")]
        public string ControlFactory { get; set; }

        [ConfigXMLField("controlDictionary")]
        public string ControlDictionary { get; set; }

        [ConfigXMLField("features")]
        public string Features { get; set; }

        public PackageInfoDefinition PacakgeInfo
        {
            get { return Children.OfType<PackageInfoDefinition>().FirstOrDefault(); }
        }
    }

    [Serializable]
    public class PackageInfoDefinition : ConfigurationElement
    {
        [ConfigXMLField("theme")]
        public string Theme { get; set; }

        [ConfigXMLField("icon")]
        public string Icon { get; set; }
    }

    /// <summary>A menu group: the menus of one view.</summary>
    [Serializable]
    public class MenuGroupDefinition : ConfigurationElement
    {
    }

    /// <summary>The UI configuration of the package: menu groups and widget definitions.</summary>
    [Serializable]
    public class UIConfiguration : ConfigurationElement
    {
        public MenuGroupDefinition GetMenuGroupDefinition(string name)
        {
            return Children.OfType<MenuGroupDefinition>().FirstOrDefault(m => m.Name == name);
        }

        public ControlDefinition GetWidgetDefinition(string name)
        {
            return Children.OfType<ControlDefinition>().FirstOrDefault(w => w.Name == name);
        }
    }

    /// <summary>
    /// Reads configuration XML: an element X becomes an instance of the configuration class named XDefinition (from any
    /// loaded assembly), its attributes set the properties marked [ConfigXMLField] (or of the same name), and its child
    /// elements become its children.
    /// </summary>
    public static class ConfigurationReader
    {
        public static ConfigurationElement Read(XmlElement element)
        {
            Type type = FindType(element.LocalName + "Definition") ?? FindType(element.LocalName) ?? typeof(ConfigurationElement);
            var instance = (ConfigurationElement)Activator.CreateInstance(type);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                PropertyInfo property = type.GetProperties().FirstOrDefault(p => p.GetCustomAttributes(typeof(ConfigXMLFieldAttribute), true).Cast<ConfigXMLFieldAttribute>().Any(a => a.Name == attribute.Name))
                    ?? type.GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(instance, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
            }
            foreach (XmlElement childElement in element.ChildNodes.OfType<XmlElement>())
            {
                ((ConfigurationElement)instance).Add((IConfigurationElement)Read(childElement));
            }
            return instance;
        }

        private static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(ConfigurationElement).IsAssignableFrom(t));
        }
    }
}
