/*
 * Checks how HartParameter converts typed values to and from the bytes of a HART command, and how
 * HartCommandConfiguration packs several request fields into one byte. For each data type, a value
 * is packed from text and compared as hex. The same bytes are then unpacked into a second
 * parameter and formatted back. A bit is read out of a multi-byte field, and a command's request
 * is packed through GetCommand after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Log;
using uFdiUIP.DataTypes;
using VT5_HART_ImportExportUIP;
using Xunit;

namespace VT5_HART_PrintUIP.Tests
{
    public class HartParameterTests
    {
        private static readonly ILogger Log = new Logger("HartParameterTests", Path.GetTempPath(), null);

        /// <summary>
        /// The wire column is big-endian: UInt16 258 packs to 01 02, and Int24 -2 packs to FF FF FE
        /// in two's complement. A 4-byte String AB is padded with zero bytes to its length.
        /// </summary>
        [Theory]
        [InlineData("Bool", 1, "True", "01", "True")]
        [InlineData("UInt8", 1, "200", "C8", "200")]
        [InlineData("UInt16", 2, "258", "0102", "258")]
        [InlineData("UInt24", 3, "65538", "010002", "65538")]
        [InlineData("UInt32", 4, "16909060", "01020304", "16909060")]
        [InlineData("Int8", 1, "-2", "FE", "-2")]
        [InlineData("Int16", 2, "-2", "FFFE", "-2")]
        [InlineData("Int24", 3, "70000", "011170", "70000")]
        [InlineData("Int24", 3, "-2", "FFFFFE", "-2")]
        [InlineData("Int32", 4, "-2", "FFFFFFFE", "-2")]
        [InlineData("Float", 4, "1.5", "3FC00000", "1.5")]
        [InlineData("Double", 8, "1.5", "3FF8000000000000", "1.5")]
        [InlineData("String", 4, "AB", "41420000", "AB")]
        [InlineData("Packed", 6, "tank01", "50138BC31820", "TANK01")]
        [InlineData("Date", 3, "2026-12-14", "0E0C7E", "2026-12-14")]
        [InlineData("Time", 4, "01:00:00", "06DDD000", "01:00:00")]
        [InlineData("Time", 4, "23:00:00", "9DEDB000", "23:00:00")]
        [InlineData("HexDecimal", 2, "0A1B", "0A1B", "0A1B")]
        public void PackAndUnpack_ConvertEachDataTypeToAndFromItsWireBytes(string dataType, int length, string value, string wire, string unpacked)
        {
            var parameter = new HartParameter("p", dataType, length, Log) { Value = value };
            Assert.Equal(wire, BitConverter.ToString(parameter.Pack()).Replace("-", string.Empty));

            // A separate parameter does the unpacking, so nothing set on the packed one carries
            // over; Packed comes back upper-case, tank01 as TANK01.
            var read = new HartParameter("p", dataType, length, Log);
            read.Unpack(Enumerable.Range(0, wire.Length / 2).Select(i => Convert.ToByte(wire.Substring(i * 2, 2), 16)).ToArray());
            // Date and Time unpack to DateTime and are formatted with fixed invariant patterns;
            // other values go through the current culture.
            string text = read.Value is DateTime
                ? ((DateTime)read.Value).ToString(dataType == "Date" ? "yyyy-MM-dd" : "HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(read.Value, CultureInfo.CurrentCulture);
            Assert.Equal(unpacked, text);
        }

        [Theory]
        [InlineData(3, 23, "800000")]
        [InlineData(4, 31, "80000000")]
        public void Unpack_ReadsABitOfTheMostSignificantByte(int length, int bitPosition, string wire)
        {
            // Bit 23 of a 3-byte field and bit 31 of a 4-byte field are both the top bit, 0x80, of
            // the first byte, so positions count up from the last byte.
            var parameter = new HartParameter("p", "Bit", length, Log) { BitPosition = bitPosition };

            parameter.Unpack(Enumerable.Range(0, length).Select(i => Convert.ToByte(wire.Substring(i * 2, 2), 16)).ToArray());

            Assert.True((bool)parameter.Value);
        }

        [Fact]
        public void PackCommand_MergesByteFieldsIntoTheFieldTheyShare()
        {
            var transaction = new Transaction
            {
                Request = new Request
                {
                    RequestParams = new List<RequestParam>
                    {
                        new RequestParam { Name = "flags", Position = 0, DataType = "UInt8", Length = 1, Value = "48" },
                        new RequestParam { Name = "lowNibble", Position = 0, DataType = "Byte", Length = 1, Value = "5", Bitmask = 0x0F },
                        new RequestParam { Name = "topBits", Position = 0, DataType = "Byte", Length = 1, Value = "2", Bitmask = 0xC0, ShiftLeft = 6 }
                    }
                },
                Reply = new Reply { Params = new List<Param> { new Param { Name = "mode", Position = 0, DataType = "UInt8", Length = 1 } } }
            };
            var command = new Command { Operation = "read", Name = "ReadMode", Number = "130", Transaction = new List<Transaction> { transaction } };
            var configuration = new HartCommandConfiguration(null, Log, new List<Command> { command }, new Dictionary<string, VariableDefinition>(), null);
            configuration.Initialize();

            // All three fields share position 0. flags gives 48 = 0x30, topBits gives 2 << 6 =
            // 0x80 within mask 0xC0, and lowNibble gives 5 within 0x0F. Together 0x30 | 0x80 |
            // 0x05 = 0xB5; the reply parameter mode selects the command.
            byte[] request = configuration.GetCommand("ReadMode").PackCommand(transaction, new DpiList<ReadSpecifier> { new ReadSpecifier("mode") });

            // 0x30 keeps its bits outside the masks 0x0F and 0xC0, with 5 in the low bits and 2 in the top bits.
            Assert.Equal(new byte[] { 0xB5 }, request);
        }
    }
}
