/*
 * Drives the print plug-in's view model and its HartDataSource against a fresh demo device.
 * CreateViewModel builds the device model and view model over that device. LoadConfiguration and
 * LoadDeviceConfiguration turn the shipped configuration and the device's UID layouts into
 * variable definitions and printable groups. The data source reads and writes values by packing
 * HART commands. Tests first change the demo device's command data, write mappings or write
 * protection, then check groups, values, messages and stored bytes. xUnit builds a new instance
 * for each test, so each test has its own device and folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;
using Fdi.Frame;
using PrintHostExample;
using uFdiUIP.Core;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.DataAccess;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.DataValues;
using uFdiUIP.Service;
using VT5_HART_ImportExportUIP;
using Xunit;
using Command = VT5_HART_ImportExportUIP.Command;

namespace VT5_HART_PrintUIP.Tests
{
    /// <summary>
    /// The print plug-in's jobs as FDIUIControl.Init joins them, on the demo device the shipped
    /// PrintConfiguration.xml describes.
    /// </summary>
    public class PrintJobTests : IDisposable
    {
        /// <summary>
        /// The log and saved files go to a folder unique to this instance; Dispose removes it only
        /// if something created it.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "PrintJobTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The tests change this device through _Device.Device; one per instance keeps those
        /// changes out of the other tests.
        /// </summary>
        private readonly DeviceAccess _Device = DemoDevice.Create();
        private readonly Frame _Frame = new Frame();
        /// <summary>
        /// Set only by CreateViewModel; the tag write test reuses it to unpack stored bytes.
        /// </summary>
        private ILogger _Log;

        public void Dispose()
        {
            if (Directory.Exists(_Folder))
            {
                Directory.Delete(_Folder, true);
            }
        }

        /// <summary>Builds the view model the way FDIUIControl.Init does.</summary>
        private FDIUIControlViewModel CreateViewModel()
        {
            _Log = new Logger("VT5_HART_PrintUIP", _Folder, null);
            FdiDeviceModel fdiDeviceModel = new FdiDeviceModel(_Device, _Log, _Frame);
            string location = Path.GetDirectoryName(typeof(FDIUIControlViewModel).Assembly.Location);
            AssemblyPackageInformation packageInformation = new AssemblyPackageInformation("VT5_HART_PrintUIP", "1.0.2.0", "<PACKAGE_KEY>", location);
            IDeviceModel deviceModel = DeviceFactory.CreateDeviceModel((uint)CultureInfo.InvariantCulture.LCID, "VT5_HART_PrintUIP", packageInformation, null, new FdiFrameUiServices(_Frame, _Log), fdiDeviceModel);
            deviceModel.Initialize();
            TypeLoader typeLoader = new TypeLoader(new DPIPackage(packageInformation, _Log), _Log);
            // Runs in the Online context, with the same device access and frame the device model
            // uses. LogFolder makes Save write into the test folder.
            return new FDIUIControlViewModel(Context.Online, _Frame, packageInformation, _Log, typeLoader, _Device, fdiDeviceModel, deviceModel) { LogFolder = _Folder };
        }

        /// <summary>
        /// The view model's data source on the shipped commands and those given, as LoadDeviceConfiguration
        /// initializes it. "flags" is the 3-byte field of the bit tests' commands.
        /// </summary>
        private static HartDataSource CreateDataSource(FDIUIControlViewModel viewModel, params Command[] commands)
        {
            List<VariableDefinition> definitions = viewModel.LoadConfiguration();
            // flags is not in the shipped configuration; the bit-write test's commands read and
            // write it as a 3-byte UInt24.
            definitions.Add(new VariableDefinition { Name = "flags", DataType = "UInt24", Length = 3 });
            viewModel.HartDataSource.Initialize(viewModel.FilePath, viewModel.ItemCollection.CommandSection.Commands.Concat(commands).ToList(), viewModel.AssemblyInfo, definitions);
            // Progress reports are dropped at once, on the calling thread.
            viewModel.HartDataSource.progressModel = new SynchronousProgress(P => { });
            return viewModel.HartDataSource;
        }

        private static Command CreateCommand(string operation, string number, List<RequestParam> request, params Param[] reply)
        {
            var transaction = new Transaction { Request = new Request { RequestParams = request }, Reply = new Reply { Params = reply.ToList() } };
            // The name joins operation and number, e.g. write34, so added commands stay apart as
            // long as that pair differs.
            return new Command { Operation = operation, Name = operation + number, Number = number, Transaction = new List<Transaction> { transaction } };
        }

        private static Dictionary<string, string> Rows(FDIUIControlViewModel viewModel, string header)
        {
            // Single throws unless exactly one group has the header, and ToDictionary throws on a
            // repeated parameter name, so both also check the group's shape.
            return viewModel.ParameterGroups.Single(G => G.Header == header).PrintParameters.ToDictionary(P => P.Name, P => P.Value);
        }

        [Fact]
        public void CheckDeviceAccess_GivesTheTagLabel_AndFailsForADeviceWithoutIt()
        {
            var specifiers = new DpiList<ReadSpecifier> { new ReadSpecifier("/ParameterSet/tag/UID") };
            // On the demo device the tag's UID read gives its label, Tag.
            Assert.Equal("Tag", new FdiDeviceModel(_Device, null, _Frame).CheckDeviceAccess(specifiers));

            // Init takes any failure of this read as an incompatible device.
            var otherDevice = new DeviceAccess(new HartDevice());
            // A bare HartDevice has no tag UID, and the call throws rather than returning a value.
            Assert.ThrowsAny<Exception>(() => new FdiDeviceModel(otherDevice, null, _Frame).CheckDeviceAccess(specifiers));
        }

        [Fact]
        public void CreateVariableDefinition_GivesArithmeticParametersTheTypeOfTheirSize()
        {
            var device = new HartDevice();
            device.SetParameter("offset/UID", "<UidLayoutInformation><Parameter><NodePath>/ParameterSet/offset</NodePath><UITemplate size=\"4\"><Arithmetic dataType=\"SignedInteger\" /></UITemplate></Parameter></UidLayoutInformation>");
            device.SetParameter("total/UID", "<UidLayoutInformation><Parameter><NodePath>/ParameterSet/total</NodePath><UITemplate size=\"0\"><Arithmetic dataType=\"Double\" /></UITemplate></Parameter></UidLayoutInformation>");
            string error;

            var definitions = new FdiDeviceModel(new DeviceAccess(device), null, _Frame).CreateVariableDefinition(
                new DpiList<ReadSpecifier> { new ReadSpecifier("/ParameterSet/offset/UID"), new ReadSpecifier("/ParameterSet/total/UID") },
                new Dictionary<string, int>(), new Dictionary<string, List<EnumerationItem>>(), new Dictionary<string, List<BitEnumerationItem>>(), out error).ToDictionary(D => D.Name);

            // SignedInteger of size 4 becomes Int32 of length 4, while Double with size 0 takes
            // the type's own 8 bytes.
            Assert.Equal(new object[] { "Int32", 4 }, new object[] { definitions["offset"].DataType, definitions["offset"].Length });
            Assert.Equal(new object[] { "Double", 8 }, new object[] { definitions["total"].DataType, definitions["total"].Length });
        }

        [Fact]
        public void LoadConfiguration_BuildsVariableDefinitionsFromTheUidLayouts()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();

            var definitions = viewModel.LoadConfiguration().ToDictionary(D => D.Name);

            // The demo device's UID layouts give 10 definitions. The same call fills the
            // enumeration, bit item, response code and group collections checked below.
            Assert.Equal(10, definitions.Count);
            Assert.Equal(new object[] { "Packed", 6, "Tag" }, new object[] { definitions["tag"].DataType, definitions["tag"].Length, definitions["tag"].Label });
            Assert.Equal(new object[] { "Date", 3 }, new object[] { definitions["date"].DataType, definitions["date"].Length });
            Assert.Equal(new object[] { "Float", 4, "s" }, new object[] { definitions["damping"].DataType, definitions["damping"].Length, definitions["damping"].Unit });
            Assert.Equal("UInt8", definitions["transferFunction"].DataType);
            Assert.Equal("Square root", viewModel.EnumItemCollection["transferFunction"].Single(E => E.Value == 1).Label);
            Assert.Equal(3, viewModel.BitItemCollection["deviceSpecificStatus"].Count);
            // Response code 64 maps to a resource key here, not yet to text.
            Assert.Equal("res_err_64", viewModel.CommandResponseDictionary["64"]);
            Assert.Equal("Identification", viewModel.GroupList[0].Label);
        }

        [Fact]
        public void DownloadParametersFromDevice_ReadsTheValuesThroughTheHartCommands()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            var definitions = viewModel.LoadConfiguration();
            // Initialized by hand with the shipped commands only, unlike CreateDataSource, which
            // adds flags and extra commands.
            viewModel.HartDataSource.Initialize(viewModel.FilePath, viewModel.ItemCollection.CommandSection.Commands, viewModel.AssemblyInfo, definitions);
            var progress = new List<int>();

            // Each value is decoded from the reply of the command that holds it, e.g. tag as
            // Packed TANK01 and date as a DateTime.
            var results = viewModel.DownloadParametersFromDevice(definitions, new SynchronousProgress(P => progress.Add(P.PercentageComplete))).ToDictionary(R => R.Name);

            Assert.Equal("TANK01", results["tag"].GetValue());
            Assert.Equal("LEVEL SENSOR", results["descriptor"].GetValue());
            Assert.Equal(new DateTime(2026, 12, 14), results["date"].GetValue());
            Assert.Equal(100f, results["upperRange"].GetValue());
            Assert.Equal(1u, results["transferFunction"].GetValue());
            // The last report is 100 percent; SynchronousProgress records it before the call
            // returns.
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void LoadDeviceConfiguration_BuildsTheGroupsToPrint()
        {
            // The device implements neither command 13, read first, nor 140, read last.
            _Device.Device.CommandData.Remove(13);
            FDIUIControlViewModel viewModel = CreateViewModel();

            viewModel.LoadDeviceConfiguration();

            // Groups come in configuration order; Square root output is shown because the transfer
            // function reads as Square root.
            Assert.Equal(new[] { "Identification", "Output", "Device status", "Square root output" }, viewModel.ParameterGroups.Select(G => G.Header));
            // The configured message of response code 64 stands in for the value, also where a later command succeeds.
            Assert.Equal("Command not implemented by the device", Rows(viewModel, "Identification")["Tag"]);
            var output = Rows(viewModel, "Output");
            Assert.Equal("Square root", output["Transfer function"]);
            // Numbers are formatted in the current culture, with the unit after a space.
            Assert.Equal(100f.ToString(CultureInfo.CurrentCulture) + " bar", output["Upper range value"]);
            Assert.Equal(2.5f.ToString(CultureInfo.CurrentCulture) + " s", output["Damping"]);
            // Range unit gets no row of its own in the Output group.
            Assert.False(output.ContainsKey("Range unit"));
            // The set bits of the device status are listed by label, joined by a comma and space.
            Assert.Equal("Sensor failure, Simulation active", Rows(viewModel, "Device status")["Device status"]);
            Assert.Equal("Command not implemented by the device", Rows(viewModel, "Square root output")["Low flow cutoff"]);
            // Each failed parameter is also logged in ErrorCollection, in an entry ending with its
            // name and the message.
            Assert.Contains(viewModel.ErrorCollection, E => E.EndsWith("lowFlowCutoff: Command not implemented by the device"));
        }

        [Fact]
        public void LoadDeviceConfiguration_HidesAGroupWhoseConditionIsFalse()
        {
            // Byte 1 of command 15's data set to 0 makes the transfer function read as Linear, and
            // the group conditioned on Square root drops out.
            _Device.Device.CommandData[15][1] = 0;
            FDIUIControlViewModel viewModel = CreateViewModel();

            viewModel.LoadDeviceConfiguration();

            Assert.Equal("Linear", Rows(viewModel, "Output")["Transfer function"]);
            Assert.DoesNotContain(viewModel.ParameterGroups, G => G.Header == "Square root output");
        }

        [Fact]
        public void LoadDeviceConfiguration_LogsAMissingConfiguration()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            // This path is in the test folder, where no configuration file exists.
            viewModel.FilePath = Path.Combine(_Folder, "PrintConfiguration.xml");

            // The load fails without throwing. It leaves no groups, puts an error in
            // ErrorCollection and on the frame, and resets ReadingDeviceValue to false.
            viewModel.LoadDeviceConfiguration();

            Assert.Empty(viewModel.ParameterGroups);
            Assert.Contains(viewModel.ErrorCollection, E => E.Contains("Failed to load the device configuration"));
            Assert.Contains(_Frame.Messages, M => M.StartsWith("Failed to load the device configuration"));
            Assert.False(viewModel.ReadingDeviceValue);
        }

        [Fact]
        public void SaveAndClear_WriteTheLogToAFileAndEmptyIt()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            viewModel.UpdateLoggerInfo("first message");
            viewModel.UpdateLoggerInfo("second message");

            // Save has to come first: the file holds the two messages in order, one per line, and
            // Clear then leaves ErrorCollection empty.
            viewModel.GeneralCommandFunction("Save");
            viewModel.GeneralCommandFunction("Clear");

            string saved = Directory.GetFiles(_Folder, "VT5_HART_PrintUIP_Log_*.txt").Single();
            string[] lines = File.ReadAllLines(saved);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("second message", lines[1]);
            Assert.Empty(viewModel.ErrorCollection);
        }

        [Fact]
        public void Write_PacksTheWriteCommandAndTheDeviceStoresIt()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            viewModel.LoadDeviceConfiguration();

            // The write lands in the device's command 13 data, whose first 6 bytes hold the packed
            // tag.
            var results = viewModel.HartDataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("tag", new DataValue(DataType.String, "PUMP7")) });

            Assert.Equal(StatusCode.Ok, results.Single().StatusCode);
            // Descriptor and date are read first and written back unchanged.
            var stored = _Device.Device.CommandData[13];
            var tag = new HartParameter("tag", "Packed", 6, _Log);
            tag.Unpack(stored.Take(6).ToArray());
            Assert.Equal("PUMP7", tag.Value);
            // A fresh demo device supplies the original bytes after the tag for comparison.
            Assert.Equal(DemoDevice.Create().Device.CommandData[13].Skip(6), stored.Skip(6));
        }

        [Fact]
        public void Write_MapsTheDeviceResponseCodeToItsConfiguredMessage()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            viewModel.LoadDeviceConfiguration();
            // The demo device refuses writes; the data source maps its response code 7 to the
            // configured key res_err_7 as error text.
            _Device.Device.WriteProtected = true;

            var result = viewModel.HartDataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("tag", new DataValue(DataType.String, "PUMP7")) }).Single();

            Assert.True(result.IsStatusBad());
            Assert.Equal("7", result.DiagnosticInfo.SymbolicId);
            Assert.Equal("res_err_7", result.DiagnosticInfo.ErrorText.Text);
        }

        [Fact]
        public void WriteAndRead_ScaleTheUsersValue_AndCacheOnlyWhatTheDeviceTook()
        {
            FDIUIControlViewModel viewModel = CreateViewModel();
            // The device keeps damping at twice the user's value; command 34 writes lower range and damping.
            var scaling = (FDAConfiguration)((IDPIContainer)viewModel.DeviceModel).FDADeviceConfiguration;
            // damping's entry in the device model's configuration now has scaling factor 2 by
            // Multiplication, so the device value is the user's value times 2.
            scaling.VariableDefinitions["damping"] = new VariableDefinition { Name = "damping", ScalingFactor = "2", Operation = "Multiplication" };
            HartDataSource dataSource = CreateDataSource(viewModel, CreateCommand("write", "34", new List<RequestParam>
            {
                new RequestParam { Name = "lowerRange", Position = 0, DataType = "Float", Length = 4 },
                new RequestParam { Name = "damping", Position = 4, DataType = "Float", Length = 4 }
            }));
            var damping = new DpiList<ReadSpecifier> { new ReadSpecifier("damping") };

            // The device doesn't implement command 34: the tag is written, the damping isn't.
            var results = dataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("tag", new DataValue(DataType.String, "PUMP7")), new WriteSpecifier("damping", new DataValue(DataType.Float, 1.5f)) });
            // Results come in request order: the tag write succeeds and the damping write fails.
            Assert.Equal(new[] { false, true }, results.Select(R => R.IsStatusBad()));
            // The device still holds 2.5, read back as 2.5 / 2 = 1.25, so the failed 1.5 was not
            // cached.
            Assert.Equal(1.25f, dataSource.Read(damping).Single().GetValue());

            // Write command 34 is now answered, and its request is stored in command 15's data
            // from byte 7. lowerRange at position 0 lands at byte 7, and damping at position 4
            // lands at byte 11.
            _Device.Device.WriteCommands[34] = new KeyValuePair<ushort, int>(15, 7);
            Assert.Equal(StatusCode.Ok, dataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("damping", new DataValue(DataType.Float, 1.5f)) }).Single().StatusCode);
            // 1.5 × 2 = 3.0, which packs as the big-endian float 40 40 00 00. Reading it back
            // divides by 2 and gives 1.5.
            Assert.Equal(new byte[] { 0x40, 0x40, 0, 0 }, _Device.Device.CommandData[15].Skip(11).Take(4));
            Assert.Equal(1.5f, dataSource.Read(damping).Single().GetValue());

            // Writing the lower range sends the damping read back, at the device's value.
            dataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("lowerRange", new DataValue(DataType.Float, 5f)) });
            // Lower range 5.0 packs to 40 A0 00 00. The damping bytes stay 40 40 00 00, which is
            // 3.0, so the cached value is not doubled again.
            Assert.Equal(new byte[] { 0x40, 0xA0, 0, 0, 0x40, 0x40, 0, 0 }, _Device.Device.CommandData[15].Skip(7).Take(8));
        }

        [Theory]
        [InlineData(201, StatusCode.Ok, new byte[] { 0x01, 0x00, 0x06 })]
        // The device doesn't implement command 202, so the field the bit shares can't be read.
        [InlineData(202, StatusCode.Bad, new byte[] { 0x01, 0x00, 0x02 })]
        public void Write_SetsABitOfAThreeByteField_AndSendsNothingWhenItCantBePacked(int readCommand, StatusCode status, byte[] stored)
        {
            // Read command 201 returns these bytes for flags, and write command 200 stores its
            // request over them from byte 0.
            _Device.Device.CommandData[201] = new byte[] { 0x01, 0x00, 0x02 };
            _Device.Device.WriteCommands[200] = new KeyValuePair<ushort, int>(201, 0);
            var flags = new Param { Name = "flags", Position = 0, DataType = "UInt24", Length = 3 };
            // alarm shares position 0 with flags; ShiftRight 2 puts it at bit 2, value 0x04, of
            // the field's last byte.
            var request = new List<RequestParam>
            {
                new RequestParam { Name = "flags", Position = 0, DataType = "UInt24", Length = 3 },
                new RequestParam { Name = "alarm", Position = 0, DataType = "Bit", Length = 1, ShiftRight = 2 }
            };
            HartDataSource dataSource = CreateDataSource(CreateViewModel(), CreateCommand("read", readCommand.ToString(), new List<RequestParam>(), flags), CreateCommand("write", "200", request, flags));

            // To pack alarm, the data source needs the current flags. With read command 201 it
            // gets 01 00 02, sets the bit and stores 01 00 06. With read command 202 the read
            // fails, the result is Bad, and the stored bytes stay unchanged.
            var result = dataSource.Write(new DpiList<WriteSpecifier> { new WriteSpecifier("alarm", new DataValue(DataType.Boolean, true)) }).Single();

            Assert.Equal(status, result.StatusCode);
            Assert.Equal(stored, _Device.Device.CommandData[201]);
        }

        /// <summary>Reports on the caller's thread, so a test sees every report.</summary>
        private class SynchronousProgress : IProgress<ProgressReportModel>
        {
            private readonly Action<ProgressReportModel> _Handler;

            public SynchronousProgress(Action<ProgressReportModel> handler)
            {
                _Handler = handler;
            }

            public void Report(ProgressReportModel value)
            {
                // The handler runs inside Report, before the reporting call returns.
                _Handler(value);
            }
        }
    }
}
