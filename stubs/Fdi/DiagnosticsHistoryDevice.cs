// Stand-in for an FSx4xx HART device as the diagnostics history plug-in reads it: its alarm history (alarmHistory1..6,
// one bit per alarm), the per-alarm counters and time stamps (the "_i" families), the host time stamp it is set to
// (hostTimeStamp_*) and SlotValue, whose value 30 clears the history.
namespace Fdi.DeviceAccess
{
    using System;

    public class DiagnosticsHistoryDevice : HartDevice
    {
        /// <summary>Alarm indexes the device keeps no counters and time stamps for.</summary>
        public static readonly int[] UnusedAlarmIndexes = { 8, 9, 14, 15, 21, 22, 27, 28, 29 };

        /// <summary>Writing this value to SlotValue clears the alarm history.</summary>
        public const uint ClearHistory = 30;

        public DiagnosticsHistoryDevice()
        {
            foreach (string name in new[] { "hostTimeStamp_day", "hostTimeStamp_month", "hostTimeStamp_year", "hostTimeStamp_time", "SlotValue" })
                SetParameter(name, 0u);
            ClearAlarms();
        }

        /// <summary>Records an alarm: its bit in the history, its counter, when it last occurred and how long it lasted.</summary>
        public void RaiseAlarm(int bit, int index, uint count, uint day, uint msec, uint durationDays, uint durationMsec)
        {
            string history = "alarmHistory" + (bit / 8 + 1);
            SetParameter(history, (byte)(Convert.ToByte(GetParameter(history)) | (1 << (bit % 8))));
            SetParameter("diagnosisConditionNumber_" + index, (uint)index);
            SetParameter("AlarmCounter_" + index, count);
            SetParameter("TimeStampLastAlarmDay_" + index, day);
            SetParameter("TimeStampLastAlarmMsec_" + index, msec);
            SetParameter("AlarmTimeCounterDay_" + index, durationDays);
            SetParameter("AlarmTimeCounterMsec_" + index, durationMsec);
        }

        public override int WriteNode(string nodePath, object value)
        {
            int code = base.WriteNode(nodePath, value);
            if (code == Success && nodePath == ParameterPath("SlotValue") && Convert.ToUInt32(value) == ClearHistory)
                ClearAlarms();
            return code;
        }

        private void ClearAlarms()
        {
            for (int group = 1; group <= 6; group++)
                SetParameter("alarmHistory" + group, (byte)0);
            for (int index = 0; index <= 47; index++)
            {
                if (Array.IndexOf(UnusedAlarmIndexes, index) >= 0)
                    continue;
                SetParameter("diagnosisConditionNumber_" + index, (uint)index);
                foreach (string family in new[] { "AlarmCounter_", "TimeStampLastAlarmDay_", "TimeStampLastAlarmMsec_", "AlarmTimeCounterDay_", "AlarmTimeCounterMsec_" })
                    SetParameter(family + index, 0u);
            }
        }
    }
}
