// Stand-in for a HART field device: an in-memory device holding its nodes (parameter values by node path).
namespace Fdi.DeviceAccess
{
    using System.Collections.Generic;

    public class HartDevice
    {
        /// <summary>HART response codes the device answers with.</summary>
        public const int Success = 0;
        public const int WriteProtectMode = 7;
        public const int NotImplemented = 64;

        /// <summary>Node path of a parameter, e.g. /ParameterSet/tag.</summary>
        public static string ParameterPath(string name)
        {
            return "/ParameterSet/" + name;
        }

        protected readonly Dictionary<string, object> _Nodes = new Dictionary<string, object>();

        /// <summary>While set, every write is refused with WriteProtectMode.</summary>
        public bool WriteProtected { get; set; }

        public void SetParameter(string name, object value)
        {
            lock (_Nodes)
                _Nodes[ParameterPath(name)] = value;
        }

        public object GetParameter(string name)
        {
            object value;
            ReadNode(ParameterPath(name), out value);
            return value;
        }

        public virtual int ReadNode(string nodePath, out object value)
        {
            lock (_Nodes)
                return _Nodes.TryGetValue(nodePath, out value) ? Success : NotImplemented;
        }

        public virtual int WriteNode(string nodePath, object value)
        {
            lock (_Nodes)
            {
                if (!_Nodes.ContainsKey(nodePath))
                    return NotImplemented;
                if (WriteProtected)
                    return WriteProtectMode;
                _Nodes[nodePath] = value;
                return Success;
            }
        }

        /// <summary>HART response code: too few data bytes received.</summary>
        public const int TooFewDataBytes = 5;

        /// <summary>Reply data of each read command, by command number.</summary>
        public Dictionary<ushort, byte[]> CommandData { get; } = new Dictionary<ushort, byte[]>();

        /// <summary>Each write command's target: the read command whose data it changes, and the offset there.</summary>
        public Dictionary<ushort, KeyValuePair<ushort, int>> WriteCommands { get; } = new Dictionary<ushort, KeyValuePair<ushort, int>>();

        public byte DeviceStatus { get; set; }

        /// <summary>
        /// Answers a read command from CommandData; a write command stores its request data into its
        /// target's data and echoes it. Unknown commands answer NotImplemented.
        /// </summary>
        public byte[] Execute(ushort commandNumber, byte[] requestData, out int responseCode, out byte deviceStatus)
        {
            requestData = requestData ?? new byte[0];
            deviceStatus = DeviceStatus;
            lock (CommandData)
            {
                KeyValuePair<ushort, int> target;
                byte[] data;
                if (WriteCommands.TryGetValue(commandNumber, out target))
                {
                    data = CommandData[target.Key];
                    responseCode = WriteProtected ? WriteProtectMode
                        : requestData.Length == 0 || target.Value + requestData.Length > data.Length ? TooFewDataBytes : Success;
                    if (responseCode != Success)
                        return new byte[0];
                    System.Array.Copy(requestData, 0, data, target.Value, requestData.Length);
                    return (byte[])requestData.Clone();
                }
                responseCode = CommandData.TryGetValue(commandNumber, out data) ? Success : NotImplemented;
                return responseCode == Success ? (byte[])data.Clone() : new byte[0];
            }
        }
    }
}
