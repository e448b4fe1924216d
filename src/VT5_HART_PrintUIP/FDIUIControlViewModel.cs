using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;
using Fdi.Frame;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using uFdiUIP.Core;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;
using uFdiUIP.Service;
using VT5_HART_ImportExportUIP;

namespace VT5_HART_PrintUIP
{
    /// <summary>
    /// View model of FDIUIControl: loads the print configuration, reads the values from the device,
    /// builds the groups of parameters to print, prints them, and keeps the log that Save and Clear
    /// act on.
    /// </summary>
    public class FDIUIControlViewModel : BaseViewModel
    {
        #region Variable
        private IFrame _Frame;
        private SynchronizationContext _UiContext;
        private ObservableCollection<ParameterGroup> _ParameterGroups;
        private int _ProgressValue;
        #endregion

        #region "Properties"
        /// <summary>
        /// The groups shown and printed, each with its parameters as text.
        /// </summary>
        public ObservableCollection<ParameterGroup> ParameterGroups
        {
            get { return _ParameterGroups; }
            set { _ParameterGroups = value; OnPropertyChanged("ParameterGroups"); }
        }

        /// <summary>
        /// Percentage of the device read done.
        /// </summary>
        public int ProgressValue
        {
            get { return _ProgressValue; }
            set { _ProgressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        /// <summary>
        /// Folder the saved logs go to.
        /// </summary>
        public string LogFolder { get; set; }
        #endregion

        public FDIUIControlViewModel(Context context, IFrame frame, AssemblyPackageInformation assemblyInfo, ILogger log, TypeLoader typeLoader, IDeviceAccess deviceAccess, FdiDeviceModel fdiDeviceModel, IDeviceModel deviceModel)
            : base(context, typeLoader, assemblyInfo, log, deviceAccess, fdiDeviceModel, deviceModel)
        {
            _Frame = frame;
            // Collections bound to the view change on the thread that created the view model.
            _UiContext = SynchronizationContext.Current;
            ParameterGroups = new ObservableCollection<ParameterGroup>();
            CommandResponseDictionary = new Dictionary<string, string>();
            LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            HartDataSource = new HartDataSource(deviceModel as IDPIContainer, log, fdiDeviceModel);
            // Offline there is no device to talk to, so no channel is opened.
            if (!IsOffLine)
            {
                HartDataSource._CommunicationChannel = new FdiCommunicationChannel(deviceAccess, log);
            }
        }

        /// <summary>
        /// Runs the button given by the command parameter: Print, Load, Save or Clear.
        /// </summary>
        public override void GeneralCommandFunction(object parameter)
        {
            switch (parameter as string)
            {
                case "Print":
                    PrintDeviceConfiguration();
                    break;
                case "Load":
                    if (!ReadingDeviceValue)
                    {
                        ReadingDeviceValue = true;
                        Task.Run(() => LoadDeviceConfiguration());
                    }
                    break;
                case "Save":
                    SaveLog();
                    break;
                case "Clear":
                    InvokeOnUi(() => ErrorCollection.Clear());
                    break;
            }
        }

        /// <summary>
        /// Loads the configuration, reads its parameters from the device and builds the groups to
        /// print. Failures go to the log.
        /// </summary>
        public void LoadDeviceConfiguration()
        {
            ReadingDeviceValue = true;
            ProgressVisible = true;
            ProgressValue = 0;
            try
            {
                GroupList.Clear();
                GroupItemCollection.Clear();
                CommandResponseDictionary.Clear();
                List<VariableDefinition> definitions = LoadConfiguration();
                if (definitions == null)
                {
                    return;
                }
                HartDataSource.Initialize(FilePath, ItemCollection.CommandSection.Commands, AssemblyInfo, definitions);
                List<ReadResult> results = DownloadParametersFromDevice(definitions, new Progress<ProgressReportModel>(P => ProgressValue = P.PercentageComplete));
                if (results == null)
                {
                    UpdateLoggerInfo("Device values could not be read: no communication with the device");
                    results = new List<ReadResult>();
                }
                ObservableCollection<ParameterGroup> groups = BuildParameterGroups(results);
                InvokeOnUi(() => ParameterGroups = groups);
            }
            catch (Exception ex)
            {
                Log?.Exception("FDIUIControlViewModel::LoadDeviceConfiguration:Failed to load the device configuration", ex);
                string message = string.Format("Failed to load the device configuration from {0}: {1}", FilePath, ex.Message);
                UpdateLoggerInfo(message);
                _Frame?.FrameUi.ShowMessageBox(message);
            }
            finally
            {
                ProgressVisible = false;
                ReadingDeviceValue = false;
            }
        }

        /// <summary>
        /// Writes the log to a new text file in LogFolder.
        /// </summary>
        public void SaveLog()
        {
            string path = Path.Combine(LogFolder, string.Format("VT5_HART_PrintUIP_Log_{0:yyyyMMdd_HHmmss}.txt", DateTime.Now));
            try
            {
                Directory.CreateDirectory(LogFolder);
                File.WriteAllLines(path, ErrorCollection.ToArray());
                Log?.Info("FDIUIControlViewModel::SaveLog:Log saved to " + path);
            }
            catch (Exception ex)
            {
                Log?.Exception("FDIUIControlViewModel::SaveLog:Failed to save the log", ex);
                UpdateLoggerInfo("Failed to save the log: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a time-stamped message to the log shown in the view.
        /// </summary>
        public override void UpdateLoggerInfo(string message)
        {
            Log?.Info("FDIUIControlViewModel::" + message);
            string entry = string.Format("{0:HH:mm:ss} {1}", DateTime.Now, message);
            InvokeOnUi(() => ErrorCollection.Add(entry));
        }

        /// <summary>
        /// Groups whose conditions hold, each with its visible parameters as label and value text.
        /// </summary>
        private ObservableCollection<ParameterGroup> BuildParameterGroups(List<ReadResult> results)
        {
            FillUnitCollection(results);
            ConditionValidator validator = new ConditionValidator();
            foreach (Condition condition in ConditionList ?? new List<Condition>())
            {
                validator.ConditionHandleDictionary[condition.Name] = IsConditionTrue(validator, condition, results);
            }

            ObservableCollection<ParameterGroup> groups = new ObservableCollection<ParameterGroup>();
            foreach (Group group in GroupList)
            {
                if (!IsConditionMet(validator, group.Condition) || !IsConditionMet(validator, group.Items?.Condition))
                {
                    continue;
                }
                ObservableCollection<PrintParameter> printParameters = new ObservableCollection<PrintParameter>();
                foreach (Param param in group.Items?.Params ?? new List<Param>())
                {
                    if ("false".Equals(param.Visible, StringComparison.OrdinalIgnoreCase) || !IsConditionMet(validator, param.Condition))
                    {
                        continue;
                    }
                    VariableDefinition definition = VariableDefinitionCollection.Find(V => V != null && V.Name == param.Name);
                    string unit = string.IsNullOrEmpty(param.Unit) ? definition?.Unit : GetUnitValue(param.Unit);
                    string value = GetValueText(param.Name, results);
                    printParameters.Add(new PrintParameter
                    {
                        Name = string.IsNullOrEmpty(definition?.Label) ? param.Name : definition.Label,
                        Value = string.IsNullOrEmpty(unit) || value == null ? value : value + " " + unit
                    });
                }
                groups.Add(new ParameterGroup { Header = group.Label, Group = group.Label, PrintParameters = printParameters });
            }
            return groups;
        }

        /// <summary>
        /// Each unit a parameter names (a variable holding a unit code) maps to that variable's
        /// value text.
        /// </summary>
        private void FillUnitCollection(List<ReadResult> results)
        {
            UnitCollection.Clear();
            foreach (Param param in GroupList.SelectMany(G => G.Items?.Params ?? new List<Param>()))
            {
                if (!string.IsNullOrEmpty(param.Unit) && !UnitCollection.ContainsKey(param.Unit))
                {
                    string unitText = GetValueText(param.Unit, results);
                    if (unitText != null)
                    {
                        UnitCollection.Add(param.Unit, unitText);
                    }
                }
            }
        }

        /// <summary>
        /// The value read for the name as text: its enumeration or bit enumeration labels where it
        /// has them. A failed read logs its error and gives the error message; a name not read
        /// gives null.
        /// </summary>
        private string GetValueText(string name, List<ReadResult> results)
        {
            ReadResult result = results.Find(R => R != null && R.Name == name);
            if (result == null)
            {
                return null;
            }
            if (result.IsStatusBad() || result.Value == null)
            {
                string message = GetErrorMessage(result);
                UpdateLoggerInfo(string.Format("{0}: {1}", name, message));
                return message;
            }
            object value = result.GetValue();
            List<EnumerationItem> enumItems;
            List<BitEnumerationItem> bitItems;
            if (EnumItemCollection.TryGetValue(name, out enumItems))
            {
                uint number = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                return enumItems.Find(E => E.Value == number)?.Label ?? number.ToString(CultureInfo.InvariantCulture);
            }
            if (BitItemCollection.TryGetValue(name, out bitItems))
            {
                uint bits = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                return string.Join(", ", bitItems.Where(B => (bits & B.Value) != 0).Select(B => B.Label));
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("d", CultureInfo.CurrentCulture);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The message of a failed read: the configured message of the device's response code
        /// where there is one, else the error text the read gave.
        /// </summary>
        private string GetErrorMessage(ReadResult result)
        {
            string messageId;
            string code = result.DiagnosticInfo?.SymbolicId;
            if (code != null && CommandResponseDictionary.TryGetValue(code, out messageId))
            {
                return DeviceModel?.ResourceProvider?.GetString(messageId) ?? messageId;
            }
            return result.DiagnosticInfo?.ErrorText?.Text ?? "Value could not be read";
        }

        /// <summary>
        /// A condition holds when the value read for its parameter compares to its value with its
        /// expression operator (== when it has none).
        /// </summary>
        private bool IsConditionTrue(ConditionValidator validator, Condition condition, List<ReadResult> results)
        {
            ReadResult result = results.Find(R => R != null && R.Name == condition.Parameter);
            if (result == null || result.IsStatusBad())
            {
                return false;
            }
            string comparison = string.IsNullOrEmpty(condition.Expression) ? "==" : condition.Expression;
            string left = Convert.ToString(result.GetValue(), CultureInfo.InvariantCulture);
            string right = condition.Value ?? string.Empty;
            double number;
            bool numeric = double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            string expression = numeric
                ? string.Format("return {0}d {1} {2}d;", left, comparison, right)
                : string.Format("return {0} {1} {2};", Literal(left), comparison, Literal(right));
            return validator.GetExpressionValue(expression) as bool? == true;
        }

        /// <summary>
        /// True when there is no condition, or when the condition expression (condition names
        /// joined by operators, separated by spaces) evaluates to true.
        /// </summary>
        private bool IsConditionMet(ConditionValidator validator, string condition)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return true;
            }
            object result = validator.GetExpressionValue("return " + validator.EvaluateCondition(condition) + ";");
            if (result == null)
            {
                Log?.Error("FDIUIControlViewModel::IsConditionMet:Condition could not be evaluated: " + condition);
            }
            return result as bool? == true;
        }

        private static string Literal(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Prints the groups, one table each, on the printer the user picks.
        /// </summary>
        private void PrintDeviceConfiguration()
        {
            try
            {
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                if (printDialog.ShowDialog() != true)
                {
                    return;
                }
                string title = DeviceModel?.ResourceProvider?.GetString("res_printDeviceconfig");
                FlowDocument document = new FlowDocument { PagePadding = new System.Windows.Thickness(48), ColumnWidth = printDialog.PrintableAreaWidth };
                document.Blocks.Add(new Paragraph(new Run(title)) { FontSize = 18, FontWeight = System.Windows.FontWeights.Bold });
                foreach (ParameterGroup group in ParameterGroups)
                {
                    document.Blocks.Add(new Paragraph(new Run(group.Header)) { FontWeight = System.Windows.FontWeights.Bold });
                    TableRowGroup rows = new TableRowGroup();
                    foreach (PrintParameter printParameter in group.PrintParameters)
                    {
                        TableRow row = new TableRow();
                        row.Cells.Add(new TableCell(new Paragraph(new Run(printParameter.Name))));
                        row.Cells.Add(new TableCell(new Paragraph(new Run(printParameter.Value))));
                        rows.Rows.Add(row);
                    }
                    Table table = new Table();
                    table.Columns.Add(new TableColumn());
                    table.Columns.Add(new TableColumn());
                    table.RowGroups.Add(rows);
                    document.Blocks.Add(table);
                }
                printDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
            }
            catch (Exception ex)
            {
                Log?.Exception("FDIUIControlViewModel::PrintDeviceConfiguration:Failed to print", ex);
                UpdateLoggerInfo("Failed to print the device configuration: " + ex.Message);
            }
        }

        private void InvokeOnUi(Action action)
        {
            if (_UiContext == null || SynchronizationContext.Current == _UiContext)
            {
                action();
            }
            else
            {
                _UiContext.Send(_ => action(), null);
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && HartDataSource != null)
            {
                HartDataSource._CommunicationChannel = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
