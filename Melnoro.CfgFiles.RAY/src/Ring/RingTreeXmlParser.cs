/*
 * Reads a ring description in XML, from a file path or a byte array, into one RingTreeInfo per
 * child element of the RING root, and passes the root's ID_RING back through an out parameter. The
 * path overload checks that the file exists, reads its bytes and hands them to the byte overload.
 * The byte overload copies each child's attributes into an item as integers, strings, booleans and
 * a timestamp with its flags. The class is static and keeps no state between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.CfgFiles.RAY.Ring
{
    public static class RingTreeXmlParser
    {
        /// <summary>
        /// The attribute names are looked up on the child elements, and ID_RING is also read from
        /// the root.
        /// </summary>
        private const string NodeRing = "RING";
        private const string AttributeProtocol = "PROTOCOL";
        private const string AttributeAdr = "ADR";
        private const string AttributeIDRing = "ID_RING";
        private const string AttributeType = "TYPE";
        private const string AttributeMAC = "MAC_ADDR";
        private const string AttributeIP = "IP_ADDR";
        private const string AttributeName = "NAME";
        private const string AttributeEth1 = "ETH1";
        private const string AttributeEth1Tx = "ETH1_TX";
        private const string AttributeEth1Rx = "ETH1_RX";
        private const string AttributeEth2 = "ETH2";
        private const string AttributeEth2Tx = "ETH2_TX";
        private const string AttributeEth2Rx = "ETH2_RX";
        private const string AttributeTimestamp = "TIMESTAMP";

        /// <summary>
        /// Загрузка из файла
        /// </summary>
        public static IEnumerable<RingTreeInfo> LoadRingInfo(string filePath, out int idRing)
        {
            // Any read or parse error is swallowed and yields an empty list with idRing 0.
            idRing = 0;
            try
            {
                // A missing file skips the read and falls through to the empty list, with idRing
                // left at 0.
                if (File.Exists(filePath))
                    return LoadRingInfo(File.ReadAllBytes(filePath), out idRing);
            }
            catch { }

            return new List<RingTreeInfo>();
        }

        /// <summary>
        /// Загрузка из байтового массива
        /// </summary>
        public static IEnumerable<RingTreeInfo> LoadRingInfo(byte[] bytes, out int idRing)
        {
            // idRing is assigned before any early return because an out parameter must be set on
            // every path.
            idRing = 0;
            var ringTreeItems2 = new List<RingTreeInfo>();
            // An empty byte array returns the empty list before any XML parsing is attempted.
            if (bytes.IsNullOrEmpty())
                return ringTreeItems2;

            var doc = Melnoro.CfgFiles.Common.Extensions.XDocumentFromBytes(bytes);

            // The document root must itself be RING; any other root yields an empty list.
            var root = doc.Element(NodeRing);
            if (root == null)
                return ringTreeItems2;

            // The ring id comes from the root, while each item reads its own ID_RING, so the two
            // values are independent and can differ.
            idRing = root.GetAttributeIntValue(AttributeIDRing);

            // Elements() returns every child element whatever its name, so every child becomes an
            // item.
            var nodes = root.Elements();
            if (nodes.IsNullOrEmpty())
                return ringTreeItems2;

            foreach (var node in nodes)
            {
                var ringTreeItem = new RingTreeInfo();

                // PROTOCOL is zero-based in the file; adding one makes version 2 match
                // IsLastVerRing.
                ringTreeItem.VerRing = node.GetAttributeIntValue(AttributeProtocol) + 1;
                ringTreeItem.Adr = node.GetAttributeIntValue(AttributeAdr);
                ringTreeItem.IdRing = node.GetAttributeIntValue(AttributeIDRing);
                ringTreeItem.Type = node.GetAttributeStringValue(AttributeType);
                ringTreeItem.MAC = node.GetAttributeStringValue(AttributeMAC);
                ringTreeItem.IP = node.GetAttributeStringValue(AttributeIP);
                ringTreeItem.Name = node.GetAttributeStringValue(AttributeName);
                ringTreeItem.Eth1 = node.GetAttributeStringValue(AttributeEth1);
                ringTreeItem.Eth1TX = node.GetAttributeBoolValue(AttributeEth1Tx);
                ringTreeItem.Eth1RX = node.GetAttributeBoolValue(AttributeEth1Rx);
                ringTreeItem.Eth2 = node.GetAttributeStringValue(AttributeEth2);
                ringTreeItem.Eth2TX = node.GetAttributeBoolValue(AttributeEth2Tx);
                ringTreeItem.Eth2RX = node.GetAttributeBoolValue(AttributeEth2Rx);

                // The timestamp parser reports UTC and daylight-saving flags alongside the time;
                // both start false.
                bool isUTC = false, isSummer = false;
                ringTreeItem.Time = node.GetAttributeDateTimeValue(AttributeTimestamp, out isUTC, out isSummer);
                ringTreeItem.IsUTC = isUTC;
                ringTreeItem.IsSummer = isSummer;

                ringTreeItems2.Add(ringTreeItem);
            }

            // Items are returned in the same order as the child elements appear in the document.
            return ringTreeItems2;
        }
    }
}
