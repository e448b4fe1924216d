/*
 * Converts one device parameter between a .NET value and its raw bytes, keyed by the data type
 * string in _DataType. Pack reads _Value and returns a new buffer of _Length bytes, with
 * multi-byte numbers written most significant byte first. Unpack reads those bytes back into
 * _Value. Both rely on state set up in the Parameter base, such as _Length, _BitPosition, _Bitmask
 * and the shift amounts. For the Bit type, and for Byte or UInt8 tied to a process item, Pack
 * merges the value into _ProcessItemValue and leaves the buffer zeroed. Failures are logged rather
 * than thrown, so a caller gets a zeroed or partly filled buffer, or an unchanged _Value.
 */
using System;
using System.Linq;
using System.Text;
using uFdiUIP.Core;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Formatters;

namespace VT5_HART_ImportExportUIP
{
    /// <summary>
    /// Each instance handles a single field. Pack and Unpack must agree on byte order and bit
    /// layout, so a change to one case usually needs the matching change in the other method.
    /// </summary>
    public class HartParameter : Parameter
    {
        public HartParameter(string name, string dataType, int length, ILogger logger) : base(name, dataType, length, logger)
        {
        }
       
        /// <summary>
        /// Pack Api Overrides the Default Pack api Of Parameter Class
        /// </summary>
        public override byte[] Pack()
        {
            // Every early return hands back this zero-filled array, so a failed conversion still
            // yields _Length bytes rather than null.
            byte[] Buffer = new byte[_Length];
            if (_Value == null)
            {
                _Log.Error($"HartParameter:: Pack :Failed to pack the data. Value is null for the parameter {_Name}");
                return Buffer;
            }
            try
            {
                switch (_DataType)
                {
                    case "Bit":
                        // The cast requires _Value to be a boxed bool. Any other type throws
                        // InvalidCastException, which the catch below logs.
                        int result = Convert.ToInt32((bool)_Value);
                        int newValue = 0;
                        // _ProcessItemValue is the word that this bit lives in. Its current
                        // contents are read so that the other bits survive the update.
                        bool isPacked = int.TryParse(_ProcessItemValue.ToString(), out newValue);
                        if (!isPacked)
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to parse processItemValue for the Parameter {_Name}");
                            break;
                        }

                        // Example: with _BitPosition 3 the mask is 0x08. A true value on a current
                        // word of 0x05 gives 0x0D, and a false value on 0x0D gives 0x05 again.
                        int bitMask = 1 << _BitPosition;

                        if (result == 1)// if bit is set 
                            result = newValue | bitMask;
                        else if (result == 0)// if bit is Clear
                            result = newValue & ~bitMask;

                        // Only _ProcessItemValue changes here, and Buffer is returned all zeros,
                        // so the bit reaches the device through the process item and not through
                        // this buffer.
                        _ProcessItemValue = result;
                        break;
                    case "Bool":
                        bool booleanResult = false;
                        // Parsing goes through ToString, so both a boxed bool and the text "True"
                        // or "false" are accepted. Any nonzero number is rejected.
                        if (!bool.TryParse(_Value.ToString(), out booleanResult))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to bool type for the parameter {_Name}");
                            return Buffer;
                        }
                        Buffer[0] = booleanResult ? (byte)1 : (byte)0;
                        break;
                    case "Byte":
                    case "UInt8":
                        byte u8Value = 0;
                        // byte.TryParse rejects values outside 0 to 255. Example: "256" logs an
                        // error and returns the zero buffer.
                        if (!byte.TryParse(_Value.ToString(), out u8Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Byte type for the parameter {_Name}");
                            return Buffer;
                        }
                        // When the byte belongs to a process item, the value is merged into that
                        // item and Buffer stays zero. Otherwise the byte goes straight into
                        // Buffer[0].
                        if (!String.IsNullOrEmpty(ProcessItemName) && _ProcessItemValue != null)
                        {
                            int currentValue = 0;
                            bool procValResult = int.TryParse(_ProcessItemValue.ToString(), out currentValue);

                            if (!procValResult)
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to parse processItemValue for the Parameter {_Name}");
                                break;
                            }

                            // Without a mask the byte is the whole field, as in Unpack.
                            int packedResult = u8Value;
                            // Example: with a current value of 0xFF, _Bitmask 0x0C, ShiftLeft 2
                            // and a new value of 2, the result is (0xFF & 0xF3) | 0x08 = 0xFB.
                            if (_Bitmask != 0)
                            {
                                // Shift binds tighter than bitwise AND and OR, so this reads as
                                // (currentValue & ~_Bitmask) | (u8Value << ShiftLeft): the other
                                // fields' bits stay and this field's bits take the value.
                                packedResult = currentValue & ~_Bitmask | u8Value << ShiftLeft;
                            }
                            _ProcessItemValue = packedResult;
                        }
                        else
                            Buffer[0] = u8Value;
                        break;
                    case "UInt16":
                        ushort u16Value = 0;
                        if (!ushort.TryParse(_Value.ToString(), out u16Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to UInt16 type for the parameter {_Name}");
                            return Buffer;
                        }
                        // BitConverter returns bytes in machine order. On a little-endian machine
                        // the reverse puts the high byte first, so 0x1234 becomes 12 34.
                        byte[] u16Bytes = BitConverter.GetBytes(u16Value);
                        Array.Reverse(u16Bytes);
                        // _Length is used as the copy count, so a _Length larger than the two
                        // available bytes throws here, and the catch returns the zero buffer.
                        Array.Copy(u16Bytes, 0, Buffer, 0, _Length);
                        break;
                    case "UInt24":
                        UInt32 u24Value = 0;
                        // The value is parsed as a full 32-bit number and then trimmed to 24 bits.
                        // Anything above 0xFFFFFF loses its top byte.
                        if (!UInt32.TryParse(_Value.ToString(), out u24Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to UInt32 type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] u24Bytes = BitConverter.GetBytes(u24Value);
                        Array.Reverse(u24Bytes);
                        // Starting at index 1 skips the most significant byte of the reversed
                        // four. Example: 0x123456 reverses to 00 12 34 56, and 12 34 56 is copied.
                        Array.Copy(u24Bytes, 1, Buffer, 0, _Length);
                        break;
                    case "UInt32":
                        UInt32 u32Value = 0;
                        if (!UInt32.TryParse(_Value.ToString(), out u32Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to UInt32 type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] u32Bytes = BitConverter.GetBytes(u32Value);
                        Array.Reverse(u32Bytes);
                        Array.Copy(u32Bytes, 0, Buffer, 0, _Length);
                        break;
                    case "Int8":
                        sbyte I8Value = 0;
                        if (!sbyte.TryParse(_Value.ToString(), out I8Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Int8 type for the parameter {_Name}");
                            return Buffer;
                        }
                        // The sbyte is widened to short so that GetBytes can be used. After the
                        // reverse, index 1 holds the low byte, which is the two's complement form
                        // of the value. Example: -1 becomes 0xFF and -128 becomes 0x80.
                        byte[] I8Bytes = BitConverter.GetBytes((short)I8Value);
                        Array.Reverse(I8Bytes);
                        Buffer[0] = I8Bytes[1];
                        break;
                    case "Int16":
                        short i16Value = -1;
                        if (!Int16.TryParse(_Value.ToString(), out i16Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Int16 type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] i16Bytes = BitConverter.GetBytes(i16Value);
                        Array.Reverse(i16Bytes);
                        Array.Copy(i16Bytes, 0, Buffer, 0, _Length);
                        break;
                    case "Int24":
                        Int32 i24Value = -1;
                        // The value is parsed as Int32 and then trimmed to 24 bits. Values outside
                        // -8388608 to 8388607 lose their top byte and can change sign.
                        if (!Int32.TryParse(_Value.ToString(), out i24Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Int32 type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] i24Bytes = BitConverter.GetBytes(i24Value);
                        Array.Reverse(i24Bytes);
                        // Example: -2 is FF FF FF FE in big-endian order, and copying from index 1
                        // leaves FF FF FE, the 24-bit two's complement of -2.
                        Array.Copy(i24Bytes, 1, Buffer, 0, _Length);
                        break;
                    case "Int32":
                        Int32 i32Value = -1;
                        if (!Int32.TryParse(_Value.ToString(), out i32Value))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Int32 type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] i32Bytes = BitConverter.GetBytes(i32Value);
                        Array.Reverse(i32Bytes);
                        Array.Copy(i32Bytes, 0, Buffer, 0, _Length);
                        break;
                    case "Float":
                        Single floatValue = -1;
                        // TryParse uses the current culture, so the decimal separator expected in
                        // the text depends on the machine's settings.
                        if (!Single.TryParse(_Value.ToString(), out floatValue))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Single type for the parameter {_Name}");
                            return Buffer;
                        }
                        // These are the IEEE 754 single precision bytes, reversed to most
                        // significant first. Example: 1.0f is written 3F 80 00 00.
                        byte[] floatBytes = BitConverter.GetBytes(floatValue);
                        Array.Reverse(floatBytes);
                        Array.Copy(floatBytes, 0, Buffer, 0, _Length);
                        break;
                    case "Double":
                        Double doubleValue = -1;
                        if (!Double.TryParse(_Value.ToString(), out doubleValue))
                        {
                            _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to Single type for the parameter {_Name}");
                            return Buffer;
                        }
                        byte[] doubleBytes = BitConverter.GetBytes(doubleValue);
                        Array.Reverse(doubleBytes);
                        Array.Copy(doubleBytes, 0, Buffer, 0, _Length);
                        break;
                    case "String":
                        // Each character is cast to byte, which keeps only its low 8 bits. A
                        // character above U+00FF is therefore stored as a different byte.
                        char[] ch = Convert.ToString(_Value).ToCharArray();
                        Buffer = new byte[_Length];
                        // A shorter string leaves the trailing bytes zero. A longer one throws
                        // once Index reaches _Length, and because the catch returns this same
                        // array, the result is the first _Length characters.
                        for (int Index = 0; Index < ch.Length; Index++)
                            Buffer[Index] = (byte)ch[Index];
                        break;
                    case "Packed":
                        {
                            // Six-bit packing holds four characters in every three bytes. The text
                            // is upper-cased first because only the low six bits of each character
                            // are kept, so a lower-case letter would map to the wrong code.
                            string value = _Value != null ? _Value.ToString() : string.Empty;
                            value = value.ToUpper();
                            // Despite its name, this is the number of characters the field holds.
                            // Example: _Length 6 gives 48 / 6 = 8 characters, which is two passes
                            // of the loop below.
                            int totalBits = ((_Length * 8) / 6);

                            byte[] data = new Byte[value.Length];
                            char[] charArray = value.ToCharArray();
                            int index = 0, charArrayCount;

                            for (int count = 0; count < value.Length; count++)
                                data[count] = (count < value.Length) ? (byte)charArray[count] : (byte)' ';

                            charArrayCount = 0;

                            while (totalBits > 0)
                            {
                                UInt32 x = 0;
                                // Each pass shifts four six-bit codes into the low 24 bits of x.
                                // Missing characters are padded with 0x20, the six-bit code of a
                                // space, which Unpack trims off again.
                                for (int c = 0; c < 4; c++)
                                {
                                    x = x << 6;

                                    if (charArrayCount < value.Length)
                                        x |= (uint)(data[charArrayCount] & 0x3F);
                                    else
                                        x |= 0x20;

                                    charArrayCount++;
                                }

                                // Example: "AB" packs the codes 01, 02, 20 and 20 into x =
                                // 0x042820. GetBytes gives 20 28 04 00, and the loop below writes
                                // indexes 2 down to 0, so the buffer receives 04 28 20.
                                byte[] groupBytes = BitConverter.GetBytes(x);

                                for (int count = 2; count >= 0; count--)
                                {
                                    Buffer[index] = groupBytes[count];
                                    index++;
                                }

                                // The count drops by the four characters consumed in this pass.
                                // Text beyond the counted characters is silently ignored.
                                totalBits = totalBits - 4;
                            }
                            break;
                        }
                    case "Date":
                        {
                            if (base.Value == null)
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to pack the data value");
                                return Buffer;
                            }

                            DateTime date;
                            // DateTime.TryParse follows the current culture, so whether
                            // "03/04/2024" means March or April depends on the machine running the
                            // code.
                            if (!DateTime.TryParse(_Value.ToString(), out date))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to DateTime type for the parameter {_Name}");
                                return Buffer;
                            }

                            // The field is three bytes: day, month, and the year minus 1900.
                            // Example: 15 March 2024 is packed as 15, 3, 124.
                            byte unsignedByte;
                            if (!byte.TryParse((date.Day).ToString(), out unsignedByte))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {date.Day} to Byte type for the parameter {_Name}");
                                return Buffer;
                            }
                            Buffer[0] = unsignedByte;

                            if (!byte.TryParse((date.Month).ToString(), out unsignedByte))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {date.Day} to Byte type for the parameter {_Name}");
                                return Buffer;
                            }
                            Buffer[1] = unsignedByte;

                            int year = 0;

                            if (!int.TryParse((date.Year).ToString(), out year))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {date.Year} to Int32 type for the parameter {_Name}");
                                return Buffer;
                            }

                            int yearOffset = year - 1900;

                            // The year offset must fit a byte, so only years 1900 to 2155 pack.
                            // Outside that range the error path returns a buffer that already
                            // holds the day and the month.
                            if (!byte.TryParse((yearOffset).ToString(), out unsignedByte))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {yearOffset} to Byte type for the parameter {_Name}");
                                return Buffer;
                            }
                            Buffer[2] = unsignedByte;
                            break;
                        }
                    case "Time":
                        {
                            if (base.Value == null)
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to pack the data value of the parameter {Name}");
                                return Buffer;
                            }

