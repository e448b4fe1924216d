/*
 * Loads a print configuration from an XML file beside the assembly, turns its grouped parameters
 * into device read specifiers and variable definitions, and reads those parameter values from a
 * HART device. The constructor stores the injected services and creates the collections, then does
 * one blocking online read of the transmitter type before it returns. LoadConfiguration has to run
 * before DownloadParametersFromDevice, because the definitions it returns are the input for the
 * download. It also fills the lookup tables for parameter lengths, enumerations, bit enumerations,
 * group labels and error messages. Subclasses add command handling and logging by overriding the
 * two empty virtual methods.
 */
using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;
using VT5_HART_ImportExportUIP;
using Command = VT5_HART_ImportExportUIP.Command;
using Print = VT5_HART_ImportExportUIP.ImportExport;
namespace VT5_HART_PrintUIP
{
    public class BaseViewModel : Base
    {
        #region Variable
        public ILogger Log;
        public Context Context;
        public string FilePath;
        public TypeLoader TypeLoader;
        public IDeviceAccess DeviceAccess;
        public FdiDeviceModel FdiDeviceModel;
        public HartDataSource HartDataSource;
        /// <summary>
        /// Replaced by the condition list of each loaded configuration.
        /// </summary>
        public List<Condition> ConditionList;
        public AssemblyPackageInformation AssemblyInfo;
        /// <summary>
        /// Holds the results of the latest DownloadParametersFromDevice call and starts empty.
        /// </summary>
        public List<ReadResult> ReadResultList;
        /// <summary>
        /// Maps each configured parameter to the localized label of its group.
        /// GetParameterDetailGroupWise fills it.
        /// </summary>
        private Dictionary<Param, string> _GroupItemCollection;
        private Print _ItemCollection;
        private bool _ReadingDeviceValue;
        private bool _ProgressVisible;
        private Dictionary<string, List<EnumerationItem>> _EnumItemCollection;
        private Dictionary<string, List<BitEnumerationItem>> _BitItemCollection;
        private List<VariableDefinition> _VariableDefinitionCollection;
        /// <summary>
        /// Maps a parameter name to its configured length. Only lengths above zero are recorded,
        /// and the table is passed to CreateVariableDefinition.
        /// </summary>
        private Dictionary<string, int> _DictionaryParameterLength;
        private ObservableCollection<string> _ErrorCollection;
        /// <summary>
        /// Maps an error code to a message ID, gathered from the command statuses in
        /// LoadConfiguration.
        /// </summary>
        private Dictionary<string, string> _CommandResponseDictionary;
        private List<Group> _GroupList;
        private bool _IsOffLine = false;
        private Dictionary<string, string> _UnitCollection;
        #endregion

        #region "Properties"
        /// <summary>
        /// Each property setter in this region raises PropertyChanged with its own name, even if
        /// the value is unchanged. Adding to or clearing a collection in place raises nothing.
        /// </summary>
        public Dictionary<Param, string> GroupItemCollection
        {
            get { return _GroupItemCollection; }
            set
            {
                _GroupItemCollection = value;
                OnPropertyChanged("GroupItemCollection");
            }
        }

        public Print ItemCollection
        {
            get { return _ItemCollection; }
            set
            {
                _ItemCollection = value;
                OnPropertyChanged("ItemCollection");
            }
        }
        public bool ReadingDeviceValue
        {
            get { return _ReadingDeviceValue; }
            set
            {
                _ReadingDeviceValue = value;
                OnPropertyChanged("ReadingDeviceValue");
            }
        }

        /// <summary>
        /// VisiblityOfProgressBar
        /// </summary>
        public bool ProgressVisible
        {
            get { return _ProgressVisible; }
            set
            {
                _ProgressVisible = value;
                OnPropertyChanged("ProgressVisible");
            }
        }

        /// <summary>
        /// EnumItemCollection
        /// </summary>
        public Dictionary<string, List<EnumerationItem>> EnumItemCollection
        {
            get { return _EnumItemCollection; }
            set { _EnumItemCollection = value; OnPropertyChanged("EnumItemCollection"); }
        }

        /// <summary>
        /// BitItemCollection
        /// </summary>
        public Dictionary<string, List<BitEnumerationItem>> BitItemCollection
        {
            get { return _BitItemCollection; }
            set { _BitItemCollection = value; OnPropertyChanged("BitItemCollection"); }
        }

        public List<VariableDefinition> VariableDefinitionCollection
        {
            get { return _VariableDefinitionCollection; }
            set { _VariableDefinitionCollection = value; OnPropertyChanged("VariableDefinitionCollection"); }
        }

        /// <summary>
        /// DictionaryParameterLength
        /// </summary>
        public Dictionary<string, int> DictionaryParameterLength
        {
            get { return _DictionaryParameterLength; }
            set { _DictionaryParameterLength = value; OnPropertyChanged("DictionaryParameterLength"); }
        }

