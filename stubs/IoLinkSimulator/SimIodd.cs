// Part of the IO-Link simulation stand-in (see Program.cs): what the IODD of a provisioned device, found in
// the service's IODD folder, says the device answers: each variable's default value as the device sends it
// (IO-Link encoding; zeros where the IODD gives none) and the length of its process data in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml.Linq;

namespace IoLinkSimulator
{
    public class SimIodd
    {
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private readonly XElement root;
        private readonly XNamespace ns;

        /// <summary>
        /// Default value of each variable the encoding is known for, by index, as hex strings.
        /// </summary>
        public Dictionary<int, string> Defaults { get; } = new Dictionary<int, string>();
        /// <summary>
        /// Octets of the device's process data in (its ProcessDataIn bit length).
        /// </summary>
        public int ProcessDataBytes { get; }
        /// <summary>
        /// Octets of the device's process data out (its ProcessDataOut bit length).
        /// </summary>
        public int ProcessDataOutBytes { get; }

        private SimIodd(XElement root)
        {
            this.root = root;
            ns = root.Name.Namespace;
            int Octets(string processData) => (((int?)root.Descendants(ns + processData).FirstOrDefault()?.Attribute("bitLength") ?? 0) + 7) / 8;
            ProcessDataBytes = Octets("ProcessDataIn");
            ProcessDataOutBytes = Octets("ProcessDataOut");
            foreach (XElement variable in root.Descendants(ns + "Variable"))
            {
                XElement type = Datatype(variable);
                BigInteger? value = Encode(type, (string)variable.Attribute("defaultValue"), variable);
                if (value != null)
                {
                    Defaults[(int)variable.Attribute("index")] = Hex(value.Value, Bits(type));
                }
            }
        }

        // The IODD (*.xml with an IODevice root) of the device under the folder, or null.
        public static SimIodd Find(string folder, int vendorId, int deviceId)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement root = XDocument.Load(file).Root;
                XElement identity = root.Descendants(root.Name.Namespace + "DeviceIdentity").FirstOrDefault();
                if (root.Name.LocalName == "IODevice" && (int?)identity?.Attribute("vendorId") == vendorId && (int?)identity.Attribute("deviceId") == deviceId)
                {
                    return new SimIodd(root);
                }
            }
            return null;
        }

        // The datatype of a variable or record item, given in place or named from the IODD's DatatypeCollection.
        private XElement Datatype(XElement owner)
        {
            string id = (string)(owner.Element(ns + "DatatypeRef") ?? owner.Element(ns + "SimpleDatatypeRef"))?.Attribute("datatypeId");
            return owner.Element(ns + "Datatype") ?? owner.Element(ns + "SimpleDatatype")
                ?? root.Descendants(ns + "DatatypeCollection").Elements(ns + "Datatype").FirstOrDefault(d => (string)d.Attribute("id") == id);
        }

        // A value of the datatype as a number whose bits the device sends (Bits of them, big-endian); record items
        // at their bit offsets with the variable's RecordItemInfo defaults. Null: a datatype not encoded here.
        private BigInteger? Encode(XElement type, string value, XElement variable)
        {
            switch ((string)type?.Attribute(Xsi + "type"))
            {
                case "RecordT":
                    BigInteger record = 0;
                    foreach (XElement item in type.Elements(ns + "RecordItem"))
                    {
                        XElement info = variable.Elements(ns + "RecordItemInfo").FirstOrDefault(i => (string)i.Attribute("subindex") == (string)item.Attribute("subindex"));
                        record |= (Encode(Datatype(item), (string)info?.Attribute("defaultValue"), null) ?? 0) << (int)item.Attribute("bitOffset");
                    }
                    return record;
                case "BooleanT":
                    // A variable of its own is one octet (true: FF), a record item one bit.
                    return value == "true" || value == "1" ? (variable == null ? 1 : 0xFF) : 0;
                case "UIntegerT":
                case "IntegerT":
                    return BigInteger.Parse(string.IsNullOrEmpty(value) ? "0" : value, CultureInfo.InvariantCulture) & ((BigInteger.One << (int)type.Attribute("bitLength")) - 1);
                case "Float32T":
                    return BitConverter.SingleToUInt32Bits(float.Parse(string.IsNullOrEmpty(value) ? "0" : value, CultureInfo.InvariantCulture));
                case "StringT":
                    return Octets(Encoding.UTF8.GetBytes(value ?? string.Empty), type);
                case "OctetStringT":
                    return Octets(string.IsNullOrEmpty(value) ? new byte[0] : value.Split(',').Select(x => Convert.ToByte(x.Trim(), 16)).ToArray(), type);
                default:
                    return null;
            }
        }

        // A string's octets, padded with zeros to the datatype's fixed length, as a number.
        private static BigInteger Octets(byte[] octets, XElement type)
        {
            int length = (int)type.Attribute("fixedLength");
            return new BigInteger(octets.Concat(new byte[length]).Take(length).ToArray(), isUnsigned: true, isBigEndian: true);
        }

        private static int Bits(XElement type)
        {
            switch ((string)type.Attribute(Xsi + "type"))
            {
                case "BooleanT":
                    return 8;
                case "Float32T":
                    return 32;
                case "StringT":
                case "OctetStringT":
                    return 8 * (int)type.Attribute("fixedLength");
                default:
                    return (int)type.Attribute("bitLength");
            }
        }

        private static string Hex(BigInteger value, int bits)
        {
            int length = (bits + 7) / 8;
            return Convert.ToHexString(new byte[length].Concat(value.ToByteArray(isUnsigned: true, isBigEndian: true)).TakeLast(length).ToArray());
        }
    }
}
