/*
 * Reads device parameters through the base service's asynchronous read and waits on each read
 * before collecting its results. One method reads a write-protect value and records in a public
 * flag whether the device answered. Another builds one variable definition per read result, either
 * from the parameter's XML layout or, when that value can't be read, from four follow-up attribute
 * reads. A third returns the label of the first result. The definition builder fills caller-owned
 * dictionaries of enumeration and bit items, so repeated calls share entries by parameter name.
 */
using Fdi.DeviceAccess;
using Fdi.Frame;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Log;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.DataValues;
using uFdiUIP.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using uFdiUIP.Core.Configuration;



namespace VT5_HART_ImportExportUIP
{
    /// <summary>
    /// Adds blocking wrappers around the base service's BeginRead/EndRead pair; every public method
    /// issues a read, waits on its handle and then inspects the returned list.
    /// </summary>
    public class FdiDeviceModel : FdiDeviceModelService
    {

        #region Fields
        /// <summary>
        /// Receives the failure text from CreateVariableDefinition, with a general error log type.
        /// </summary>
        private ILogger _Log;
        private IDeviceAccess _Device;
        /// <summary>
        /// Frame whose UI shows a message box when CreateVariableDefinition fails.
        /// </summary>
        private IFrame _IFrame;
        /// <summary>
        /// Starts true. ReadSWWriteProtect sets it to false when the first result is bad and has no
        /// diagnostic info, and back to true on any other non-null result list; a null list leaves
        /// it unchanged.
        /// </summary>
        public bool communication = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FdiDeviceModel"/> class.
        /// </summary>
        /// <param name="deviceAccess">The device access.</param>
        /// <param name="log">The log.</param>
        public FdiDeviceModel(IDeviceAccess deviceAccess, ILogger log, IFrame frame)
            : base(deviceAccess, log)
        {
            // Keeps its own references alongside those passed to the base constructor.
            _Log = log;
            _Device = deviceAccess;
            _IFrame = frame;
        }

        /// <summary>
        /// Retrieve current Value of SWWRITEPROTECT attribute
        /// </summary>
        public bool ReadSWWriteProtect(DpiList<ReadSpecifier> itemsToBrowse)
        {
            // The read covers both offline and online mode at normal priority. BeginRead returns
            // at once, so the wait below is what makes this method blocking.
            var asyncResult = BeginRead(new OperationContext() { OperationMode = OperationMode.Offline | OperationMode.Online, Priority = Priorities.Normal },
                                               itemsToBrowse,
                                               true,
                                               1000,
                                               null,
                                               null);
            asyncResult.AsyncWaitHandle.WaitOne();
            // EndRead is only reached after the handle is signalled, so it collects a finished
            // read.
            DpiList<ReadResult> results = this.EndRead(asyncResult);

            // A null list means no answer at all; the method returns false without touching the
            // communication flag.
            if (results == null)
            {
                return false;
            }
            else if (results[0].IsStatusBad() && results[0].DiagnosticInfo == null)
            {
                // Only the first result is examined. A bad status with no diagnostic info counts
                // as lost communication; a bad status that does carry diagnostic info falls
                // through to the value check below.
                communication = false;
                return false;
            }
            else
            {
                communication = true;
                // Write protection is on only when the value's text is exactly "1"; for example
                // "0", "01" or an empty string all give false.
                if (results[0].GetValue().ToString().Equals("1"))
                    return true;
                else
                    return false;
            }
        }


