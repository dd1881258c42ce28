/*
 * Converts controller addressing tables to and from an XML addressing file and copies relayed
 * (retransmission) entries between controllers. Export builds a list of table descriptions, writes
 * one shared "names" block with one entry per distinct measurement, then one "table" element per
 * table, and returns the saved document as bytes. Import first parses the bytes into table
 * descriptions, then applies them to a controller's live measurements, and finally deactivates or
 * deletes any output DTU the file did not mention. The filter list set through AddFilterTable and
 * ClearFilterTables is shared state: set it before any loading call, because it limits which table
 * IDs those calls accept.
 */
namespace Melnoro.CfgFiles.RAY.AddressingTableXml
{
    using System.Collections.Generic;
    using Melnoro.CfgFiles.Common;
    using Melnoro.CfgFiles.Common.Addressing;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Controllers.Addressing;
    using Melnoro.Model.KP.Task.IU;
    using Melnoro.Model.KP.Task.TM.Modules;
    using Melnoro.Model.KP.Task.TM.Subblocks;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Melnoro.Model.KP.Channels;
    using Melnoro.CfgFiles.Common.Wrappers;
    using NLog;
    using Grid;

    /// <summary>
    /// Holds no per-document state apart from the table filter, so one instance can serialize and
    /// parse repeatedly, but the filter stays in force between calls until it is cleared.
    /// </summary>
    public class AddressingTableXml
    {
        /// <summary>
        /// Stays null until the first AddFilterTable call. While it holds entries, ValidIDTable
        /// accepts only table IDs that appear in it.
        /// </summary>
        private List<TableInfo> _filterTables;
        private const string NodeTable = "table";
        private const string NodeNames = "names";
        private const string NodeObjects = "objects";
        private const string NodeIO = "io";
        private const string NodeDLMS = "dlms";
        private const string NodeDTU = "dtu";
        private const string AttributeID = "id";
        private const string AttributeDevice = "device";
        private const string AttributeName = "name";
        private const string AttributeDescription = "desc";
        private const string AttributeChannel = "channel";
        private const string AttributeProtocol = "proto";
        private const string AttributeOID = "oid";
        private const string AttributeOIDON = "oid_on";
        private const string AttributeOIDOFF = "oid_off";
        private const string AttributeSRCOID = "srcoid";
        private const string AttributeSRCName = "srcname";
        private const string AttributeIOA = "ioa";
        private const string AttributeMode = "mode";
        private const string AttributeIDT = "idt";
        private const string DelimeterStr = ",";
        /// <summary>
        /// Captures the first run of three single digits, each separated by any one character, so a
        /// srcoid value such as "1.2.3 (meter)" yields "1.2.3"; the match is not anchored, and any
        /// text after the capture is dropped.
        /// </summary>
        private const string RegExpOIDNumericPattern = @"(\d.\d.\d)[^\d]*";
        private readonly Regex RegEpxOIDNumeric = new Regex(RegExpOIDNumericPattern);
        /// <summary>
        /// Written as the mode attribute of every exported dtu element; the readers in this class
        /// never read that attribute back.
        /// </summary>
        private const int DefaultDTUMode = 2;

