/*
 * Tests build a TestHost with enumerations and variables, take the bindable data item that the
 * controller creates for a variable, and check EnumDataItem's value, label text and hot state. The
 * data item class is named per variable by an assembly-qualified type string. The special-enum
 * test fills its labels from device string variables and writes back a remembered value, so it
 * polls with TestHost.Eventually.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Tests
{
    using System.Linq;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.DataAccess;
    using Xunit;

    /// <summary>The enumeration data items: selecting an item, showing its label, and labels read from the device.</summary>
    public class DataItemTests
    {
        /// <summary>
        /// Assembly-qualified type names given to AddVariable as the class of the variable's data
        /// item.
        /// </summary>
        private const string EnumDataItemType = "FSx4xx_HART_DiagnosticsHistoryUIP.Control.EnumDataItem, FSx4xx_HART_DiagnosticsHistoryUIP.Control";
        private const string SpecialEnumType = "FSx4xx_HART_DiagnosticsHistoryUIP.Control.BindableSpecialEnumVariable, FSx4xx_HART_DiagnosticsHistoryUIP.Control";

        [Fact]
        public void EnumDataItem_AnEnumItemArgumentSelectsThatItem()
        {
            using (var host = new TestHost())
            {
                // Pairs value 1 with the label mA and value 2 with the label %.
                host.AddEnumeration("unit_enum", "1", "mA", "2", "%");
                host.AddVariable("pv_unit", 2u, "UInt32", "unit_enum", EnumDataItemType);
                var item = (EnumDataItem)host.Controller.GetOrCreateBindableDataItem("pv_unit");

                // The item for value 2 is looked up as "unit_enum2", so setting it gives the value
                // 2u.
                item.SetValue(item.GetEnumItem("unit_enum2"));
                Assert.Equal(2u, item.Value);

                // A manual value set with true must also update Text to the item's label and mark
                // the item hot.
                item.SetManualValue(item.GetEnumItem("unit_enum1"), true);
                Assert.Equal(1u, item.Value);
                Assert.Equal("mA", item.Text);
                Assert.True(item.IsHot);
            }
        }

        [Fact]
        public void EnumDataItem_AValueBoxedApartFromTheItemsShowsTheItemsLabel()
        {
            using (var host = new TestHost())
            {
                host.AddEnumeration("unit_enum", "1", "mA", "2", "%");
                host.AddVariable("pv_unit", 2u, "UInt32", "unit_enum", EnumDataItemType);
                var item = (EnumDataItem)host.Controller.GetOrCreateBindableDataItem("pv_unit");

                // A freshly boxed 2u is not the item's own object, so the label must be found by
                // comparing values.
                item.SetDataItemValue(2u);

                Assert.Equal("%", item.Text);
            }
        }

        [Fact]
        public void SpecialEnumVariable_AddsEachSpecialItemOnceWithItsDeviceLabelAndWritesBackTheRememberedValue()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("unit_index", (byte)5, "UInt8");
                host.AddVariable("unit_custom1", "Custom A", "String");
                host.AddVariable("unit_custom2", "Custom B", "String");
                // unit_index is the remembered item, and the later assert expects its value 5 to
                // be written back as 5u.
                var enumeration = new EnumerationDefinition { Name = "special_enum", RememberableItem = "unit_index" };
                enumeration.Add(new EnumItemDefinition { Name = "unit_custom1", Value = "10", SpecialEnumName = "unit_custom1" });
                enumeration.Add(new EnumItemDefinition { Name = "unit_custom2", Value = "11", SpecialEnumName = "unit_custom2" });
                ((FDAConfiguration)host.Model.FDADeviceConfiguration).Enumerations["special_enum"] = enumeration;
                host.AddVariable("pv_unit", (byte)10, "UInt8", "special_enum", SpecialEnumType);

                var item = (EnumDataItem)host.Controller.GetOrCreateBindableDataItem("pv_unit");

                // Eventually polls because the labels come from the device. The entries are
                // sorted, so each special item must appear exactly once, whatever the order.
                Assert.True(TestHost.Eventually(() => string.Join(",", item.Enumeration.ToArray().Select(e => e.Name + "=" + e.Value + ":" + e.Text).OrderBy(s => s))
                    == "unit_custom1=10:Custom A,unit_custom2=11:Custom B"));
                // The remembered value is written back as the variable's unsigned value.
                Assert.True(TestHost.Eventually(() => 5u.Equals(host.Device.GetParameter("unit_index"))));
            }
        }
    }
}
