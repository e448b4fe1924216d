// Stand-in data for the FDI host's device information model and the HART device it reaches: the device the
// print plug-in's PrintConfiguration.xml describes (UID layouts by node path, reply data per HART command).
// Used by the host example and the tests.
using System.Collections.Generic;
using Fdi.DeviceAccess;

namespace PrintHostExample
{
    public static class DemoDevice
    {
        public static DeviceAccess Create()
        {
            var device = new HartDevice();
            device.SetParameter("tag/UID", Uid("tag", "Tag", "<String dataType=\"PACKED_ASCII\" />", 6));
            device.SetParameter("descriptor/UID", Uid("descriptor", "Descriptor", "<String dataType=\"PACKED_ASCII\" />", 12));
            device.SetParameter("date/UID", Uid("date", "Date", "<DateTime />", 3));
            device.SetParameter("transferFunction/UID", Uid("transferFunction", "Transfer function", Enumeration("Enumeration", "0", "Linear", "1", "Square root"), 1));
            device.SetParameter("rangeUnit/UID", Uid("rangeUnit", "Range unit", Enumeration("Enumeration", "7", "bar", "12", "kPa"), 1));
            device.SetParameter("upperRange/UID", Uid("upperRange", "Upper range value", "<Arithmetic dataType=\"FloatingPoint\" />", 4));
            device.SetParameter("lowerRange/UID", Uid("lowerRange", "Lower range value", "<Arithmetic dataType=\"FloatingPoint\" />", 4));
            device.SetParameter("damping/UID", Uid("damping", "Damping", "<Arithmetic dataType=\"FloatingPoint\" />", 4, "s"));
            device.SetParameter("deviceSpecificStatus/UID", Uid("deviceSpecificStatus", "Device status", Enumeration("BitEnumeration", "1", "Sensor failure", "4", "Simulation active", "16", "Electronics warning"), 1));
            device.SetParameter("lowFlowCutoff/UID", Uid("lowFlowCutoff", "Low flow cutoff", "<Arithmetic dataType=\"FloatingPoint\" />", 4));

            // Command 13: tag "TANK01", descriptor "LEVEL SENSOR" (packed ASCII), date 14.12.2026 (day, month, year - 1900).
            device.CommandData[13] = new byte[] { 0x50, 0x13, 0x8B, 0xC3, 0x18, 0x20,
                0x30, 0x55, 0x85, 0x32, 0x04, 0xC5, 0x39, 0x33, 0xD2, 0x82, 0x08, 0x20, 14, 12, 126 };
            // Command 15: alarm selection, transfer function 1 (square root), range unit 7 (bar), upper range 100.0,
            // lower range 0.0, damping 2.5 (big-endian floats), write protect 0, two reserved bytes.
            device.CommandData[15] = new byte[] { 0, 1, 7, 0x42, 0xC8, 0, 0, 0, 0, 0, 0, 0x40, 0x20, 0, 0, 0, 0 };
            // Command 48: device specific status bits 0x05 (sensor failure, simulation active).
            device.CommandData[48] = new byte[] { 0x05 };
            // Command 18 writes tag, descriptor and date: the data of command 13 from offset 0.
            device.WriteCommands[18] = new KeyValuePair<ushort, int>(13, 0);
            return new DeviceAccess(device);
        }

        private static string Uid(string name, string label, string template, int size, string unit = null)
        {
            return "<UidLayoutInformation><Parameter><NodePath>/ParameterSet/" + name + "</NodePath><Label>" + label + "</Label>"
                + (unit == null ? string.Empty : "<Unit>" + unit + "</Unit>")
                + "<UITemplate size=\"" + size + "\">" + template + "</UITemplate></Parameter></UidLayoutInformation>";
        }

        private static string Enumeration(string element, params string[] valuesAndLabels)
        {
            string items = string.Empty;
            for (int i = 0; i < valuesAndLabels.Length; i += 2)
            {
                items += "<" + element + "Item value=\"" + valuesAndLabels[i] + "\" label=\"" + valuesAndLabels[i + 1] + "\" />";
            }
            return "<" + element + ">" + items + "</" + element + ">";
        }
    }
}