                            DateTime time;
                            // Only the time of day is used. Whatever date the text carries is
                            // dropped.
                            if (!DateTime.TryParse(_Value.ToString(), out time))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {_Value} to DateTime type for the parameter {_Name}");
                                return Buffer;
                            }

                            int hours;
                            if (!int.TryParse((time.Hour).ToString(), out hours))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {time.Day} to Byte type for the parameter {_Name}");
                                return Buffer;
                            }

                            int minutes;
                            if (!int.TryParse((time.Minute).ToString(), out minutes))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {time.Day} to Byte type for the parameter {_Name}");
                                return Buffer;
                            }

                            int seconds = 0;
                            if (!int.TryParse((time.Second).ToString(), out seconds))
                            {
                                _Log.Error($"HartParameter:: Pack :Failed to convert value from {time.Year} to Int32 type for the parameter {_Name}");
                                return Buffer;
                            }

                            // The time is stored as seconds since midnight times 32000. Example:
                            // 01:00:00 gives 3600 * 32000 = 115200000, which is 0x06DDD000.
                            int packedValue = hours * 3600;
                            packedValue = packedValue + (minutes * 60);
                            packedValue = packedValue + seconds;
                            packedValue = packedValue * 32000;
                            // The bytes are written least significant first and then reversed, so
                            // a four-byte buffer holds 06 DD D0 00 for the example above.
                            for (int i = 0; i < Buffer.Length; i++)
                                Buffer[i] = (byte)((packedValue >> (i * 8)) & 0xFF);

                            Array.Reverse(Buffer);
                            break;
                        }
                    case "HexDecimal":
                        {
                            string stringBuffer = _Value.ToString();

                            // Every even index starts a two-digit hex pair. An odd-length string
                            // makes Substring throw, and Convert.ToByte throws on a non-hex digit.
                            // Both are caught below.
                            byte[] byteArray = Enumerable.Range(0, stringBuffer.Length)
                                                             .Where(x => x % 2 == 0)
                                                             .Select(x => Convert.ToByte(stringBuffer.Substring(x, 2), 16))
                                                             .ToArray();
                            // Written in the order of the text, as Unpack reads it back.

                            Array.Copy(byteArray, 0, Buffer, 0, Buffer.Length);
                        }
                        // Array.Copy copies Buffer.Length bytes, so the text must supply at least
                        // _Length bytes. Fewer makes the copy throw and leaves the buffer zero,
                        // and any extra bytes are dropped.
                        break;

                    default:
                        // This exception is caught a few lines below, so an unknown type is logged
                        // and Pack returns the zero buffer rather than throwing to the caller.
                        throw new NotImplementedException("Data Type not implemented");
                }
            }
            catch (Exception ex)
            {
                // The buffer returned after an exception may be partly filled, as in the String
                // case, or all zero.
                _Log.Exception("Parameter :: Pack : Exception has occured", ex);
            }
            return Buffer;

        }

        /// <summary>
        /// Unpack Api Overrides the Default Unpack api Of Parameter Class
        /// </summary>
        public override void Unpack(byte[] dataBuffer)
        {
            try
            {
                switch (_DataType)
                {
                    // Unlike Pack, this case sets _Value to a bool taken from the raw bytes. It
                    // does not use _ProcessItemValue.
                    case "Bit":
                        // Reads the raw field as a big-endian number, then tests the bit at
                        // _BitPosition.
                        if (_Length == 1)
                            _Value = dataBuffer[0];
                        else if (_Length == 2)
                        {
                            if (dataBuffer.Length >= _Length)
                            {
                                ushort buffer = 0;
                                buffer = dataBuffer[0];
                                buffer <<= 8;
                                buffer |= dataBuffer[1];
                                _Value = buffer;
                            }
                            else
                            {
                                // A two-byte field with too few bytes reads as false. A three- or
                                // four-byte field with too few bytes instead falls through to the
                                // bit test with _Value unchanged.
                                _Value = false;
                                return;
                            }
                        }
                        else if (_Length == 3)
                        {
                            if (dataBuffer.Length >= _Length)
                            {
                                UInt32 Buffer = 0;
                                for (int Index = 0; Index < _Length; Index++)
                                {
                                    Buffer <<= 8;
                                    Buffer |= dataBuffer[Index];
                                    _Value = Buffer;
                                }
                            }
                        }
                        else if (_Length == 4)
                        {
                            if (dataBuffer.Length >= _Length)
                            {
                                UInt32 Buffer = 0;
                                for (int Index = 0; Index < _Length; Index++)
                                {
                                    Buffer <<= 8;
                                    Buffer |= dataBuffer[Index];
                                    _Value = Buffer;
                                }
                            }
                        }

                        Int64 intValue;
                        // If no length branch set _Value, it still holds its earlier value; a null
                        // there throws and is caught below. A 4-byte field's top bit needs 64 bits.
                        bool isBitType = Int64.TryParse(_Value.ToString(), out intValue);
                        if (!isBitType)
                        {
                            _Value = false;
                            return;
                        }

                        // Example: the bytes 01 00 give 256, and with _BitPosition 8 the shifted
                        // value is 1, so _Value becomes true.
                        if (((intValue >> _BitPosition) & 1) == 1)
                            _Value = true;
                        else
                            _Value = false;
                        break;
                    case "Bool":
                        // Only the exact byte 1 reads as true. The value 2 or 0xFF reads as false.
                        _Value = dataBuffer[0] == 1 ? true : false;
                        break;
                    case "Byte":
                    case "UInt8":
                        byte udataBuffer;
                        udataBuffer = dataBuffer[0];
                        if (_Bitmask != 0)
                        {
                            // Example: the byte 0xFB with _Bitmask 0x0C, ShiftRight 2 and
                            // ShiftLeft 0 gives 0x08 >> 2 = 2, the value that Pack stored with a
                            // shift of 2.
                            udataBuffer = (byte)(dataBuffer[0] & _Bitmask);
                            udataBuffer >>= ShiftRight;
                            udataBuffer <<= ShiftLeft;
                        }
                        _Value = udataBuffer;
                        break;
                    case "UInt16":
                        // Array.Reverse works in place on the caller's array, so after this call
                        // the caller's buffer is left reversed. The decoded value comes from the
                        // last two bytes of the array as passed.
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToUInt16(dataBuffer, 0);
                        break;
                    case "UInt24":
                        uint u24DataBuffer = 0;
                        // The three bytes are read most significant first. Example: 12 34 56 gives
                        // 0x123456. The final pass of the loop leaves the full value in _Value.
                        for (int Index = 0; Index < 3; Index++)
                        {
                            u24DataBuffer <<= 8;
                            u24DataBuffer |= dataBuffer[Index];
                            _Value = u24DataBuffer;
                        }
                        break;
                    case "UInt32":
                        uint u32DataBuffer = 0;
                        for (int Index = 0; Index < 4; Index++)
                        {
                            u32DataBuffer <<= 8;
                            u32DataBuffer |= dataBuffer[Index];
                            _Value = u32DataBuffer;
                        }
                        break;
                    case "Int8":
                        // The cast reinterprets the byte as two's complement, so 0xFF gives -1 and
                        // 0x80 gives -128.
                        sbyte i8DataBuffer = (sbyte)dataBuffer[0];
                        _Value = i8DataBuffer;
                        break;
                    case "Int16":
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToInt16(dataBuffer, 0);
                        break;
                    case "Int24":
                        // Starting from -1 for a negative value extends its sign, so 0xFFFFFF
                        // gives -1 and not 16777215.
                        int i24DataBuffer = (dataBuffer[0] & 0x80) != 0 ? -1 : 0;
                        for (int Index = 0; Index < 3; Index++)
                        {
                            i24DataBuffer <<= 8;
                            // The OR uses a byte widened to int without sign extension. For a
                            // negative value the -1 start has already filled the upper bits, and
                            // the shifts keep them filled.
                            i24DataBuffer |= dataBuffer[Index];
                            _Value = i24DataBuffer;
                        }
                        break;
                    case "Int32":
                        int i32DataBuffer = 0;
                        for (int Index = 0; Index < 4; Index++)
                        {
                            // After four shifts the first byte lands in the sign bit, and shifts
                            // do not check for overflow, so FF FF FF FE gives -2.
                            i32DataBuffer <<= 8;
                            i32DataBuffer |= dataBuffer[Index];
                            _Value = i32DataBuffer;
                        }
                        break;
                    case "Float":
                        // As in the UInt16 case, the caller's array is reversed in place and the
                        // four bytes read are its last four as passed.
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToSingle(dataBuffer, 0);
                        break;
                    case "Double":
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToDouble(dataBuffer, 0);
                        break;
                    case "String":
                        // Each byte maps to the char with the same code point, which is the
                        // inverse of the byte cast in Pack for characters up to U+00FF.
                        char[] charArray = new char[dataBuffer.Length];
                        for (int Index = 0; Index < dataBuffer.Length; Index++)
                        {
                            charArray[Index] = (char)dataBuffer[Index];
                        }
                        string str = new string(charArray);
                        _Value = str.TrimEnd(' ', '\0');
                        break;
                    case "Packed":
                        byte[] packedDataBuffer = new byte[_Length];
                        // Four characters come from every three bytes. Example: _Length 6 gives 8
                        // characters. The outer loop walks the copy three bytes at a time.
                        int packedChars = (_Length * 4) / 3;
                        char[] _packedArray = new char[packedChars];
                        Array.Copy(dataBuffer, 0, packedDataBuffer, 0, packedDataBuffer.Length);
                        int x, n;

                        for (x = 0, n = 0; x < packedDataBuffer.Length; x += 3)
                        {
                            UInt32 u32DataBuffer1 = 0;

                            for (int i = x; i < (x + 3); i++)
                            {
                                u32DataBuffer1 <<= 8;
                                u32DataBuffer1 |= packedDataBuffer[i];
                            }
                            // The extra shift moves the 24 packed bits to the top of the word, so
                            // the mask 0xFC000000 and the shift by 26 pick out one six-bit code
                            // per pass.
                            u32DataBuffer1 <<= 8;

                            for (int i = 0; i < 4; i++)
                            {
                                byte data = (byte)((u32DataBuffer1 & 0xFC000000) >> 26);
                                // A code with 0x20 set is already in the 0x20 to 0x3F range,
                                // covering space, digits and punctuation, and is kept as is. Other
                                // codes get 0x40 added to become 0x40 to 0x5F, so 0x01 becomes
                                // 'A'.
                                data = ((data & 0x20) == 0x20) ? data : (byte)(data | 0x40);
                                _packedArray[n] = (char)data;
                                u32DataBuffer1 <<= 6;
                                n++;
                            }
                        }

                        // TrimEnd removes the spaces that Pack added as padding, so "AB" packed
                        // into three bytes reads back as "AB".
                        _Value = (new string(_packedArray)).TrimEnd();
                        break;
                    case "Date":
                        {
                            DeviceDateTimeFormatter dateTimeFormatter = new DeviceDateTimeFormatter();
                            int day = dateTimeFormatter.DayFormatter(dataBuffer[0]);
                            int month = dateTimeFormatter.MonthFormatter(dataBuffer[1]);
                            int year = dateTimeFormatter.YearFormatter(dataBuffer[2]);
                            // The DateTime constructor throws if the formatted parts do not form a
                            // real date, for example a day of 0. The catch then leaves _Value as
                            // it was.
                            _Value = new DateTime(year, month, day);
                            break;
                        }
                    case "Time":
                        {
                            // The stored value has no date part, so the result takes today's local
                            // date.
                            DateTime now = DateTime.Now;
                            uint value = dataBuffer[0];
                            // All of the bytes passed in are read most significant first. Example:
                            // 06 DD D0 00 gives 115200000, and 115200000 / 32000 = 3600 seconds,
                            // which is 01:00:00.
                            for (int Index = 1; Index < dataBuffer.Length; Index++)
                                value = (value << 8) | dataBuffer[Index];

                            // Divides out the 32000 ticks per second, leaving whole seconds since
                            // midnight. The value is unsigned, since times after about 18:38
                            // exceed int.MaxValue.
                            int remainder = (int)(value / 32000);
                            int hours = remainder / 3600;
                            remainder %= 3600;
                            int minutes = remainder / 60;
                            remainder %= 60;
                            int seconds = remainder;
                            if (hours < 0)
                                hours = 0;
                            if (minutes < 0)
                                minutes = 0;
                            if (seconds < 0)
                                seconds = 0;
                            // A count of 86400 seconds or more produces hours above 23, so the
                            // constructor throws and the catch leaves _Value unchanged.
                            _Value = new DateTime(now.Year, now.Month, now.Day, hours, minutes, seconds);
                        }
                        break;

                    case "HexDecimal":
                        {
                            // BitConverter.ToString writes upper-case pairs separated by dashes,
                            // such as "0A-1B". Removing the dashes gives "0A1B", the format that
                            // the HexDecimal case of Pack parses.
                            string buffer = BitConverter.ToString(dataBuffer);
                            _Value = buffer.Replace("-", string.Empty);
                            break;
                        }
                    default:
                        // This exception is caught below, so an unknown data type only produces a
                        // log entry and _Value keeps its earlier value.
                        throw new Exception("HartParameter::UnPack:Case not found Invalid or uncompleted data type " + _DataType);
                }
            }
            catch (Exception ex)
            {
                // Whatever _Value was set before the exception stays in place. In the UInt32 loop,
                // for instance, an array that is too short leaves the partly accumulated value.
                _Log.Exception($"HartParameter::Unpack::Failed to unpack the parameter {_Name} data, Exception Occured {ex.Message}", ex);
            }
        }
    }
}