        /// <summary>
        /// Tables may be null or empty; the result is then a root element that has no names block
        /// and no table elements, still saved as a full XML document.
        /// </summary>
        public byte[] FromModel(IEnumerable<TableInfo> Tables)
        {
            var RootElem = new XElement("root");
            // The names block is written before any table so that it comes first under the root;
            // the readers in this class select only table elements, so this block is for other
            // consumers of the file.
            IEnumerable<NamesInfo> measurementInfos = GetMeasurementsCommonInfo(Tables);
            AddMeasurementsCommonInfo(RootElem, measurementInfos);            

            if (!Tables.IsNullOrEmpty())
                foreach (var table in Tables)
                    AddTable(RootElem, table);

            // The document is saved to memory and its whole buffer is copied out, so the returned
            // array holds the complete XML text, declaration included.
            using (var stream = new MemoryStream())
            {
                var document = new XDocument(RootElem);
                document.Save(stream);
                stream.Position = 0;
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when the bytes do not parse or have no root.
        /// Tables whose ID is rejected by ValidIDTable, or that lack a name or proto attribute, are
        /// skipped without error.
        /// </summary>
        public IEnumerable<TableInfo> ToModel(byte[] addressingFile)
        {
            var tablesInfo = new List<TableInfo>();

            var RootElem = addressingFile.XDocumentFromBytes()?.Root;
            if (RootElem == null)
                return tablesInfo;

            IEnumerable<XElement> TableElems = RootElem.Elements(NodeTable);
            if (!TableElems.IsNullOrEmpty())
                foreach (var tableElem in TableElems)
                    LoadTable(tableElem, ref tablesInfo);

            return tablesInfo;
        }

        /// <summary>
        /// Merges the measurements of every table into one entry per TOI. When several tables hold
        /// the same TOI, the first table in enumeration order supplies the names info, and
        /// measurements without a TOI are dropped.
        /// </summary>
        private IEnumerable<NamesInfo> GetMeasurementsCommonInfo(IEnumerable<TableInfo> Tables)
        {
            var addinfo = new Dictionary<TOI, NamesInfo>();

            if (!Tables.IsNullOrEmpty())
                foreach (var table in Tables)
                {
                    if (!table.MeasurementAddressingInfos.IsNullOrEmpty())
                        foreach (var meas in table.MeasurementAddressingInfos)
                            if ((meas.TOI != null) && (!addinfo.ContainsKey(meas.TOI)))
                            {
                                var measinfo = new NamesInfo(meas);
                                addinfo[meas.TOI] = measinfo;
                            }
                }

            return addinfo.Values.ToList();
        }

        /// <summary>
        /// Reads only the table headers (ID, name, protocol, channels) and never the measurements.
        /// Any exception, including a missing file or malformed XML, ends the scan and returns the
        /// tables collected up to that point.
        /// </summary>
        public IEnumerable<TableInfo> GetTablesInfo(string filePath)
        {
            var result = new List<TableInfo>();

            try
            {
                var xDocument = File.ReadAllBytes(filePath).XDocumentFromBytes();

                var rootElement = xDocument?.Root;
                if (rootElement == null)
                    return result;

                // This path uses LoadTableInfo's own ID rule rather than ValidIDTable, so the
                // table filter has no effect here.
                var tableElements = rootElement.Elements(NodeTable);                
                foreach (var tableElement in tableElements)
                {
                    var tableInfo = LoadTableInfo(tableElement);
                    if (tableInfo != null)
                        result.Add(tableInfo);
                }

                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// Each io element carries the numeric OID, the module name as device, the name and the
        /// description; an entry whose TOI cannot be turned into an OID is left out.
        /// </summary>
        private void AddMeasurementsCommonInfo(XElement RootElem, IEnumerable<NamesInfo> measurementInfos)
        {
            // add names info        
            if ((RootElem == null) || (measurementInfos.IsNullOrEmpty()))
                return;

            XElement namesElem = new XElement(NodeNames);

            RootElem.Add(namesElem);

            foreach (var info in measurementInfos)
            {
                if (info.TOI == null)
                    continue;

                var oid = IKPBasis.ObjId.OID.FromToi(info.TOI);
                if (oid == null)
                    continue;

                var item_element = new XElement(NodeIO);
                item_element.SetAttributeValue(AttributeOID, oid.ToStringNumeric());
                // SetAttributeValue with a null value writes no attribute, so a missing module
                // name, name or description simply leaves that attribute off.
                item_element.SetAttributeValue(AttributeDevice, info.ModuleName);
                item_element.SetAttributeValue(AttributeName, info.Name);
                item_element.SetAttributeValue(AttributeDescription, info.Description);
                namesElem.Add(item_element);
            }
        }

        /// <summary>
        /// Writes the table header attributes, then an objects element holding one child per
        /// measurement, in the order returned by GetSortedMeasurementAddressingInfos.
        /// </summary>
        private void AddTable(XElement RootElem, TableInfo Table)
        {
            if (Table == null)
                return;

            var TableElem = new XElement(NodeTable);
            TableElem.SetAttributeValue(AttributeID, Table.ID);
            TableElem.SetAttributeValue(AttributeName, Table.Name);
            TableElem.SetAttributeValue(AttributeProtocol, Table.ProtocolType);
            // Empty or whitespace channel text omits the attribute entirely; LoadTable and
            // LoadTableInfo turn a missing attribute back into an empty string.
            if (!string.IsNullOrWhiteSpace(Table.UsedChannels))
                TableElem.SetAttributeValue(AttributeChannel, Table.UsedChannels);

            RootElem.Add(TableElem);

            // The ID decides the element form for the whole table: a default table lists only
            // OIDs, while any other table writes full addressing for each entry.
            var isDefaultTable = AddresingTable.IsDefaultTableID((uint)Table.ID);
            var ObjectsElem = new XElement(NodeObjects);
            var TableMeasurements = Table.GetSortedMeasurementAddressingInfos();

            if (!TableMeasurements.IsNullOrEmpty())
                foreach (var Measurement in TableMeasurements)
                {
                    if (isDefaultTable)
                        AddDefaultMeasurement(ObjectsElem, Measurement);
                    else
                        AddMeasurement(ObjectsElem, Measurement);
                }

            TableElem.Add(ObjectsElem);
        }

        /// <summary>
        /// Writes only the OID; such entries are later ignored by LoadMeasurementAddressing unless
        /// they are retransmissions.
        /// </summary>
        private void AddDefaultMeasurement(XElement ObjectsElem, MeasurementAddressingInfo Measurement)
        {
            if (Measurement == null)
                return;

            var element = new XElement(NodeIO);
            element.SetAttributeValue(AttributeOID, Measurement.UniqueOID);
            if (element != null)
                ObjectsElem.Add(element);
        }

        /// <summary>
        /// A DTU becomes a dtu element carrying its on and off OIDs; any other measurement becomes
        /// an io element.
        /// </summary>
        private void AddMeasurement(XElement ObjectsElem, MeasurementAddressingInfo Measurement)
        {
            if (Measurement == null)
                return;

            XElement element = null;
            if (Measurement.IsDTU)
            {
                element = new XElement(NodeDTU);
                element.SetAttributeValue(AttributeOID, Measurement.UniqueOID);
                element.SetAttributeValue(AttributeOIDON, Measurement.UniqueOnOID);
                element.SetAttributeValue(AttributeOIDOFF, Measurement.UniqueOffOID);
                element.SetAttributeValue(AttributeMode, DefaultDTUMode);
                element.SetAttributeValue(AttributeIOA, Measurement.AddressObjInf);
            }
            else
            {
                element = new XElement(NodeIO);
                element.SetAttributeValue(AttributeOID, Measurement.UniqueOID);
                element.SetAttributeValue(AttributeIOA, Measurement.AddressObjInf);
                // The data type is written only when it differs from the default, so
                // LoadMeasurement leaves the constructor's data type in place when idt is absent.
                if (!Measurement.IsDefaultDataType())
                    element.SetAttributeValue(AttributeIDT, Measurement.DataType);

                // Source OID and source name are written only for relayed entries; LoadMeasurement
                // reads them back only when the OID's TOI is itself a retransmission one.
                if (Measurement.IsRetransmission)
                {
                    element.SetAttributeValue(AttributeSRCOID, Measurement.SourceOID);
                    element.SetAttributeValue(AttributeSRCName, Measurement.DataSourceName);
                }
            }  
            
            if (element != null)
                ObjectsElem.Add(element);
        }

        /// <summary>
        /// Returns null, rather than a partial object, when the ID is missing, is not an integer or
        /// is below 10, or when the name or proto attribute is absent.
        /// </summary>
        private TableInfo LoadTableInfo(XElement tableElement)
        {
            var idAttribute = tableElement.Attribute(AttributeID);
            if ((idAttribute == null) || (!int.TryParse(idAttribute.Value, out int idTable)) || (idTable < 10))
                return null;
            
            var nameAttribute = tableElement.Attribute(AttributeName);
            if (nameAttribute == null)
                return null;
            
            var protocolAttribute = tableElement.Attribute(AttributeProtocol);
            if (protocolAttribute == null)
                return null;

            string channelsText = string.Empty;
            var channelsAttribute = tableElement.Attribute(AttributeChannel);
            if (channelsAttribute != null)
                channelsText = channelsAttribute.Value;

            return new TableInfo
            {
                ID = idTable,
                Name = nameAttribute.Value,                
                UsedChannels = channelsText,
                ProtocolType = protocolAttribute.Value
            };
        }

        /// <summary>
        /// Returns true only when both the OID and the TOI derived from it exist; on false the oid
        /// output can still be non-null while toi is null.
        /// </summary>
        private bool TryLoadOIDAndTOIFromOIDString(string oidValue, out OID oid, out TOI toi)
        {
            toi = null;
            oid = OID.FromOidString(oidValue);

            if (oid == null)
                return false;

            toi = oid.ToToi();

            return (toi != null);
        }

        /// <summary>
        /// The oid, oid_on, oid_off and ioa attributes are all required; if any one of them is
        /// missing or does not parse, the element is dropped silently and the list is left
        /// unchanged.
        /// </summary>
        private void LoadDTUMeasurement(XElement measurementElement, ref List<MeasurementAddressingInfo> measurementInfos)
        {
            if (measurementInfos == null)
                measurementInfos = new List<MeasurementAddressingInfo>();

            var oidAttribute = measurementElement.Attribute(AttributeOID);
            if (oidAttribute == null)
                return;

            OID oid;
            TOI toi;
            if (!TryLoadOIDAndTOIFromOIDString(oidAttribute.Value, out oid, out toi))
                return;

            var oidOnAttribute = measurementElement.Attribute(AttributeOIDON);
            if (oidOnAttribute == null)
                return;

            OID oidOn;
            TOI toiOn;
            if (!TryLoadOIDAndTOIFromOIDString(oidOnAttribute.Value, out oidOn, out toiOn))
                return;

            var oidOffAttribute = measurementElement.Attribute(AttributeOIDOFF);
            if (oidOffAttribute == null)
                return;

            OID oidOff;
            TOI toiOff;
            if (!TryLoadOIDAndTOIFromOIDString(oidOffAttribute.Value, out oidOff, out toiOff))
                return;

            var ioaAttribute = measurementElement.Attribute(AttributeIOA);
            if ((ioaAttribute == null) || (!uint.TryParse(ioaAttribute.Value, out uint ioa)))
                return;

            // The three OIDs are stored in their numeric string form, so alternative spellings
            // accepted by FromOidString come out normalized.
            MeasurementAddressingInfo measurementInfo = new MeasurementAddressingInfo(oid.ToStringNumeric(), oidOn.ToStringNumeric(), oidOff.ToStringNumeric(), ioa, string.Empty, string.Empty, string.Empty);
            measurementInfos.Add(measurementInfo);
        }

        /// <summary>
        /// Builds one entry from an io element. The OID and a parsable unsigned ioa are required,
        /// while idt, srcoid and srcname are optional.
        /// </summary>
        private void LoadMeasurement(XElement measurementElement, ref List<MeasurementAddressingInfo> measurementInfos)
        {
            if (measurementInfos == null)
                measurementInfos = new List<MeasurementAddressingInfo>();

            var oidAttribute = measurementElement.Attribute(AttributeOID);
            if (oidAttribute == null)
                return;

            var oid = OID.FromOidString(oidAttribute.Value);
            if (oid == null)
                return;

            TOI toi = oid.ToToi();
            if (toi == null)
                return;
            // Whether the entry is relayed comes from the TOI encoded in the OID, not from any
            // attribute in the element.
            bool isRetransmissionToi = toi.IsRetransmission();

            var ioaAttribute = measurementElement.Attribute(AttributeIOA);
            if ((ioaAttribute == null) || (!uint.TryParse(ioaAttribute.Value, out uint ioa)))
                return;

            // The entry is added to the list before the optional attributes are read, so a bad idt
            // or source value still leaves a usable entry.
            var meas = new MeasurementAddressingInfo(oid.ToStringNumeric(), ioa, string.Empty, string.Empty, string.Empty, isRetransmissionToi);
            measurementInfos.Add(meas);

            var idtAttribute = measurementElement.Attribute(AttributeIDT);
            if ((idtAttribute != null) && int.TryParse(idtAttribute.Value, out int idt))
                meas.DataType = idt;

            if (!isRetransmissionToi)
                return;

            var srcOidAttribute = measurementElement.Attribute(AttributeSRCOID);
            if (srcOidAttribute != null)
            {
                // Only the captured digit triple is turned into the source OID; see the pattern
                // above for the example.
                var m = RegEpxOIDNumeric.Match(srcOidAttribute.Value);
                if (m.Success && (m.Groups.Count > 1))
                {
                    var toiSrc = OID.FromOidString(m.Groups[1].Value);
                    meas.SourceOID = toiSrc.ToStringNumeric();
                }
            }
            
            var srcNameAttribute = measurementElement.Attribute(AttributeSRCName);
            if (srcNameAttribute != null)
            {
                meas.DataSourceName = srcNameAttribute.Value;
            }            
        }

        /// <summary>
        /// Parses one table element into a TableInfo, including its measurements, and appends it to
        /// the list, which is created here if the caller passed null.
        /// </summary>
        private void LoadTable(XElement tableElement, ref List<TableInfo> tableInfos)
        {
            if (tableInfos == null)
                tableInfos = new List<TableInfo>();

            var idAttribute = tableElement.Attribute(AttributeID);
            // The ID must be an unsigned integer and must pass ValidIDTable, so the filter set by
            // AddFilterTable applies here.
            if ((idAttribute == null) || (!uint.TryParse(idAttribute.Value, out uint idTable)) || (!ValidIDTable(idTable)))
                return;

            var nameAttribute = tableElement.Attribute(AttributeName);
            if (nameAttribute == null)
                return;

            var protocolAttribute = tableElement.Attribute(AttributeProtocol);
            if (protocolAttribute == null)
                return;

            string channelsText = string.Empty;
            var channelsAttribute = tableElement.Attribute(AttributeChannel);
            if (channelsAttribute != null)
                channelsText = channelsAttribute.Value;

            var name = nameAttribute.Value;
            var protocol = protocolAttribute.Value;
            // The table is appended even if it ends up with no measurements, and LoadTable later
            // still creates or renames it on the controller.
            var tableInfo = new TableInfo { ID = (int)idTable, Name = name, ProtocolType = protocol, UsedChannels = channelsText };
            tableInfos.Add(tableInfo);

            List<MeasurementAddressingInfo> measurementInfos = new List<MeasurementAddressingInfo>();
            // Within each objects element all io children are read before any dtu children, so in
            // the resulting list plain entries come before DTU entries from the same block.
            foreach (XElement objectsElement in tableElement.Elements(NodeObjects))
            {
                var IOElements = objectsElement.Elements(NodeIO);
                if (!IOElements.IsNullOrEmpty())
                    foreach (var moduleElement in IOElements)
                        LoadMeasurement(moduleElement, ref measurementInfos);
                var DTUElements = objectsElement.Elements(NodeDTU);
                if (!DTUElements.IsNullOrEmpty())
                    foreach (var moduleElement in DTUElements)
                        LoadDTUMeasurement(moduleElement, ref measurementInfos);
            }

            tableInfo.AddMeasurementAddressings(measurementInfos);
        }

        /// <summary>
        /// With a non-empty filter, an ID must be a valid table ID and also equal the ID of some
        /// filter entry; with no filter, the table-ID check alone decides.
        /// </summary>
        private bool ValidIDTable(uint idTable)
        {
            if (!_filterTables.IsNullOrEmpty())
                return (AddresingTable.IsTableID(idTable) && _filterTables.Any(t => (t.ID == idTable)));
            return AddresingTable.IsTableID(idTable);
        }

        /// <summary>
        /// Delegates gathering the table list to the controller and then serializes it with the
        /// list overload.
        /// </summary>
        public byte[] FromModel(Controller kp, bool keepDefaultAddressing = true)
        {
            IEnumerable<TableInfo> addressingTables = kp.LoadTablesInfo(keepDefaultAddressing);            
            return FromModel(addressingTables);
        }

        /// <summary>
        /// Stores the result under the fixed name "table_addr.taddr", which ToModel(Controller,
        /// IPackage) reads back.
        /// </summary>
        public void FromModel(Controller kp, IPackage package)
        {
            LogManager.GetCurrentClassLogger().Info("Формируем файл table_addr.taddr");
            package.AddFile("table_addr.taddr", FromModel(kp));
        }

        /// <summary>
        /// Returns an empty list when the controller, its addressing or its regular tables are
        /// missing, so default tables are not listed when no regular tables exist. Regular tables
        /// come first, followed by default tables.
        /// </summary>
        public IEnumerable<TableInfo> GetTablesInfo(Controller kp)
        {
            var tables = new List<TableInfo>();

            if ((kp == null) || (kp.Addressing == null) || (kp.Addressing.Tables.IsNullOrEmpty()))
                return tables;

            if (!kp.Addressing.Tables.IsNullOrEmpty())                            
                foreach (var table in kp.Addressing.Tables)
                {
                    var tableInfo = GetTableInfo(table, kp.Channels.Centers);
                    if (tableInfo != null)
                        tables.Add(tableInfo);
                }

            if (!kp.Addressing.DefaultTables.IsNullOrEmpty())            
                foreach (var table in kp.Addressing.DefaultTables)
                {
                    var tableInfo = GetTableInfo(table, kp.Channels.Centers);
                    if (tableInfo != null)
                        tables.Add(tableInfo);
                }

            return tables;
        }

        /// <summary>
        /// Returns false only when no relay controllers are given; otherwise it returns true even
        /// if nothing was copied.
        /// </summary>
        public bool LoadRetransmissionObjects(Controller kp, IEnumerable<Controller> relayControllers)
        {
            if (relayControllers.IsNullOrEmpty())
                return false;

            foreach (var relayController in relayControllers)
                LoadRetransmissionFromController(kp, relayController);

            return true;
        }

        /// <summary>
        /// Default tables are copied before regular ones. Every copied entry lands in the
        /// destination's tables of the matching protocol, not in a table with the same ID.
        /// </summary>
        public void LoadRetransmissionFromController(Controller destinationKP, Controller sourceKP)
        {
            if ((destinationKP == null) || (sourceKP == null))
                return;            

            foreach (var table in sourceKP.Addressing.DefaultTables)
                LoadRetransmissionFromTableObject(destinationKP, table);
            foreach (var table in sourceKP.Addressing.Tables)
                LoadRetransmissionFromTableObject(destinationKP, table);
        }

        /// <summary>
        /// Returns false only when the bytes yield no XML root; table elements that fail the checks
        /// in LoadRetransmissionFromTable are skipped quietly.
        /// </summary>
        public bool LoadRetransmissionObjects(Controller kp, byte[] addressingFile)
        {
            var RootElem = addressingFile.XDocumentFromBytes()?.Root;
            if (RootElem == null)
                return false;

            var TableElems = RootElem.Elements(NodeTable);
            foreach (var tableElem in TableElems)
                LoadRetransmissionFromTable(kp, tableElem);

            return true;
        }

        /// <summary>
        /// Returns false, without changing the controller, when the file has no acceptable tables.
        /// </summary>
        public bool ToModel(Controller kp, byte[] addressingFile)
        {
            var tablesInfo = ToModel(addressingFile);
            if (tablesInfo.IsNullOrEmpty())
                return false;

            // Maps each TOI to its live measurement object, and LoadMeasurementAddressing resolves
            // every OID in the file through this map.
            var measurements = kp.GetAllMeasurementsDic(true, false, true);
            var measArray = measurements.Values.ToArray();

            // Both lists start with every DTU in the controller and act as lists of items to turn
            // off. Module and subblock DTUs go in one list and all other DTUs in the other, and
            // LoadMeasurementAddressing removes each DTU that the file references.
            var offDTUs = measArray.OfType<IOutputDtu>().Where(o => !(o is ModOutputDTU) && !(o is SubOutputDTU)).ToList();            
            var modDTUs = measArray.Where(o => (o is ModOutputDTU) || (o is SubOutputDTU)).Cast<IOutputDtu>().ToList();            

            foreach (var tableInfo in tablesInfo)            
                LoadTable(kp, measurements, offDTUs, modDTUs, tableInfo);
            
            // This must run after every table is loaded; called earlier, it would disable or
            // delete DTUs that a later table still references.
            ClearNotExistData(kp, offDTUs, modDTUs);

            return true;
        }

        /// <summary>
        /// Module and subblock DTUs not found in the file are only deactivated, while the other
        /// DTUs are deleted from their parent device. DTUs whose parent is not a Device are left as
        /// they are.
        /// </summary>
        private void ClearNotExistData(Controller kp, List<IOutputDtu> ForOffDTUIu, List<IOutputDtu> ForOffDTUMod)
        {
            foreach (var o in ForOffDTUMod)
                o.Activity = false;

            foreach (var o in ForOffDTUIu)
            {
                var device = o.Self.Parent as Device;
                if (device != null)
                    kp.Config.DeleteIuOutputDTU(o.Self.Object, device);
            }
        }

        /// <summary>
        /// When the package has no file by that name, the controller is left unchanged.
        /// </summary>
        public void ToModel(Controller kp, IPackage package)
        {
            var addressingFileBytes = package.GetFile("table_addr.taddr");
            if (addressingFileBytes == null)
                return;

            ToModel(kp, addressingFileBytes);
        }

        /// <summary>
        /// Empties the list but keeps it allocated, so ValidIDTable again treats every valid table
        /// ID as allowed.
        /// </summary>
        public void ClearFilterTables()
        {
            if (_filterTables.IsNullOrEmpty())
                return;
            _filterTables.Clear();
        }

        /// <summary>
        /// Entries are compared by ID only, and adding the same table twice has no extra effect on
        /// filtering.
        /// </summary>
        public void AddFilterTable(TableInfo table)
        {
            if (_filterTables == null)
                _filterTables = new List<TableInfo>();

            _filterTables.Add(table);
        }
        /// <summary>
        /// Applies one parsed entry to a controller table, resolving its OIDs against live
        /// measurements. Entries that cannot be resolved are skipped without error.
        /// </summary>
        private void LoadMeasurementAddressing(Controller kp, TableAddressing table,
            Dictionary<TOI, InputOutput> Measurements,
            List<IOutputDtu> ForOffDTUIu,
            List<IOutputDtu> ForOffDTUMod,
            MeasurementAddressingInfo measurementInfo)
        {
            // Default tables accept only relayed entries here; the other entries in them were
            // written with just their OID, so they carry no addressing worth applying.
            if ((table == null) || (measurementInfo == null) || (table.IsDefaultTable && !measurementInfo.IsRetransmission))
                return;

            OID oid = null;
            TOI toi = null;
            if (!TryLoadOIDAndTOIFromOIDString(measurementInfo.UniqueOID, out oid, out toi))
                return;

            // A relayed entry reuses the existing relay record for the same TOI if there is one,
            // so importing twice updates that record instead of duplicating it.
            if (measurementInfo.IsRetransmission)
            {
                var retranslateAddressing = table.GetRetransmissionInputOutputAddressing(toi);
                if (retranslateAddressing == null)
                    retranslateAddressing = table.AddRetransmissionInputOutput(toi.ToStringNumeric());
                LoadIECRetransmissionMeasurementParam(retranslateAddressing, measurementInfo);
                return;
            }
           
            if (measurementInfo.IsDTU)
            {
                OID oidOn = null, oidOff = null;
                TOI toiOn = null, toiOff = null;
                if (!TryLoadOIDAndTOIFromOIDString(measurementInfo.UniqueOnOID, out oidOn, out toiOn) ||
                    !TryLoadOIDAndTOIFromOIDString(measurementInfo.UniqueOffOID, out oidOff, out toiOff))
                    return;
                // The module part of the TOI picks the branch: IU DTUs can be created on demand,
                // while RTU_OLD and DT DTUs must already exist; for any other task the entry is
                // ignored.
                var task = toi != null ? toi.Module.TObjId_Task() : ETask.BAD;
                if (task == ETask.IU)
                {
                    InputOutput measOnBase, measOffBase;
                    // Both the on and the off source must exist as active IuOutputTU outputs;
                    // otherwise the DTU is not created or linked.
                    if (!Measurements.TryGetValue(toiOn, out measOnBase) || !(measOnBase is IuOutputTU) ||
                        !measOnBase.Activity ||
                        !Measurements.TryGetValue(toiOff, out measOffBase) || !(measOffBase is IuOutputTU) ||
                        !measOffBase.Activity)
                        return;
                    var dev = measOnBase.Parent as Device;
                    InputOutput inputOutput = null;
                    // A missing DTU is created on the device that owns the on source; it is never
                    // in the list of items to delete, so it survives ClearNotExistData.
                    if (!Measurements.TryGetValue(toi, out inputOutput))
                    {
                        var iuDTU = kp.Config.AddIuOutputDTU(dev);
                        // The DTU number is the pin number plus one; for example, a TOI with
                        // Pinnum 3 gives a DTU numbered 4.
                        iuDTU.Number = (toi.Pinnum + 1);
                        dev.Children.Add(iuDTU);
                        inputOutput = iuDTU;
                    }
                    var dtu = inputOutput as IuOutputDTU;
                    if (dtu == null)                    
                        return;
                    dtu.Activity = true;
                    // Removing the DTU from the list keeps ClearNotExistData from deleting it.
                    ForOffDTUIu.Remove(dtu);
                    if (measOnBase != null)
                    {
                        var tu = measOnBase as IuOutputTU;
                        if (tu != null)
                            dtu.SourceOn = tu;
                    }
                    if (measOffBase != null)
                    {
                        var tu = measOffBase as IuOutputTU;
                        if (tu != null)
                            dtu.SourceOff = tu;
                    }
                    // The addressing record is added only after both sources are linked, and the
                    // IEC parameters then set its name and address but not its data type.
                    var inputOutputmeasurementAddressing = table.AddIOCommand(inputOutput);
                    LoadIECMeasurementParam(inputOutputmeasurementAddressing, measurementInfo);
                }
                else if(task == ETask.RTU_OLD || task == ETask.DT)
                {
                    // Module and subblock DTUs are never created here; an unknown TOI leaves the
                    // entry unapplied.
                    InputOutput dtuM;
                    if (!Measurements.TryGetValue(toi, out dtuM))
                        return;
                    dtuM.Activity = true;
                    var mDtu = dtuM as IOutputDtu;
                    if(mDtu == null)                    
                        return;
                    ForOffDTUMod.Remove(mDtu);
                    // A source is replaced only when one of the DTU's base sources has the
                    // matching TOI; otherwise the current on or off source stays.
                    var sourceOn = mDtu.BaseSources.FirstOrDefault(o => o.GetToi().Equals(toiOn));
                    var sourceOff = mDtu.BaseSources.FirstOrDefault(o => o.GetToi().Equals(toiOff));
                    if(sourceOn != null)                    
                        mDtu.BaseSourceOn = sourceOn;
                    if (sourceOff != null)
                        mDtu.BaseSourceOff = sourceOff;
                    var inputOutputmeasurementAddressing = table.AddIOCommand(dtuM);                    
                    LoadIECMeasurementParam(inputOutputmeasurementAddressing, measurementInfo);
                }
            }
            else
            {
                InputOutput measBase;
                if (!Measurements.TryGetValue(toi, out measBase))
                    return;
                // The IEC object type is derived from the measurement and its TOI rather than read
                // from the file.
                var iecTOIType = ExtensionsIoa.GetToiTypeBy(measBase, toi);
                var inputOutputmeasurementAddressing = table.AddInputOutput(measBase, iecTOIType);
                LoadIECMeasurementParam(inputOutputmeasurementAddressing, measurementInfo);
            }            
        }
        /// <summary>
        /// Finds the controller table with the same ID, or creates a new non-default table with
        /// that ID. The header is then overwritten from the file before each entry is applied.
        /// </summary>
        private void LoadTable(Controller kp, 
            Dictionary<TOI, InputOutput> Measurements,
            List<IOutputDtu> ForOffDTUIu,
            List<IOutputDtu> ForOffDTUMod,
            TableInfo tableInfo)
        {
            if ((kp == null) || (tableInfo == null))
                return;

            var tableAddressing = kp.Addressing.GetTable(tableInfo.ID);
            if (tableAddressing == null)
            {
                // If the controller refuses to add a table, the whole table is skipped, entries
                // included.
                tableAddressing = kp.Addressing.AddTable(false);
                if (tableAddressing == null)
                    return;
                tableAddressing.Identifier = tableInfo.ID;                
            }

            tableAddressing.Name = tableInfo.Name;
            // The protocol name from the proto attribute is converted back to its enum value with
            // the same mapping that GetTableInfo uses to write it.
            tableAddressing.TypeProtocol = AddressingProtocol.ProtocolByName(tableInfo.ProtocolType);

            if (tableInfo.MeasurementAddressingInfos.IsNullOrEmpty())
                return;

            foreach (var parameterInfo in tableInfo.MeasurementAddressingInfos)
                LoadMeasurementAddressing(kp, tableAddressing, Measurements, ForOffDTUIu, ForOffDTUMod, parameterInfo);
        }

        /// <summary>
        /// The channel text lists, joined by commas, the IDs of every channel whose addressing type
        /// value equals this table's identifier.
        /// </summary>
        private TableInfo GetTableInfo(TableAddressing table, IEnumerable<ChannelPU> channels)
        {
            if (table == null)
                return null;

            var channelsText = string.Empty;
            if (channels != null)
            {
                // For example, channels "ch1" and "ch2" both pointing at table 12 give "ch1,ch2"
                // for table 12; with no match the text stays empty.
                var channelsWithTable = channels.Where(ch => ch.AddressingTypeValue == table.Identifier);
                if (!channelsWithTable.IsNullOrEmpty())
                    channelsText = string.Join(DelimeterStr, channelsWithTable.Select(ch => ch.NameID).ToArray());
            }

            return new TableInfo()
            {
                ID = table.Identifier,
                Name = table.Name,
                ProtocolType = AddressingProtocol.NameByProtocol(table.TypeProtocol),
                UsedChannels = channelsText
            };
        }

        /// <summary>
        /// Copies the entries of one source table into the destination as relay entries. Tables
        /// rejected by ValidIDTable, and protocols other than IEC 60870 and DLMS, contribute
        /// nothing.
        /// </summary>
        private void LoadRetransmissionFromTableObject(Controller kp, TableAddressing table)
        {
            if (!ValidIDTable((uint)table.Identifier))
                return;

            if (!table.Inputs.IsNullOrEmpty())            
                foreach (var input in table.Inputs)                
                    switch (table.TypeProtocol)
                    {
                        case KP_AddresingProtocol.IEC60870:
                            LoadIECRetransmissionMeasurement(kp, input);
                            break;
                        case KP_AddresingProtocol.DLMS:
                            LoadDLMSRetransmissionMeasurement(kp, input);
                            break;
                    }
            // Entries that are already relayed in the source are copied as relays again, keeping
            // their original source TOI.
            if (!table.RetransmissionInputs.IsNullOrEmpty())            
                foreach (var input in table.RetransmissionInputs)
                    switch (table.TypeProtocol)
                    {
                        case KP_AddresingProtocol.IEC60870:
                            LoadIECRetransmissionMeasurement(kp, input);
                            break;
                        case KP_AddresingProtocol.DLMS:
                            LoadDLMSRetransmissionMeasurement(kp, input);
                            break;
                    }
        }

        /// <summary>
        /// Reads one table element from a file and relays its entries into the controller. IEC
        /// tables supply io elements and DLMS tables supply dlms elements, while dtu elements are
        /// never read here.
        /// </summary>
        private void LoadRetransmissionFromTable(Controller kp, XElement tableElement)
        {
            var tableElementIDAttribute = tableElement.Attribute(AttributeID);
            if (tableElementIDAttribute == null)
                return;

            var tableElementIDValue = tableElementIDAttribute.Value;
            if ((!uint.TryParse(tableElementIDValue, out uint tableID)) || (!ValidIDTable(tableID)))
                return;

            var tableElementAttribute = tableElement.Attribute(AttributeProtocol);
            if (tableElementAttribute == null)
                return;

            var tableElementValue = tableElementAttribute.Value;
            // A protocol name that maps to neither IEC 60870 nor DLMS matches no case below, so
            // the table contributes nothing.
            KP_AddresingProtocol protocol = AddressingProtocol.ProtocolByName(tableElementValue);

            foreach (var objectsElement in tableElement.Elements(NodeObjects))
                switch (protocol)
                {
                    case KP_AddresingProtocol.IEC60870:
                        foreach (var moduleElement in objectsElement.Elements(NodeIO))
                            LoadIECRetransmissionMeasurement(kp, moduleElement);
                        break;
                    case KP_AddresingProtocol.DLMS:
                        foreach (var moduleElement in objectsElement.Elements(NodeDLMS))
                            LoadDLMSRetransmissionMeasurement(kp, moduleElement);
                        break;
                }
        }

        /// <summary>
        /// Copies a relay entry into every IEC 60870 table of the destination. The new key is
        /// derived from the information object address, so every copy shares that address, and no
        /// check for duplicates is made.
        /// </summary>
        private void LoadIECRetransmissionMeasurement(Controller kp, RetransmissionInputOutputAddressing measurement)
        {
            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.IEC60870, true);

            var oid = IKPBasis.ObjId.OID.FromIoa(measurement.AddressObjInf);
            foreach (var table in tables)
            {
                var newMeasurement = table.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
                newMeasurement.AddressObjInf = measurement.AddressObjInf;
                newMeasurement.SourceTOI = measurement.SourceTOI;
                newMeasurement.DataType = measurement.DataType;
                newMeasurement.Name = measurement.Name;
                newMeasurement.MaskPermission = measurement.MaskPermission;
            }
        }

        /// <summary>
        /// Copies a directly addressed entry as a relay, with the source entry's TOI as its source.
        /// The data type and mask are copied, but the name is not.
        /// </summary>
        private void LoadIECRetransmissionMeasurement(Controller kp, InputOutputAddressing measurement)
        {
            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.IEC60870, true);

            // If any destination IEC table already addresses the same TOI directly, nothing is
            // added, so a measurement is not relayed on top of its own addressing.
            if (!tables.IsNullOrEmpty())            
                foreach (var table in tables)
                    if (table.GetInputOutputAddressing(measurement.UniqueTOI) != null)
                        return;

            var oid = IKPBasis.ObjId.OID.FromIoa(measurement.AddressObjInf);
            foreach (var table in tables)
            {
                var newMeasurement = table.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
                newMeasurement.AddressObjInf = measurement.AddressObjInf;
                newMeasurement.SourceTOI = measurement.UniqueTOI;
                newMeasurement.DataType = measurement.DataType;
                newMeasurement.MaskPermission = measurement.MaskPermission;
            }
        }
        
        /// <summary>
        /// Needs a TOI-yielding oid and a parsable unsigned ioa, and the key of each new relay
        /// entry comes from the ioa. Nothing happens when the destination has no IEC 60870 tables.
        /// </summary>
        private void LoadIECRetransmissionMeasurement(Controller kp, XElement measurement)
        {
            var oidAttribute = measurement.Attribute(AttributeOID);
            if (oidAttribute == null)
                return;

            var oid = IKPBasis.ObjId.OID.FromOidString(oidAttribute.Value);
            if (oid == null)
                return;

            var toi = oid.ToToi();
            if (toi == null)
                return;

            var ioaAttribute = measurement.Attribute(AttributeIOA);
            if ((ioaAttribute == null) || (!uint.TryParse(ioaAttribute.Value, out uint ioa)))
                return;
            var ioaOID = IKPBasis.ObjId.OID.FromIoa(ioa);

            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.IEC60870, true);
            if (tables.IsNullOrEmpty())
                return;

            // An entry that is already relayed is added to every table, with its attributes filled
            // in by LoadIECRetransmissionMeasurementParam and no duplicate check. An entry that is
            // not relayed goes through the direct-addressing check below first.
            if (toi.IsRetransmission())
            {
                foreach (var table in tables)
                {
                    var newMeasurement = table.AddRetransmissionInputOutput(ioaOID.ToStringToiNumeric());
                    LoadIECRetransmissionMeasurementParam(newMeasurement, measurement);
                }
            }
            else
            {
                if (!tables.IsNullOrEmpty())
                    foreach (var table in tables)
                        if (table.GetInputOutputAddressing(toi) != null)
                            return;

                foreach (var table in tables)
                {
                    var newMeasurement = table.AddRetransmissionInputOutput(ioaOID.ToStringToiNumeric());
                    newMeasurement.AddressObjInf = ioa;
                    newMeasurement.SourceTOI = toi;
                    // The idt attribute is optional, and when it is missing or not an integer the
                    // new entry keeps its default data type.
                    var dataTypeAttribute = measurement.Attribute(AttributeIDT);
                    if ((dataTypeAttribute != null) && (int.TryParse(dataTypeAttribute.Value, out int dataType)))
                        newMeasurement.DataType = dataType;
                }
            }
        }

        /// <summary>
        /// Copies the name and address to the record for every entry. The data type and mask are
        /// copied only for entries that are not DTUs.
        /// </summary>
        private void LoadIECMeasurementParam(InputOutputAddressing inputOutputmeasurementAddressing, MeasurementAddressingInfo measurementInfo)
        {
            if ((inputOutputmeasurementAddressing == null) || (measurementInfo == null))
                return;

            inputOutputmeasurementAddressing.Name = measurementInfo.Name;
            inputOutputmeasurementAddressing.AddressObjInf = measurementInfo.AddressObjInf;

            if (measurementInfo.IsDTU)
                return;

            inputOutputmeasurementAddressing.DataType = measurementInfo.DataType;
            inputOutputmeasurementAddressing.MaskPermission = measurementInfo.MaskPermission;
        }

        /// <summary>
        /// Copies all relay fields from a parsed entry. The source OID is parsed again from its
        /// numeric string, so an empty or unparsable string gives whatever FromOidString returns
        /// for it.
        /// </summary>
        private void LoadIECRetransmissionMeasurementParam(RetransmissionInputOutputAddressing inputOutput, MeasurementAddressingInfo measurementInfo)
        {
            if ((inputOutput == null) || (measurementInfo == null))
                return;

            var oid = IKPBasis.ObjId.OID.FromOidString(measurementInfo.SourceOID);
            inputOutput.SourceOID = oid;
            inputOutput.DataSourceName = measurementInfo.DataSourceName;
            inputOutput.Name = measurementInfo.Name;
            inputOutput.AddressObjInf = measurementInfo.AddressObjInf;
            inputOutput.DataType = measurementInfo.DataType;
            inputOutput.MaskPermission = measurementInfo.MaskPermission;
        }
        /// <summary>
        /// Fills a relay record from an element's attributes. Each attribute that is missing or
        /// does not parse leaves the matching field untouched, so values set earlier on the record
        /// remain.
        /// </summary>
        private void LoadIECRetransmissionMeasurementParam(RetransmissionInputOutputAddressing inputOutput, XElement measurement)
        {
            if (inputOutput == null)
                return;

            var srcOidAttribute = measurement.Attribute(AttributeSRCOID);
            if (srcOidAttribute != null)
            {
                // Uses the same digit-triple capture as LoadMeasurement, so for example a srcoid
                // of "1.2.3 (meter)" becomes OID 1.2.3.
                var m = RegEpxOIDNumeric.Match(srcOidAttribute.Value);
                if (m.Success && (m.Groups.Count > 1))
                {
                    var srcOid = IKPBasis.ObjId.OID.FromOidString(m.Groups[1].Value);
                    inputOutput.SourceOID = srcOid;
                }
            }

            var srcNameAttribute = measurement.Attribute(AttributeSRCName);
            if (srcNameAttribute != null)
            {
                inputOutput.DataSourceName = srcNameAttribute.Value;
            }

            var unameAttribute = measurement.Attribute(AttributeName);
            if ((unameAttribute != null) && (inputOutput != null))
                inputOutput.Name = unameAttribute.Value;

            var ioaAttribute = measurement.Attribute(AttributeIOA);
            if ((ioaAttribute != null) && (uint.TryParse(ioaAttribute.Value, out uint ioa)))
                inputOutput.AddressObjInf = ioa;

            var idtAttribute = measurement.Attribute(AttributeIDT);
            if ((idtAttribute != null) && (int.TryParse(idtAttribute.Value, out int idt)))
                inputOutput.DataType = idt;
        }

        /// <summary>
        /// The DLMS variants copy relayed entries exactly as the IEC 60870-5-104 ones do, into the
        /// tables of the destination controller that use the DLMS protocol.
        /// </summary>
        private void LoadDLMSRetransmissionMeasurement(Controller kp, RetransmissionInputOutputAddressing measurement)
        {
            // The entry is copied into every DLMS table of the destination controller.
            // Its new object address comes from its information object address, so all copies
            // share that address.
            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.DLMS, true);

            var oid = IKPBasis.ObjId.OID.FromIoa(measurement.AddressObjInf);
            foreach (var table in tables)
            {
                var newMeasurement = table.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
                newMeasurement.AddressObjInf = measurement.AddressObjInf;
                newMeasurement.SourceTOI = measurement.SourceTOI;
                newMeasurement.DataType = measurement.DataType;
                newMeasurement.Name = measurement.Name;
                newMeasurement.MaskPermission = measurement.MaskPermission;
            }
        }