        /// <summary>
        /// Builds one definition per read result, in result order. It returns null on a null result
        /// list, when all four attribute reads for one item fail, or on any exception. errorMessage
        /// is set from the exception text in the catch and stays empty in the other cases.
        /// </summary>
        public List<VariableDefinition> CreateVariableDefinition(DpiList<ReadSpecifier> itemsToBrowse, Dictionary<String, int> parameterLengthDictionary,
            Dictionary<String, List<EnumerationItem>> enumItemCollection, Dictionary<String, List<BitEnumerationItem>> bitItemCollection, out string errorMessage)
        {
            try
            {
                List<VariableDefinition> VarList = new List<VariableDefinition>();
                errorMessage = string.Empty;

                var asyncResult = BeginRead(new OperationContext() { OperationMode = OperationMode.Offline | OperationMode.Online, Priority = Priorities.Normal },
                                                   itemsToBrowse,
                                                   true,
                                                   1000,
                                                   null,
                                                   null);
                asyncResult.AsyncWaitHandle.WaitOne();
                DpiList<ReadResult> results = this.EndRead(asyncResult);

                if (results == null)
                {
                    return null;
                }

                // Results whose value is missing or whose status is bad take the attribute-read
                // path below; all others carry a UID layout XML that the else branch deserializes.
                foreach (ReadResult rr in results)
                {
                    VariableDefinition vd = new VariableDefinition();

                    if (rr.Value == null || rr.IsStatusBad())
                    {
                        List<EnumerationItem> enumItems = new List<EnumerationItem>();
                        DpiList<ReadSpecifier> itemsToBrowse1 = new DpiList<ReadSpecifier>();
                        // For example a read name of "/ParameterSet/temp/UID" gives the name
                        // "temp", and the attribute reads below target "/ParameterSet/temp".
                        String label_name = rr.Name.Replace("/ParameterSet/", string.Empty).Replace("/UID", string.Empty);
                        ReadSpecifier lbl = new ReadSpecifier(rr.Name.Replace("/UID", string.Empty), string.Empty, AttributeType.LABEL);
                        ReadSpecifier data = new ReadSpecifier(rr.Name.Replace("/UID", string.Empty), string.Empty, AttributeType.DATA_TYPE);
                        ReadSpecifier enumv = new ReadSpecifier(rr.Name.Replace("/UID", string.Empty), string.Empty, AttributeType.DESCRIPTIVE_ENUM_LIST);
                        ReadSpecifier size = new ReadSpecifier(rr.Name.Replace("/UID", string.Empty), string.Empty, AttributeType.EU_INFO);
                        // The order of these four adds fixes the result indexes used below: 0
                        // label, 1 data type, 2 enumeration list, 3 engineering unit info.
                        itemsToBrowse1.Add(lbl);
                        itemsToBrowse1.Add(data);
                        itemsToBrowse1.Add(enumv);
                        itemsToBrowse1.Add(size);

                        var asyncResult1 = BeginRead(new OperationContext() { OperationMode = OperationMode.Offline | OperationMode.Online, Priority = Priorities.Normal },
                                                       itemsToBrowse1,
                                                       true,
                                                       1000,
                                                       null,
                                                       null);
                        // Each such item blocks on its own nested read before the loop moves on.
                        asyncResult1.AsyncWaitHandle.WaitOne();
                        DpiList<ReadResult> results1 = this.EndRead(asyncResult1);

                        vd.Name = label_name;

                        // If none of the four attributes can be read, the whole build is abandoned
                        // and null is returned, dropping the definitions already collected.
                        if (results1[0].IsStatusBad() && results1[1].IsStatusBad() && results1[2].IsStatusBad() && results1[3].IsStatusBad())
                        {
                            return null;
                        }

                        if (results1[0].IsStatusGood())
                        {
                            vd.Label = results1[0].Value.Value.ToString();
                        }

                        if (results1[1].IsStatusGood())
                        {
                            // The data type attribute is parsed as an integer code: 1 maps to a
                            // one-byte UInt8, 2 and 3 both to a two-byte UInt16, 4 to a four-byte
                            // Float; 5 and 6 match no case and leave type and length as set so
                            // far.
                            int dType = int.Parse(results1[1].Value.Value.ToString());
                            switch (dType)
                            {
                                case 1:
                                    vd.DataType = "UInt8";
                                    vd.Length = 1;
                                    break;

                                case 2:
                                    vd.DataType = "UInt16";
                                    vd.Length = 2;
                                    break;

                                case 3:
                                    vd.DataType = "UInt16";
                                    vd.Length = 2;
                                    break;

                                case 4:
                                    vd.DataType = "Float";
                                    vd.Length = 4;
                                    break;
                            }

                            // Codes above 6 are taken as strings. A length from the caller's
                            // dictionary wins, and a dictionary length of 1 turns the type into
                            // UInt8; otherwise the length is the code minus one, so code 10 gives
                            // a String of 9.
                            if (dType > 6)
                            {
                                vd.DataType = "String";
                                if (parameterLengthDictionary.ContainsKey(vd.Name))
                                {
                                    vd.Length = parameterLengthDictionary[vd.Name];
                                    if (vd.Length==1)
                                    {
                                        vd.DataType = "UInt8";
                                    }
                                }
                                else
                                {
                                    vd.Length = dType - 1;
                                }
                            }
                        }

                        // This block runs after the data type block, so a readable enumeration
                        // list overrides the type to UInt8 with a length of 1.
                        if (results1[2].IsStatusGood())
                        {
                            ArrayValue<DataValue> arrvalue = results1[2].Value as ArrayValue<DataValue>;
                            int avalcount = arrvalue.Value.Count;
                            enumItems.Clear();
                            for (int i = 0; i < avalcount; i++)
                            {
                                EnumEntry enumentity = arrvalue.Value[i].Value as EnumEntry;
                                // Index and label go through their string forms; an index that
                                // doesn't fit an unsigned 16-bit value makes UInt16.Parse throw,
                                // which ends in the catch below.
                                UInt16 enumIndex = UInt16.Parse(enumentity.Index.ToString());
                                string enumLabel = enumentity.Label.Text.ToString();
                                enumItems.Add(new EnumerationItem() { Label = enumLabel, Value = enumIndex });
                            }

                            // The shared collection keeps the first list stored under a name; when
                            // the name is already present, this definition gets no Enum reference.
                            if (!enumItemCollection.ContainsKey(vd.Name))
                            {
                                enumItemCollection.Add(vd.Name, enumItems);
                                vd.Enum = vd.Name + "_enum";
                            }
                            vd.DataType = "UInt8";
                            vd.Length = 1;
                        }

                        if (results1[3].IsStatusGood())
                        {
                            var euinfo = results1[3].Value.Value;
                            // The unit is the display name of the engineering unit info.
                            vd.Unit = (euinfo as EUInfo).DisplayName.Text;
                        }

                        VarList.Add(vd);
                    }
                    else
                    {
                        // The UID value holds XML that deserializes into a layout giving the
                        // parameter's node path, label, unit and UI template.
                        UidLayoutInformation upr = Serializer<UidLayoutInformation>.DeserializeXmlText(rr.Value.ValXml.ToString());

                        // In this branch the name comes from the layout's node path rather than
                        // from the read name.
                        vd.Name = upr.Parameter.NodePath.Replace("/ParameterSet/", string.Empty);
                        vd.Label = upr.Parameter.Label;

                        // The four octet parameters of an address share one label, so hostAddress1
                        // through hostAddress4 all read "Host IP Address". The checks are
                        // independent, so a name matching several groups keeps the label of the
                        // last one.
                        if ((rr.Name.Contains("hostAddress1")) || (rr.Name.Contains("hostAddress2")) ||
                            (rr.Name.Contains("hostAddress3")) || (rr.Name.Contains("hostAddress4")))
                        {
                            vd.Label = "Host IP Address";
                        }
                        if ((rr.Name.Contains("subnetMask1")) || (rr.Name.Contains("subnetMask2")) ||
                            (rr.Name.Contains("subnetMask3")) || (rr.Name.Contains("subnetMask4")))
                        {
                            vd.Label = "Subnet Mask";
                        }
                        if ((rr.Name.Contains("gatewayAddress1")) || (rr.Name.Contains("gatewayAddress2")) ||
                            (rr.Name.Contains("gatewayAddress3")) || (rr.Name.Contains("gatewayAddress4")))
                        {
                            vd.Label = "Gateway IP Address";
                        }
                        if ((rr.Name.Contains("ntpServer1Address1")) || (rr.Name.Contains("ntpServer1Address2")) ||
                            (rr.Name.Contains("ntpServer1Address3")) || (rr.Name.Contains("ntpServer1Address4")))
                        {
                            vd.Label = "NTPserver1 IP Address";
                        }
                        if ((rr.Name.Contains("ntpServer2Address1")) || (rr.Name.Contains("ntpServer2Address2")) ||
                            (rr.Name.Contains("ntpServer2Address3")) || (rr.Name.Contains("ntpServer2Address4")))
                        {
                            vd.Label = "NTPserver2 IP Address";
                        }
                        if ((rr.Name.Contains("dns1Address1")) || (rr.Name.Contains("dns1Address2")) ||
                            (rr.Name.Contains("dns1Address3")) || (rr.Name.Contains("dns1Address4")))
                        {
                            vd.Label = "DNS1 IP Address";
                        }
                        if ((rr.Name.Contains("dns2Address1")) || (rr.Name.Contains("dns2Address2")) ||
                            (rr.Name.Contains("dns2Address3")) || (rr.Name.Contains("dns2Address4")))
                        {
                            vd.Label = "DNS2 IP Address";
                        }
                        // A null unit leaves the definition's unit as it was.
                        if (upr.Parameter.Unit != null)
                        {
                            vd.Unit = upr.Parameter.Unit;
                        }

                        // The UI template branches are tried in the order date, string,
                        // arithmetic, enumeration, bit enumeration, and only the first non-null
                        // one applies; a date gets a length of 3.
                        if (upr.Parameter.UITemplate.DateTime != null)
                        {
                            vd.Length = 3;
                            vd.DataType = "Date";
                        }

                        else if (upr.Parameter.UITemplate.String != null)
                        {
                            // The template's own type name is kept unless it is PACKED_ASCII,
                            // which becomes Packed, or ASCII or VISIBLE, which become String.
                            vd.DataType = upr.Parameter.UITemplate.String.DataType;
                            if (upr.Parameter.UITemplate.String.DataType == "PACKED_ASCII")
                            {
                                vd.DataType = "Packed";
                            }
                            else if (upr.Parameter.UITemplate.String.DataType == "ASCII" || upr.Parameter.UITemplate.String.DataType == "VISIBLE")
                            {
                                vd.DataType = "String";
                            }

                            // A caller-supplied length overrides the template size.
                            if (parameterLengthDictionary.ContainsKey(vd.Name))
                            {
                                vd.Length = parameterLengthDictionary[vd.Name];
                            }
                            else
                            {
                                vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                            }
                        }

                        else if (upr.Parameter.UITemplate.Arithmetic != null)
                        {
                            // The arithmetic type is compared by its string form. For unsigned
                            // integers the template size picks the width by its text, so a size of
                            // 3 gives UInt24.
                            string dataType = upr.Parameter.UITemplate.Arithmetic.DataType.ToString();
                            if (dataType == "UnsignedInteger")
                            {
                                string templateSize = upr.Parameter.UITemplate.UiTemplateSize.ToString();
                                if (templateSize == "4")
                                {
                                    vd.DataType = "UInt32";
                                }
                                else if (templateSize == "2")
                                {
                                    vd.DataType = "UInt16";
                                }
                                else if (templateSize == "3")
                                {
                                    vd.DataType = "UInt24";
                                }
                                else if (templateSize == "1")
                                {
                                    vd.DataType = "UInt8";
                                }

                                // A template size of 0 falls back to a two-byte UInt16. A nonzero
                                // size outside 1 to 4 sets no type but still becomes the length.
                                if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                                {
                                    vd.DataType = "UInt16";
                                    vd.Length = 2;
                                }
                                else
                                {
                                    vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                                }
                            }

                            else if (dataType == "FloatingPoint")
                            {
                                // Floats default to four bytes when the template size is 0.
                                vd.DataType = "Float";

                                if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                                {
                                    vd.Length = 4;
                                }
                                else
                                {
                                    vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                                }
                            }

                            else if (dataType == "Integer")
                            {
                                // Integer and SignedInteger get the same handling: a two-byte
                                // Int16 when the size is 0, otherwise a type named after the size.
                                vd.DataType = "Int16";

                                if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                                {
                                    vd.Length = 2;
                                }
                                else
                                {
                                    vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                                    // The signed type of the size, as for unsigned integers.
                                    vd.DataType = vd.Length == 1 ? "Int8" : vd.Length == 3 ? "Int24" : vd.Length == 4 ? "Int32" : "Int16";
                                }
                            }
                            else if (dataType == "Double")
                            {
                                // Doubles default to eight bytes when the template size is 0.
                                vd.DataType = "Double";
                                if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                                {
                                    vd.Length = 8;
                                }
                                else
                                {
                                    vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                                }
                            }
                            else if(dataType=="SignedInteger")
                            {
                                vd.DataType = "Int16";

                                if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                                {
                                    vd.Length = 2;
                                }
                                else
                                {
                                    vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                                    // The signed type of the size, as for unsigned integers.
                                    vd.DataType = vd.Length == 1 ? "Int8" : vd.Length == 3 ? "Int24" : vd.Length == 4 ? "Int32" : "Int16";
                                }

                            }

                            // Display and edit formats are only copied for arithmetic templates.
                            if (upr.Parameter.DisplayFormat != null)
                            {
                                vd.DisplayFormat = upr.Parameter.DisplayFormat;
                            }
                            if (upr.Parameter.EditFormat != null)
                            {
                                vd.Formatter = upr.Parameter.EditFormat;
                            }
                        }


                        else if (upr.Parameter.UITemplate.Enumeration != null)
                        {
                            // The XML is rewritten to wrap the enumeration's children in an
                            // EnumerationItems element, so <Enumeration><X/></Enumeration> becomes
                            // <Enumeration><EnumerationItems><X/></EnumerationItems></Enumeration>,
                            // and the second deserialization can read them into the
                            // EnumerationItems list.
                            String xml = rr.Value.ValXml.ToString().Replace("<Enumeration>", "<Enumeration><EnumerationItems>").Replace("</Enumeration>", "</EnumerationItems></Enumeration>");

                            UidLayoutInformation enumStructure = Serializer<UidLayoutInformation>.DeserializeXmlText(xml);

                            if (!enumItemCollection.ContainsKey(vd.Name))
                            {
                                enumItemCollection.Add(vd.Name, enumStructure.Parameter.UITemplate.Enumeration.EnumerationItems);
                                vd.Enum = vd.Name + "_enum";
                            }

                            // With a dictionary length, 1 selects UInt8 and 2 selects UInt16, and
                            // any other length sets no type. Without a dictionary entry the
                            // enumeration is one byte.
                            if (parameterLengthDictionary.ContainsKey(vd.Name))
                            {
                                vd.Length = parameterLengthDictionary[vd.Name];
                                if (vd.Length == 2)
                                {
                                    vd.DataType = "UInt16";
                                }
                                if (vd.Length == 1)
                                {
                                    vd.DataType = "UInt8";
                                }
                            }
                            else
                            {
                                vd.DataType = "UInt8";
                                vd.Length = 1;
                            }
                        }

                        else if (upr.Parameter.UITemplate.BitEnumeration != null)
                        {
                            // Same wrapping as for enumerations, using a BitEnumerationItems
                            // element inside BitEnumeration.
                            String xml = rr.Value.ValXml.ToString().Replace("<BitEnumeration>", "<BitEnumeration><BitEnumerationItems>").Replace("</BitEnumeration>", "</BitEnumerationItems></BitEnumeration>");

                            UidLayoutInformation bitStructure = Serializer<UidLayoutInformation>.DeserializeXmlText(xml);

                            // Bit enumerations go into their own collection and are referenced
                            // with a "_bit" suffix instead of "_enum".
                            if (!bitItemCollection.ContainsKey(vd.Name))
                            {
                                bitItemCollection.Add(vd.Name, bitStructure.Parameter.UITemplate.BitEnumeration.BitEnumerationItems);
                                vd.Enum = vd.Name + "_bit";
                            }

                            // The type stays UInt8 here even when a nonzero template size gives a
                            // longer length.
                            vd.DataType = "UInt8";
                            if (upr.Parameter.UITemplate.UiTemplateSize == 0)
                            {
                                vd.Length = 1;
                            }
                            else
                            {
                                vd.Length = (int)upr.Parameter.UITemplate.UiTemplateSize;
                            }
                        }

                        VarList.Add(vd);
                    }


                }
                return VarList;
            }

            catch (Exception ex)
            {
                // Any exception, including failed parses and casts above, is shown to the user,
                // logged and passed out through errorMessage, and the partial list is dropped.
                _IFrame.FrameUi.ShowMessageBox(string.Format("Failed to Read Device Configuration {0}", ex.Message));
                _Log.Error("FdiDeviceModel::CreateVariableDefinition: " + ex.Message,LogType.GeneralErrorWarning);
                errorMessage = ex.Message.ToString();
                return null;
            }
        }

        /// <summary>
        /// Reads the given items and returns the label from the first result's UID layout, or an
        /// empty string when the result list is null or empty. The return type is object, but every
        /// path returns a string.
        /// </summary>
        public object CheckDeviceAccess(DpiList<ReadSpecifier> itemsToBrowse)
        {
            var asyncResult = BeginRead(new OperationContext() { OperationMode = OperationMode.Offline | OperationMode.Online, Priority = Priorities.Normal },
                                               itemsToBrowse,
                                               true,
                                               1000,
                                               null,
                                               null);
            asyncResult.AsyncWaitHandle.WaitOne();
            DpiList<ReadResult> results = this.EndRead(asyncResult);

            if (results == null)
            {
                return string.Empty;
            }
            else
            {
                // The return inside the loop means only the first result is ever deserialized.
                foreach (ReadResult rr in results)
                {
                    UidLayoutInformation upr = Serializer<UidLayoutInformation>.DeserializeXmlText(rr.Value.ValXml.ToString());
                    return upr.Parameter.Label;
                }
                return string.Empty;
            }
        }
    }
    #endregion
}
