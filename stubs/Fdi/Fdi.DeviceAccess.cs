// Stand-in for the FDI host's device access (namespace Fdi.DeviceAccess): what a UI plug-in uses to reach
// the device, passed on to the in-memory HART device (HartDevice.cs): node reads and writes by node path
// (values and UID layouts, e.g. "/ParameterSet/tag/UID") and HART command transactions.
namespace Fdi.DeviceAccess
{
    public interface IDeviceAccess
    {
        /// <summary>Reads a node of the device information model; returns the HART response code (0 = success).</summary>
        int ReadNode(string nodePath, out object value);

        /// <summary>Writes a node of the device information model; returns the HART response code (0 = success).</summary>
        int WriteNode(string nodePath, object value);

        /// <summary>Sends one HART command with its request data; returns the reply data.</summary>
        byte[] Transfer(ushort commandNumber, byte[] requestData, out int responseCode, out byte deviceStatus);
    }

    /// <summary>The host's device access for one connected HART device.</summary>
    public class DeviceAccess : IDeviceAccess
    {
        public HartDevice Device { get; }

        public DeviceAccess(HartDevice device)
        {
            Device = device;
        }

        public int ReadNode(string nodePath, out object value)
        {
            return Device.ReadNode(nodePath, out value);
        }

        public int WriteNode(string nodePath, object value)
        {
            return Device.WriteNode(nodePath, value);
        }

        public byte[] Transfer(ushort commandNumber, byte[] requestData, out int responseCode, out byte deviceStatus)
        {
            return Device.Execute(commandNumber, requestData, out responseCode, out deviceStatus);
        }
    }
}