        /// <summary>
        /// Applies the same rules as the IEC overload for directly addressed entries, but checks
        /// and fills only the destination's DLMS tables, and likewise does not copy the name.
        /// </summary>
        private void LoadDLMSRetransmissionMeasurement(Controller kp, InputOutputAddressing measurement)
        {
            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.DLMS, true);

            if (!tables.IsNullOrEmpty())            
                foreach (var table in tables)
                    if (table.GetInputOutputAddressing(measurement.UniqueTOI) != null)
                        return;

            var oid = IKPBasis.ObjId.OID.FromIoa(measurement.AddressObjInf);
            foreach (var table in tables)
            {
                var newMeasurement = table.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
                newMeasurement.AddressObjInf = measurement.AddressObjInf;
                newMeasurement.SourceTOI = measurement.UniqueTOI;
                newMeasurement.DataType = measurement.DataType;
                newMeasurement.MaskPermission = measurement.MaskPermission;
            }
        }

        /// <summary>
        /// Applies the same checks as the IEC element overload, but to DLMS tables; attribute
        /// filling for entries that are already relayed is shared with the IEC path.
        /// </summary>
        private void LoadDLMSRetransmissionMeasurement(Controller kp, XElement measurement)
        {
            var oidAttribute = measurement.Attribute(AttributeOID);
            if (oidAttribute == null)
                return;

            var oid = IKPBasis.ObjId.OID.FromOidString(oidAttribute.Value);
            if (oid == null)
                return;

            var toi = oid.ToToi();
            if (toi == null)
                return;

            var ioaAttribute = measurement.Attribute(AttributeIOA);
            if ((ioaAttribute == null) || (!uint.TryParse(ioaAttribute.Value, out uint ioa)))
                return;
            // The ioa is turned into an OID, and its numeric TOI form becomes the key of every
            // relay entry added below.
            var ioaOID = IKPBasis.ObjId.OID.FromIoa(ioa);

            var tables = kp.AddressingTablesByProtocol(KP_AddresingProtocol.DLMS, true);
            if (tables.IsNullOrEmpty())
                return;

            // An entry that is already relayed is copied into every DLMS table as it stands. An
            // entry that is not relayed becomes a new relay entry, unless some DLMS table already
            // addresses it directly.
            if (toi.IsRetransmission())
            {
                foreach (var table in tables)
                {
                    var newMeasurement = table.AddRetransmissionInputOutput(ioaOID.ToStringToiNumeric());
                    LoadIECRetransmissionMeasurementParam(newMeasurement, measurement);
                }
            }
            else
            {
                if (!tables.IsNullOrEmpty())
                    foreach (var table in tables)
                        if (table.GetInputOutputAddressing(toi) != null)
                            return;

                foreach (var table in tables)
                {
                    var newMeasurement = table.AddRetransmissionInputOutput(ioaOID.ToStringToiNumeric());
                    newMeasurement.AddressObjInf = ioa;
                    newMeasurement.SourceTOI = toi;
                    var dataTypeAttribute = measurement.Attribute(AttributeIDT);
                    // When idt is missing or not an integer, the new DLMS relay entry keeps its
                    // default data type.
                    if ((dataTypeAttribute != null) && (int.TryParse(dataTypeAttribute.Value, out int dataType)))
                        newMeasurement.DataType = dataType;
                }
            }
        }
    }
}
