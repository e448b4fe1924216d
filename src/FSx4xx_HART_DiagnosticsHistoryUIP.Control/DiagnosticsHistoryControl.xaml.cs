/*
 * Reads a device's diagnostics history and shows one grid row for each alarm bit that is set.
 * Initialize loads an XML diagnosis configuration into _htReadHistory, keyed by bit offset, and
 * then starts the first device read. LoadDiagnosticsHistory requests six history bytes plus
 * counters and timestamps for each condition index in one batched read, and stores them in the
 * per-index arrays. UpdateDiagnosisHistory then checks 48 bits, maps each set bit through the
 * configuration to an array slot and resource strings, and rebinds the grid. The set-timestamp and
 * clear buttons write to the device and reload on success, and the buttons stay disabled while a
 * request is pending.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml;

    using uFdiUIP.Core;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.Core.Log;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;
    using uFdiUIP.Service;

    /// <summary>
    /// Interaction logic for DiagnosticsHistoryControl.xaml
    /// </summary>
    public partial class DiagnosticsHistoryControl : DataControl
    {
        DiagnosticsHistoryDefinition DiagnosticsHistorydefinition;
        /// <summary>
        /// Bound to the grid as its ItemsSource. It is created in Initialize and cleared and
        /// refilled in place on every load.
        /// </summary>
        List<DiagHistoryColumnEnum> DiagHistoryList;
        
        /// <summary>
        /// Each of these arrays has one slot per condition index 0..47, matching the loops in
        /// LoadDiagnosticsHistory. They are filled by LoadDiagnosticsHistory and read by
        /// ReadAlarmCounterAndTimeStamp and GetTimeStampAndAlarmDuration. They persist between
        /// loads, so a slot keeps its old value when a read returns null for it.
        /// </summary>
        int[] AlarmCounter = new int[48];

        /// <summary>
        /// The day and millisecond parts of the last alarm's timestamp;
        /// GetTimeStampAndAlarmDuration formats them into _strAlarmTimeStamp.
        /// </summary>
        int[] AlarmTimeDate_day = new int[48];
        double[] AlarmTimeDate_time = new double[48];
        /// <summary>
        /// The accumulated alarm duration, split into whole days and milliseconds; it is formatted
        /// into _strAlarmDuration.
        /// </summary>
        int[] AlarmTimeCounterDay = new int[48];
        int[] AlarmTimeCounterMsec = new int[48];

        /// <summary>
        /// These three fields carry results from ReadAlarmCounterAndTimeStamp back to
        /// UpdateDiagnosisHistory. They hold the current bit's values only until the next call
        /// overwrites them.
        /// </summary>
        string _strAlarmTimeStamp = null;        // Holds AlarmTimestamp data
        string _strAlarmDuration = null;         // Holds AlarmDuration data
        double _dblAlarmCounter = 0;          // Holds AlarmCounter data     

        /// <summary>
        /// Hashtable to hold Diagnosis Datas message bit offset,Index,severity,group type from xml
        /// </summary>
        Hashtable _htReadHistory = new Hashtable();

        /// <summary>
        /// Flag to check whether call is for clear alarm history or not
        /// </summary>
        bool isClearAlarmHistoryCall = false;
        
        //Variables to hold Diagnosis xml elements        
        string strName = null;
        /// <summary>
        /// StoreNodeData overwrites these for each node it parses. strName briefly holds the
        /// ErrorCode text before it takes the Name text.
        /// </summary>
        string strCategory = null;
        string strPossCause = null;
        string strSuggAction = null;
        int intIconIndex = 0;
        int intSeverity = 0;
        int intBitOffset = 0;
        int intSimlnBitoffset = 0;
        string strMoreInfo = null;
        string strNamurObjectname = null;
  

        // Communication channel will be populated by the host
        public static FdiCommunicationChannel CommunicationChannel;

        /// <summary>
        /// Constructor for DiagnosticHistory Control
        /// </summary>
        public DiagnosticsHistoryControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initialization of DiagnosticHistory Control
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // When the definition is missing, the method returns before the list is created and
            // before the configuration is loaded, so no data is ever read.
            if (Definition == null)
            {
                this._Log.Error("DiagnosticsHistory:Initialize:Failed to initialize. Definition is Null", LogType.FileOnly);
                return;
            }

            this.DiagnosticsHistorydefinition = Definition as DiagnosticsHistoryDefinition;

            if (this.DiagnosticsHistorydefinition == null)
            {
                this._Log.Error(string.Format("DiagnosticsHistory:Initialize:Failed to typecast control definition {0} to DiagnosticsHistory Definition. DiagnosticsHistory Definition is Null", Definition), LogType.FileOnly);
                return;
            }
            else
            {
                // The list must exist before LoadConfigFileAndStoreData runs, because that method
                // ends with a device read whose rows are added to this list.
                this.DiagHistoryList = new List<DiagHistoryColumnEnum>();
               
                // Status label and progress bar start hidden, and each operation shows them while
                // it runs.
                lblStatus.Visibility = System.Windows.Visibility.Collapsed;
                pbIndicator.Visibility = System.Windows.Visibility.Collapsed;

                // Fills _htReadHistory and then calls LoadDiagnosticsHistory, so the configuration
                // is in place before any bit is mapped to a row.
                LoadConfigFileAndStoreData();                
            }
        }

        /// <summary>
        /// Click event to write the host timestamp to the device, then calls LoadDiagnosticsHistory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetTimestamp_Click(object sender, RoutedEventArgs e)
        {            
            // A successful write is followed by a reload.
            if ((Controller == null || Controller.Device == null) || (Controller.ResourceProvider == null))
            {
                // Returns before touching the UI, so the button states are left as they were.
                _Log.Error("writeToDevice: Controller value is Null", LogType.FileOnly);
                return;
            }

            // Both buttons are disabled so that no other write or read can start while this write
            // is pending.
            lblStatus.Content = "Setting Timestamp for Diagnostics History Data";
            lblStatus.Visibility = System.Windows.Visibility.Visible;
            pbIndicator.Visibility = System.Windows.Visibility.Visible;
            btnLoadData.IsEnabled = false;
            btnClearDiagHist.IsEnabled = false;

            DpiList<WriteSpecifier> dpiWriteSpecifierList = new DpiList<WriteSpecifier>();

            // Day, month, year and time of day are sent together in one batched write request.
            DataValue hostTimeStampDayValue = new UIntValue(Convert.ToUInt32(DateTime.Now.Day));
            dpiWriteSpecifierList.Add(new WriteSpecifier("hostTimeStamp_day", hostTimeStampDayValue));

            DataValue hostTimeStampMonthValue = new UIntValue(Convert.ToUInt32(DateTime.Now.Month));
            dpiWriteSpecifierList.Add(new WriteSpecifier("hostTimeStamp_month", hostTimeStampMonthValue));

            // The year is written as an offset from 1900.
            DataValue hostTimeStampYearValue = new UIntValue(Convert.ToUInt32(DateTime.Now.Year - 1900));
            dpiWriteSpecifierList.Add(new WriteSpecifier("hostTimeStamp_year", hostTimeStampYearValue));

            // Dividing milliseconds by 0.03125 multiplies them by 32. For example, 1500 ms becomes
            // 48000 units. The cast drops any fraction, and a full day's 86,400,000 ms gives
            // 2,764,800,000, which still fits in a uint.
            DataValue hostTimeStampTimeValue = new UIntValue((uint)(DateTime.Now.TimeOfDay.TotalMilliseconds / 0.03125));
            dpiWriteSpecifierList.Add(new WriteSpecifier("hostTimeStamp_time", hostTimeStampTimeValue));


            // The callback rechecks the controller because the device may have closed while the
            // write was pending.
            Controller.WriteAsync(new OperationContext() { OperationMode = OperationMode.Offline }, dpiWriteSpecifierList, (DpiList<WriteResult> writeResponse) =>
            {
                // Device has been closed
                if (Controller == null || Controller.Device == null) return;

                // When the response is null, a log entry is written, the progress bar is hidden and
                // the buttons are enabled again.
                if (writeResponse == null)
                {
                    // The status label keeps its "Setting Timestamp" text here; only the progress
                    // bar and buttons are reset.
                    _Log.Error("WriteDevice : writeAsync or WriteAsync.ResultCollection is Null.", LogType.FileOnly);
                    pbIndicator.Visibility = System.Windows.Visibility.Hidden;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else if (writeResponse.Count > 0 && writeResponse[0].StatusCode == StatusCode.Bad)
                {
                    // Only the first result's status is examined. An empty result list falls
                    // through to the success branch and triggers a reload.
                    if (writeResponse[0].DiagnosticInfo != null)
                    {
                        // Symbolic ids "7" and "16" get fixed messages. Any other id is shown
                        // together with the device's error text.
                        if (writeResponse[0].DiagnosticInfo.SymbolicId.Equals("7"))
                        {
                            lblStatus.Content = "Error Information: Diagnostics History write fail: Device is in Write Protection Condition";
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (writeResponse[0].DiagnosticInfo.SymbolicId.Equals("16"))
                        {
                            lblStatus.Content = "Error Information: Diagnostics History write fail- Access Restricted \nDevice is locked and doesn't accept changes";
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            lblStatus.Content = string.Format("Error Information: Diagnostics History write fail - Response Code:" + writeResponse[0].DiagnosticInfo.SymbolicId
                                                                        + ", Error Text:" + writeResponse[0].DiagnosticInfo.ErrorText.Text);
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        lblStatus.Content = "Error Information: Diagnostics History write fail ";
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                    }
                    pbIndicator.Visibility = System.Windows.Visibility.Hidden;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else
                {
                    // On success, the reload shows fresh data, and UpdateDiagnosisHistory hides
                    // the status label when it finishes.
                    LoadDiagnosticsHistory();
                }
            });
           
        }

        /// <summary>
        /// Click event to clear diagnosis history data, then calls LoadDiagnosticsHistory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearDiagnosticsHistory_Click(object sender, RoutedEventArgs e)
        {           
            // Uses the same controller check as the timestamp write; if the check fails, nothing
            // is sent and the UI is unchanged.
            if ((Controller == null || Controller.Device == null) || (Controller.ResourceProvider == null))
            {
                _Log.Error("writeToDevice: Controller value is Null", LogType.FileOnly);
                return;
            }

            // Buttons are disabled until the callback either reports an error or completes the
            // delayed reload.
            btnLoadData.IsEnabled = false;
            btnClearDiagHist.IsEnabled = false;
            lblStatus.Content = "Clearing Diagnostics History Data";
            lblStatus.Visibility = System.Windows.Visibility.Visible;
            pbIndicator.Visibility = System.Windows.Visibility.Visible;

            DpiList<WriteSpecifier> dpiWriteSpecifierList = new DpiList<WriteSpecifier>();
            
            // The clear request is a single write of the value 30 to SlotValue.
            dpiWriteSpecifierList.Add(new WriteSpecifier("SlotValue", new UIntValue(30)));

           
            // The lambda is async so it can wait before reloading without blocking the caller.
            Controller.WriteAsync(new OperationContext() { OperationMode = OperationMode.Offline }, dpiWriteSpecifierList, async (DpiList<WriteResult> writeResponse) =>
            {
                // Device has been closed
                if (Controller == null || Controller.Device == null) return;

                if (writeResponse == null)
                {
                    _Log.Error("WriteDevice : writeAsync or WriteAsync.ResultCollection is Null.", LogType.FileOnly);
                    pbIndicator.Visibility = System.Windows.Visibility.Hidden;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else if (writeResponse.Count > 0 && writeResponse[0].StatusCode == StatusCode.Bad)
                {
                    if (writeResponse[0].DiagnosticInfo != null)
                    {
                        if (writeResponse[0].DiagnosticInfo.SymbolicId.Equals("7"))
                        {
                            lblStatus.Content = "Error Information: Diagnostics History write fail: Device is in Write Protection Condition";
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (writeResponse[0].DiagnosticInfo.SymbolicId.Equals("16"))
                        {
                            lblStatus.Content = "Error Information: Diagnostics History write fail- Access Restricted \nDevice is locked and doesn't accept changes";
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            lblStatus.Content = string.Format("Error Information: Diagnostics History write fail - Response Code: " + writeResponse[0].DiagnosticInfo.SymbolicId
                                                                        + ", Error Text: " + writeResponse[0].DiagnosticInfo.ErrorText.Text);
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Without diagnostic info, this path shows a communication-lost message
                        // instead of the generic write failure text.
                        lblStatus.Content = "Error Information: Failed to clear the Diagnostics History - Communication lost. Close and reopen UIP, once communication is established.";
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                    }
                    pbIndicator.Visibility = System.Windows.Visibility.Hidden;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else
                {                    
                    // The reload waits for the device to finish clearing; the callback runs on the
                    // UI thread, and so does the reload after the wait.
                    await Task.Delay(10000);                    
                    LoadDiagnosticsHistory();                  
                }
            });
        }

        /// <summary>
        /// Click event to load diagnosis history data, calls LoadDiagnosticsHistory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadData_Click(object sender, RoutedEventArgs e)
        {
            // Reloads without writing anything to the device.
            LoadDiagnosticsHistory();
        }

        /// <summary>
        /// Method to read Diagnostics history data from device.
        /// Reads alarm history details - TimeStamp,Duration and Totalizer from device.
        /// Then adds data to the grid - Time Stamp, Error Code, Alarm Description, Possible Cause, Suggested Action, Totalizer, Alarm Duration
        /// </summary>
        internal void LoadDiagnosticsHistory()
        {
            if ((Controller == null || Controller.Device == null) || (Controller.ResourceProvider == null))
            {
                _Log.Error("LevelEchoOperation: Controller value is Null", LogType.FileOnly);
                return;
            }
            // Both buttons are disabled for the whole read. Each exit of the callback that handles
            // a response re-enables them.
            btnLoadData.IsEnabled = false;
            btnClearDiagHist.IsEnabled = false;

            // Picks the status text; the flag is reset here so the next load shows the normal
            // text.
            if (isClearAlarmHistoryCall)
            {
                lblStatus.Content = "Cleared Diagnostics History Data. Re-Loading ";
                isClearAlarmHistoryCall = false;
            }
            else
            {
                lblStatus.Content = "Loading Diagnostics History Data";
            }
            
            lblStatus.Visibility = System.Windows.Visibility.Visible;
            pbIndicator.Visibility = System.Windows.Visibility.Visible;

            // Eight bytes are needed because BitConverter.ToUInt64 reads eight. Only bytes 0..5
            // are filled, so bits 48..63 stay zero.
            byte[] arrbytDiagExtbytes = new byte[8];

            DpiList<ReadSpecifier> dpiReadSpecifierList = new DpiList<ReadSpecifier>();

            // Six history bytes. After conversion, alarmHistory1 supplies bits 0..7 and
            // alarmHistory6 supplies bits 40..47.
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory1"));
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory2"));
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory3"));
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory4"));
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory5"));
            dpiReadSpecifierList.Add(new ReadSpecifier("alarmHistory6"));

            // Requests six parameters for each index not in the skip list. The 39 remaining
            // indexes plus the six history bytes make 240 read specifiers in one request.
            for (int i = 0; i <= 47; i++)
            {
                // This skip list must match the one in the response loop below; otherwise the
                // lookups there would search for names that were never requested.
                if (
                    i == 8 ||
                    i == 9 ||
                    i == 14 ||
                    i == 15 ||
                    i == 21 ||
                    i == 22 ||
                    i == 27 ||
                    i == 28 ||
                    i == 29
                    )
                {
                    continue;
                }

                dpiReadSpecifierList.Add(new ReadSpecifier("diagnosisConditionNumber_" + i.ToString()));

                dpiReadSpecifierList.Add(new ReadSpecifier("AlarmCounter_" + i.ToString()));                   //Alarm counter for bit errors
                dpiReadSpecifierList.Add(new ReadSpecifier("TimeStampLastAlarmDay_" + i.ToString()));          //Last day alarm for bit errors
                dpiReadSpecifierList.Add(new ReadSpecifier("TimeStampLastAlarmMsec_" + i.ToString()));         //Last time alarm for bit errors
                dpiReadSpecifierList.Add(new ReadSpecifier("AlarmTimeCounterDay_" + i.ToString()));            //Alarm days for bit errors 
                dpiReadSpecifierList.Add(new ReadSpecifier("AlarmTimeCounterMsec_" + i.ToString()));           //Alarm time for bit errors

            }

            // All values come back in one response list, which the callback searches by parameter
            // name.
            Controller.ReadAsync(new OperationContext() { OperationMode = OperationMode.Offline }, dpiReadSpecifierList, (DpiList<ReadResult> readResponse) =>
            {
                // Device has been closed
                if (Controller == null || Controller.Device == null) return;

                if (readResponse == null)
                {
                    _Log.Error("Load Diagnostics History : ReadAsync or ReadAsync.ResultCollection is Null.", LogType.FileOnly);
                    pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else if (readResponse.Count > 0 && readResponse[0].StatusCode == StatusCode.Bad)
                {
                    // As with the writes, failure is judged from the first result only.
                    if (readResponse[0].DiagnosticInfo != null)
                    {
                        lblStatus.Content = string.Format("Error Information: Diagnostics History Load fail - Response Code: " + readResponse[0].DiagnosticInfo.SymbolicId
                                                                        + ", Error Text: " + readResponse[0].DiagnosticInfo.ErrorText.Text);
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                        pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        lblStatus.Content = "Error Information: Diagnostics History Load fail ";
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                        pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
                else
                {
                    // Any exception from the lookups or conversions below, including those thrown
                    // inside UpdateDiagnosisHistory, is caught here and shown in the status label.
                    try
                    {
                        // Indexes bits from 0-7      
                        ReadResult Alarmhistory1Reader = readResponse.Find(R => R.Name.Equals("alarmHistory1"));

                        // A null value leaves the byte at zero, so all eight bits it covers read
                        // as clear.
                        if ((Alarmhistory1Reader.GetValue()) != null)
                        {
                            // Convert.ToByte throws OverflowException for a value above 255, which
                            // goes to the catch below.
                            arrbytDiagExtbytes[0] = Convert.ToByte(Alarmhistory1Reader.GetValue());
                        }

                        ReadResult Alarmhistory2Reader = readResponse.Find(R => R.Name.Equals("alarmHistory2"));

                        if ((Alarmhistory2Reader.GetValue()) != null)
                        {
                            arrbytDiagExtbytes[1] = Convert.ToByte(Alarmhistory2Reader.GetValue());
                        }

                        ReadResult Alarmhistory3Reader = readResponse.Find(R => R.Name.Equals("alarmHistory3"));

                        if ((Alarmhistory3Reader.GetValue()) != null)
                        {
                            arrbytDiagExtbytes[2] = Convert.ToByte(Alarmhistory3Reader.GetValue());
                        }

                        ReadResult Alarmhistory4Reader = readResponse.Find(R => R.Name.Equals("alarmHistory4"));

                        if ((Alarmhistory4Reader.GetValue()) != null)
                        {
                            arrbytDiagExtbytes[3] = Convert.ToByte(Alarmhistory4Reader.GetValue());
                        }

                        ReadResult Alarmhistory5Reader = readResponse.Find(R => R.Name.Equals("alarmHistory5"));

                        if ((Alarmhistory5Reader.GetValue()) != null)
                        {
                            arrbytDiagExtbytes[4] = Convert.ToByte(Alarmhistory5Reader.GetValue());
                        }

                        ReadResult Alarmhistory6Reader = readResponse.Find(R => R.Name.Equals("alarmHistory6"));

                        if ((Alarmhistory6Reader.GetValue()) != null)
                        {
                            arrbytDiagExtbytes[5] = Convert.ToByte(Alarmhistory6Reader.GetValue());
                        }                       

                        // Mirrors the request loop's skip list, so the skipped indexes keep their
                        // previous array values.
                        for (int i = 0; i <= 47; i++)
                        {
                            if (
                                i == 8 ||
                                i == 9 ||
                                i == 14 ||
                                i == 15 ||
                                i == 21 ||
                                i == 22 ||
                                i == 27 ||
                                i == 28 ||
                                i == 29
                                )
                            {
                                continue;
                            }
                            // Find runs the lambda at once, so the captured loop variable still
                            // holds the current index when the name is compared.
                            ReadResult AlarmCounterreader = readResponse.Find(R => R.Name.Equals("AlarmCounter_" + i.ToString()));
                            if ((AlarmCounterreader.GetValue()) != null)
                            {
                                // A null value leaves the slot holding whatever an earlier load
                                // stored.
                                AlarmCounter[i] = Convert.ToInt32(AlarmCounterreader.GetValue());
                            }

                            ReadResult TimeStampLastAlarmDayReader = readResponse.Find(R => R.Name.Equals("TimeStampLastAlarmDay_" + i.ToString()));
                            if ((TimeStampLastAlarmDayReader.GetValue()) != null)
                            {
                                AlarmTimeDate_day[i] = Convert.ToInt32(TimeStampLastAlarmDayReader.GetValue());
                            }

                            ReadResult TimeStampLastAlarmMsecReader = readResponse.Find(R => R.Name.Equals("TimeStampLastAlarmMsec_" + i.ToString()));
                            if ((TimeStampLastAlarmMsecReader.GetValue()) != null)
                            {
                                // Stored as a double because GetTimeStampAndAlarmDuration passes
                                // it to TimeSpan.FromMilliseconds.
                                AlarmTimeDate_time[i] = Convert.ToDouble(TimeStampLastAlarmMsecReader.GetValue());
                            }

                            ReadResult AlarmTimeCounterDayReader = readResponse.Find(R => R.Name.Equals("AlarmTimeCounterDay_" + i.ToString()));
                            if ((AlarmTimeCounterDayReader.GetValue()) != null)
                            {
                                AlarmTimeCounterDay[i] = Convert.ToInt32(AlarmTimeCounterDayReader.GetValue());
                            }

                            ReadResult AlarmTimeCounterMsecReader = readResponse.Find(R => R.Name.Equals("AlarmTimeCounterMsec_" + i.ToString()));
                            if ((AlarmTimeCounterMsecReader.GetValue()) != null)
                            {
                                AlarmTimeCounterMsec[i] = Convert.ToInt32(AlarmTimeCounterMsecReader.GetValue());
                            }
                        }

                        // Called only after every array has been refreshed, because it reads them
                        // by index for each set bit.
                        UpdateDiagnosisHistory(arrbytDiagExtbytes);
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Load Diagnostics History : ReadAsync or ReadAsync.ResultCollection is Null.", LogType.FileOnly);
                        lblStatus.Content = "Unable to load Data. Error - " + e.Message;
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                        pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Reached after both success and a caught exception, so the user can retry.
                    btnLoadData.IsEnabled = true;
                    btnClearDiagHist.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Method to create Diagnosis History list and assign to list view.Calls ReadAlarmCounterAndTimestamp to read timestamp and duration.
        /// Reads bits and compares with diagnostic bit offset values.If matches adds a history row for that bit index.
        /// </summary>
        private void UpdateDiagnosisHistory(byte[] arrbytDiagExtbytes)
        {
            // Returns before clearing the list, so the grid keeps the rows from the previous load.
            if (Device == null || Device.ResourceProvider == null || Definition == null)
            {
                _Log.Error(" Failed to get string from resource provider.Device or Definition is Null", LogType.FileOnly);
                return;
            }
            ulong dwordbits;
            // Bit mask for bit i. It is doubled each pass: 1, 2, 4, and so on up to 2^47.
            ulong ul = 1;
            Hashtable htDiagnosisHistory = new Hashtable();
            //Storing timestamp and duration
            string[] strTimestampAndDuration = new string[7];

            // The same list instance stays bound, so rows from the previous load are removed
            // before new ones are added.
            if (this.DiagHistoryList != null)
                this.DiagHistoryList.Clear();
            
            //convert 8 byte array to unsigned variable                
            dwordbits = BitConverter.ToUInt64(arrbytDiagExtbytes, 0);

            // Rows are added in ascending bit order, so the grid lists alarms from bit 0 upward.
            for (int i = 0; i <= 47; i++, ul *= 2)
            {
                // For example, if alarmHistory2 was 0x01, bit 8 is set and its row uses the
                // configuration stored under BitOffset 8.
                if ((dwordbits & ul) != 0)
                {
                    // The row's text and array slot come from the configuration entry for this bit
                    // offset.
                    if (_htReadHistory.ContainsKey(i))
                        htDiagnosisHistory = (Hashtable)_htReadHistory[i];

                    // The configuration's SimulationValue, not the bit number, selects the array
                    // slot. Subtracting 4 turns a SimulationValue of 14 into slot 10, so valid
                    // values run from 4 to 51.
                    Int32 SimlnBitOffsetValue = Convert.ToInt32(htDiagnosisHistory[("SimulationValue")].ToString(), NumberFormatInfo.CurrentInfo);
                    SimlnBitOffsetValue -= 4;

                    // Sets _dblAlarmCounter, _strAlarmTimeStamp and _strAlarmDuration, which the
                    // next lines read right away.
                    ReadAlarmCounterAndTimeStamp(SimlnBitOffsetValue);

                    strTimestampAndDuration[0] = this._strAlarmTimeStamp;
                    // The configuration holds resource keys, and ResourceProvider.GetString turns
                    // each key into the display text.
                    strTimestampAndDuration[1] = Device.ResourceProvider.GetString(htDiagnosisHistory[("ErrorCode")].ToString());
                    strTimestampAndDuration[2] = Device.ResourceProvider.GetString(htDiagnosisHistory[("Name")].ToString());
                    strTimestampAndDuration[3] = Device.ResourceProvider.GetString(htDiagnosisHistory[("PossibleCause")].ToString());
                    strTimestampAndDuration[4] = Device.ResourceProvider.GetString(htDiagnosisHistory[("SuggestedAction")].ToString());
                    // The totalizer column shows the alarm counter formatted with the current
                    // culture.
                    strTimestampAndDuration[5] = Convert.ToString(this._dblAlarmCounter, NumberFormatInfo.CurrentInfo);
                    strTimestampAndDuration[6] = this._strAlarmDuration;
                    

                    DiagHistoryList.Add(new DiagHistoryColumnEnum
                    {
                        TimeStamp = strTimestampAndDuration[0],
                        ErrorCode = strTimestampAndDuration[1],
                        AlarmDescription = strTimestampAndDuration[2],
                        PossibleCause = strTimestampAndDuration[3],
                        SuggestedAction = strTimestampAndDuration[4],
                        Totalizer = strTimestampAndDuration[5],
                        AlarmDuration = strTimestampAndDuration[6]

                    });
                }
            }
            // Items.Refresh is needed because a List raises no change notifications, so
            // re-assigning the same instance would not redraw the grid.
            this.DiagnosisHistoryList.ItemsSource = this.DiagHistoryList;
            this.DiagnosisHistoryList.Items.Refresh();

            // Clearing the status here also replaces any "Loading" or "Re-Loading" text.
            lblStatus.Content = "";
            lblStatus.Visibility = System.Windows.Visibility.Collapsed;
            pbIndicator.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Read Alarm counter and Timestamp of Diagnosis history and store them for the grid
        /// </summary>
        /// <param name="intAlarmnumber"></param>
        private void ReadAlarmCounterAndTimeStamp(Int32 intAlarmnumber)
        {
            // The index must lie in 0..47. A value outside that range throws
            // IndexOutOfRangeException, which the load's catch block reports.
            _dblAlarmCounter = AlarmCounter[intAlarmnumber];

            //Get timestamp and duration
            GetTimeStampAndAlarmDuration(intAlarmnumber);

        }

        /// <summary>
        /// Parse timestamp values and calculate alarm duration
        /// </summary>
        /// <param name="intAlarmnumber"></param>
        /// <returns></returns>
        internal string GetTimeStampAndAlarmDuration(int intAlarmnumber)
        {
            // The timestamp comes from the last-alarm day and milliseconds, and the duration comes
            // from the day and millisecond counters.
            double dblResult = 0;
            double dblResultDay = 0;

            dblResultDay = AlarmTimeDate_day[intAlarmnumber];
            dblResult = AlarmTimeDate_time[intAlarmnumber];

            // TimeSpan.Hours covers only the part below one day; whole days come from the separate
            // day field.
            TimeSpan t = TimeSpan.FromMilliseconds(dblResult);
            String hour = t.Hours.ToString();
            String minutes = t.Minutes.ToString();
            String seconds = t.Seconds.ToString();

            // Hours, minutes and seconds are padded to two digits in the timestamp but not in the
            // duration.
            if (t.Hours < 10)
            {
                hour = "0" + t.Hours.ToString();
            }
            if (t.Minutes < 10)
            {
                minutes = "0" + t.Minutes.ToString();
            }
            if (t.Seconds < 10)
            {
                seconds = "0" + t.Seconds.ToString();
            }

            // For example, day 12 with 3,723,000 ms gives "12d 01h02m03s".
            _strAlarmTimeStamp = dblResultDay.ToString() + "d " + hour + "h" + minutes + "m" + seconds + "s";

            // With 2 days and 3,723,000 ms, the duration becomes "2d 1h2m3s".
            dblResult = AlarmTimeCounterDay[intAlarmnumber];
            _strAlarmDuration = dblResult.ToString() + "d ";
            dblResult = AlarmTimeCounterMsec[intAlarmnumber];
            t = TimeSpan.FromMilliseconds(dblResult);
            _strAlarmDuration = _strAlarmDuration + t.Hours.ToString() + "h" + t.Minutes.ToString() + "m" + t.Seconds.ToString() + "s";

            // The fields set above are what ReadAlarmCounterAndTimeStamp relies on; the combined
            // string joins them with " - ".
            return _strAlarmTimeStamp + " - " + _strAlarmDuration;
        }

       /// <summary>
        /// Method will load the xml document and get all parameters from diagnosis node and store in hashtable.
        /// </summary>
        private void LoadConfigFileAndStoreData()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode[] nodes;

            // The configuration file is expected next to the executing assembly.
            string filePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "DRAVEVIO FSx4xx-HART DiagnosisConfig.xml";
            xmlDoc.Load(filePath);

            // Collects every DiagNode child of the Diagnosis element, in document order.
            nodes = GetSpecificNode(xmlDoc, "Diagnosis", "DiagNode");
            foreach (XmlNode node in nodes)
            {
                // Each node becomes one entry in _htReadHistory keyed by its BitOffset.
                StoreNodeData(node);
            }
            // The device read starts only after every node has been stored, so set bits can be
            // mapped to rows.
            LoadDiagnosticsHistory();
        }

        /// <summary>
        /// Method will stored all diagnosis parameters in a hashsable associated to its bitoffset.
        /// </summary>
        /// <param name="xNode"></param>
        private void StoreNodeData(XmlNode xNode)
        {
            XmlNode childNode = null;
            // One table per DiagNode. Each child element that is present adds a key, and a missing
            // element is simply left out.
            Hashtable ht = new Hashtable();

            // ErrorCode, Name, PossibleCause and SuggestedAction are stored as resource keys that
            // UpdateDiagnosisHistory resolves later.
            childNode = GetSpecificNode(xNode, "ErrorCode");

            if (childNode != null)
            {
                strName = GetNodeValue(childNode);
                ht.Add("ErrorCode", strName);
            }

            childNode = GetSpecificNode(xNode, "Name");

            if (childNode != null)
            {
                strName = GetNodeValue(childNode);
                ht.Add("Name", strName);
            }

            childNode = GetSpecificNode(xNode, "Category");

            if (childNode != null)
            {
                strCategory = GetNodeValue(childNode);
                ht.Add("Category", strCategory);
            }

            childNode = GetSpecificNode(xNode, "PossibleCause");

            if (childNode != null)
            {
                strPossCause = GetNodeValue(childNode);
                ht.Add("PossibleCause", strPossCause);
            }

            childNode = GetSpecificNode(xNode, "SuggestedAction");

            if (childNode != null)
            {
                strSuggAction = GetNodeValue(childNode);
                ht.Add("SuggestedAction", strSuggAction);
            }

            childNode = GetSpecificNode(xNode, "IconIndex");

            if (childNode != null)
            {
                // int.Parse with NumberStyles.Number uses the current culture and accepts a sign
                // and group separators, but a non-zero fraction throws.
                intIconIndex = int.Parse(GetNodeValue(childNode), NumberStyles.Number);
                ht.Add("IconIndex", intIconIndex);
            }

            childNode = GetSpecificNode(xNode, "SimulationValue");

            if (childNode != null)
            {
                // UpdateDiagnosisHistory subtracts 4 from this value to choose the array slot for
                // the bit.
                intSimlnBitoffset = int.Parse(GetNodeValue(childNode), NumberStyles.Number);
                ht.Add("SimulationValue", intSimlnBitoffset);
            }

            childNode = GetSpecificNode(xNode, "Severity");

            if (childNode != null)
            {
                intSeverity = int.Parse(GetNodeValue(childNode), NumberStyles.Number);
                ht.Add("Severity", intSeverity);
            }

            childNode = GetSpecificNode(xNode, "NamurObjectName");

            if (childNode != null)
            {
                strNamurObjectname = GetNodeValue(childNode);
                ht.Add("NamurObjectName", strNamurObjectname);
            }

            childNode = GetSpecificNode(xNode, "MoreInfo");

            if (childNode != null)
            {
                strMoreInfo = GetNodeValue(childNode);
                ht.Add("MoreInfo", strMoreInfo);
            }

            // The table is stored only when a BitOffset is present, so a node without one is
            // parsed and then dropped.
            childNode = GetSpecificNode(xNode, "BitOffset");

            if (childNode != null)
            {
                intBitOffset = int.Parse(GetNodeValue(childNode), NumberStyles.Number);
                // Hashtable.Add throws ArgumentException on a duplicate key, so each BitOffset
                // must occur only once in the file.
                _htReadHistory.Add(intBitOffset, ht);
            }
        }
 
        /// <summary>
        ///  Given an xml node and name of the child node, returns child node, else returns null.
        /// </summary>
        /// <param name="node">Xml Node</param>
        /// <param name="strNodeNamePath">Name of the child node to search for.</param>
        /// <returns> Child xml node</returns>
        internal XmlNode GetSpecificNode(XmlNode node, string strNodeNamePath)
        {
            // A node without children returns null without running the query.
            if (node == null)
                return null;
            else if (node.HasChildNodes)
            {
                // SelectSingleNode treats the name as an XPath expression and returns the first
                // match or null.
                XmlNode retNode = node.SelectSingleNode(strNodeNamePath);
                return retNode;
            }
            return null;
        }

        /// <summary>
        ///  Given an xml document and name of the child node inside a particular node, returns those child nodes, 
        ///  else returns null.
        /// </summary>
        /// <param name="xd">Xml Document</param>
        /// <param name="strNodeNamePath">Name of the particular node inside, which to find sub nodes.</param>
        /// <param name="strNodeName">Name of the child node to search for.</param>
        /// <returns>Array of child xml nodes.</returns>
        internal XmlNode[] GetSpecificNode(XmlDocument xd, string strNodeNamePath, string strNodeName)
        {
            // Any null argument gives null rather than an empty array.
            if (xd == null)
                return null;
            else if (strNodeNamePath == null)
                return null;
            else if (strNodeName == null)
                return null;

            // Resolved from the document root, so "Diagnosis" matches only a root element with
            // that name.
            XmlNode xn = xd.SelectSingleNode(strNodeNamePath);

            if (xn == null)
                return null;

            // An empty child name returns the parent node itself as a one-element array.
            if (strNodeName.Length <= 0)
            {
                XmlNode[] xna = new XmlNode[1];
                xna[0] = xn;
                return xna;
            }

            int intNodeCount = 0;
            // Only direct children are counted; descendants further down are ignored.
            intNodeCount = GetCountForChildNodes(xn.ChildNodes, strNodeName);

            if (intNodeCount == 0)
                return null;
            
            XmlNode[] xnodeArray = new XmlNode[intNodeCount];
            // GetChildNodes returns its own array of matching children in document order.
            xnodeArray = GetChildNodes(xn.ChildNodes, strNodeName);

            return xnodeArray;
        }

        /// <summary>
        /// Method to fetch node value
        /// </summary>
        internal string GetNodeValue(XmlNode node)
        {
            // Returns an empty string for a null node; otherwise it returns the trimmed text of
            // the node and all its descendants.
            if (node == null)
                return "";

            return node.InnerText.Trim();
        }

        /// <summary>
        /// This method is to get number of child nodes.
        /// </summary>
        internal int GetCountForChildNodes(XmlNodeList node, string str)
        {
            int iCount = 0;
            if (node == null)
                return iCount;

            foreach (XmlNode childNode in node)
            {
                // An exact, case-sensitive comparison against the node name; text and comment
                // nodes carry names such as "#text" and never match an element name.
                if (childNode.Name == str)
                {
                    iCount = iCount + 1;
                }
            }
            return iCount;
        }

        /// <summary>
        /// This method is to get child node.
        /// </summary>
        internal XmlNode[] GetChildNodes(XmlNodeList node, string str)
        {
            if (node == null)
                return null;

            int iCount = 0;

            // The first pass sizes the array. The second pass fills it, keeping the matching
            // children in document order.
            iCount = GetCountForChildNodes(node, str);
            if (iCount == 0)
                return null;

            XmlNode[] xmlNodeArray;
            xmlNodeArray = new XmlNode[iCount];

            iCount = 0;
            foreach (XmlNode childNode in node)
            {
                if (childNode.Name == str)
                {
                    xmlNodeArray[iCount] = childNode;
                    iCount = iCount + 1;
                }
            }

            return xmlNodeArray;
        }
    }
}