        public ObservableCollection<string> ErrorCollection
        {
            get { return _ErrorCollection; }
            set { _ErrorCollection = value; OnPropertyChanged("ErrorCollection"); }
        }

        public bool IsOffLine
        {
            get { return _IsOffLine; }
            set { _IsOffLine = value; OnPropertyChanged("IsOffLine"); }
        }
        public Dictionary<string, string> CommandResponseDictionary
        {
            get { return _CommandResponseDictionary; }
            set
            {
                _CommandResponseDictionary = value;
                OnPropertyChanged("CommandResponseDictionary");
            }
        }

        public List<Group> GroupList
        {
            get { return _GroupList; }
            set { _GroupList = value; OnPropertyChanged("GroupList"); }
        }

        /// <summary>
        /// UnitCollection
        /// </summary>
        public Dictionary<string, string> UnitCollection
        {
            get { return _UnitCollection; }
            set { _UnitCollection = value; OnPropertyChanged("UnitCollection"); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Supplies the ResourceProvider that localizes group labels. Unlike the properties above,
        /// it raises no change notification.
        /// </summary>
        public IDeviceModel DeviceModel { get; set; }

        /// <summary>
        /// GeneralCommand
        /// </summary>
        public DelegateCommand<object> GeneralCommand { get; set; }
        #endregion

        public BaseViewModel(Context context, TypeLoader typeLoader, AssemblyPackageInformation assemblyInfo, ILogger log, IDeviceAccess deviceAccess, FdiDeviceModel fdiDeviceModel, IDeviceModel deviceModel)
        {
            Log = log;
            Context = context;
            TypeLoader = typeLoader;
            AssemblyInfo = assemblyInfo;
            DeviceAccess = deviceAccess;
            ItemCollection = new Print();
            GroupList = new List<Group>();
            FdiDeviceModel = fdiDeviceModel;
            ConditionList = new List<Condition>();
            ReadResultList = new List<ReadResult>();
            GroupItemCollection = new Dictionary<Param, string>();
            DictionaryParameterLength = new Dictionary<string, int>();
            VariableDefinitionCollection = new List<VariableDefinition>();
            UnitCollection = new Dictionary<string, string>();
            GeneralCommand = new DelegateCommand<object>(GeneralCommandFunction);
            EnumItemCollection = new Dictionary<string, List<EnumerationItem>>();
            BitItemCollection = new Dictionary<string, List<BitEnumerationItem>>();
            // The configuration is always PrintConfiguration.xml in the directory of the executing
            // assembly.
            FilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PrintConfiguration.xml";
            DpiList<ReadSpecifier> transmitterTypeSpecifiers = new DpiList<ReadSpecifier>();
            transmitterTypeSpecifiers.Add(new ReadSpecifier("/ParameterSet/PhysicalBlockFEB_transmType"));
            // Reads the transmitter type online and blocks on the wait handle, so construction
            // does not finish until that read ends.
            IAsyncResult asyncResult = fdiDeviceModel.BeginRead(new OperationContext { OperationMode = OperationMode.Online }, transmitterTypeSpecifiers, true, 1000, null, null);
            asyncResult.AsyncWaitHandle.WaitOne();
            fdiDeviceModel.EndRead(asyncResult);
            ErrorCollection = new ObservableCollection<string>();
            // Any context other than Context.Online counts as offline.
            IsOffLine = Context != Context.Online;
            DeviceModel = deviceModel;
        }

        /// <summary>
        /// GeneralCommand calls this method. It does nothing here, so subclasses override it to act
        /// on the command parameter.
        /// </summary>
        public virtual void GeneralCommandFunction(object parameter)
        {

        }

        /// <summary>
        /// Records the group as the value for each parameter. A null group or list is logged and
        /// ignored. Because Dictionary.Add is used, a parameter that is already a key throws
        /// ArgumentException.
        /// </summary>
        public void GetParameterDetailGroupWise(String group, List<Param> parameters)
        {
            if (group == null || parameters == null)
            {
                Log.Error("BaseViewModel :: GetParameterDetailGroupWise : label or item is null");
                return;
            }
            foreach (Param parameter in parameters)
            {
                GroupItemCollection.Add(parameter, group);
            }
        }

        /// <summary>
        /// To download parameter values from device
        /// </summary>
        /// <param name="variableDefinitions"></param>
        /// <param name="progress"></param>
        public List<ReadResult> DownloadParametersFromDevice(List<VariableDefinition> variableDefinitions, IProgress<ProgressReportModel> progress)
        {
            // Builds one read specifier per non-null definition from its name, in list order, and
            // skips null entries.
            DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier>();
            foreach (VariableDefinition definition in variableDefinitions)
            {
                if (definition != null)
                {
                    readSpecifiers.Add(new ReadSpecifier(definition.Name.ToString()));
                }
            }
            // The progress reporter is attached to the data source before Read, so that the read
            // can report ProgressReportModel updates through it.
            HartDataSource.progressModel = progress;
            // The results replace ReadResultList and are also returned.
            ReadResultList = HartDataSource.Read(readSpecifiers);

            return ReadResultList;

        }

        /// <summary>
        /// To load xml configuration file
        /// </summary>
        /// <returns></returns>
        public List<VariableDefinition> LoadConfiguration()
        {
            // Only these four tables are reset here. GroupList, GroupItemCollection and
            // CommandResponseDictionary keep the entries from an earlier load.
            VariableDefinitionCollection.Clear();
            DictionaryParameterLength.Clear();
            EnumItemCollection.Clear();
            BitItemCollection.Clear();
            // Replacing ItemCollection raises its change notification. The deserialized object
            // supplies the groups, conditions and commands used below.
            ItemCollection = Serializer<Print>.Deserialize(FilePath);
            DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier>();

            List<Group> groups = ItemCollection?.GroupItems.Group;
            ConditionList = ItemCollection.Conditions.ConditionList;
            List<Command> commands = ItemCollection.CommandSection.Commands;
            // Collects error codes and message IDs across all commands. When two commands list the
            // same code, the first message ID seen is kept, e.g. code 5 with IDs A and then B maps
            // to A.
            foreach (Command command in commands)
            {
                if (command.CommandStatus.Errors != null)
                {
                    foreach (Error error in command.CommandStatus.Errors)
                    {
                        if (!CommandResponseDictionary.ContainsKey(error.Code))
                        {
                            CommandResponseDictionary.Add(error.Code, error.MessageID);
                        }
                    }
                }
            }

            foreach (var item in groups)
            {
                GroupList.Add(item);
                // The label is replaced by its localized string before it becomes the group value.
                // So GroupItemCollection holds localized labels, and the Group object itself is
                // changed.
                item.Label = DeviceModel.ResourceProvider.GetString(item.Label);

                GetParameterDetailGroupWise(item.Label, item.Items.Params);
                foreach (var param in item.Items.Params)
                {
                    // Each parameter is read by its UID path, e.g. a parameter named Tag gives
                    // /ParameterSet/Tag/UID.
                    ReadSpecifier readSpecifier = new ReadSpecifier("/ParameterSet/" + param.Name + "/UID");

                    readSpecifiers.Add(readSpecifier);
                    // Only positive lengths are kept. For a name that occurs in several groups,
                    // the first length wins.
                    if (param.Length > 0)
                    {
                        if (!DictionaryParameterLength.ContainsKey(param.Name))
                        {
                            DictionaryParameterLength.Add(param.Name, param.Length);
                        }
                    }
                }
            }
            string message = string.Empty;
            // The read specifiers, lengths and enumeration tables go to the device model, which
            // reports a failure as a message through the out parameter.
            var variableDefinitions = FdiDeviceModel.CreateVariableDefinition(readSpecifiers, DictionaryParameterLength, EnumItemCollection, BitItemCollection, out message);
            // A null result with a message is passed to the overridable UpdateLoggerInfo, and the
            // load ends with null.
            if (variableDefinitions == null && !string.IsNullOrEmpty(message))
            {
                UpdateLoggerInfo(message);
                return null;
            }
            foreach (var item in variableDefinitions)
            {
                VariableDefinitionCollection.Add(item);
            }
            // Returns the list held by VariableDefinitionCollection itself, which the next load
            // clears.
            return VariableDefinitionCollection;

        }

        /// <summary>
        /// GetUnitValue
        /// </summary>
        /// <param name="parameterUnit"></param>
        /// <returns></returns>
        public string GetUnitValue(string parameterUnit)
        {
            // Null, empty and the literal unit "constant" map to an empty string without a lookup.
            if (string.IsNullOrEmpty(parameterUnit) || parameterUnit.Equals("constant"))
            {
                return string.Empty;
            }
            // Scans for an exact key match. When nothing matches, FirstOrDefault yields a default
            // pair whose Key is null, and the next check turns that into an empty string.
            var result = _UnitCollection.Where(x => x.Key.Equals(parameterUnit)).FirstOrDefault();

            if (result.Key == null)
            {
                return string.Empty;
            }
            // A matched key with a null value also yields an empty string.
            if (result.Value != null)
                return result.Value;

            return string.Empty;
        }

        /// <summary>
        /// Receives the message from a failed variable-definition creation. It is empty here, so
        /// nothing is logged unless a subclass overrides it.
        /// </summary>
        public virtual void UpdateLoggerInfo(string message)
        {

        }
    }
}
