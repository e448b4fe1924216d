using System;
using System.IO;
using uFdiUIP.Core.Log;
using VT5_HART_ImportExportUIP;
using Xunit;

namespace VT5_HART_PrintUIP.Tests
{
    public class HartParameterTests
    {
        private static readonly ILogger Log = new Logger("HartParameterTests", Path.GetTempPath(), null);

        [Fact]
        public void Unpack_DecodesBigEndianFloatAndPackedAscii()
        {
            var level = new HartParameter("level", "Float", 4, Log);
            level.Unpack(new byte[] { 0x42, 0x48, 0x00, 0x00 });
            Assert.Equal(50f, level.Value);

            // "ABCDEFGH" as HART packed ASCII: 6-bit codes 01..08 packed four per three bytes.
            var tag = new HartParameter("tag", "Packed", 6, Log);
            tag.Unpack(new byte[] { 0x04, 0x20, 0xC4, 0x14, 0x61, 0xC8 });
            Assert.Equal("ABCDEFGH", tag.Value);
        }
    }
}
