/*
 * Converts a source device that names an OPC server file into an OpcObject tree for export.
 * CreateIu loads that server object from the file, or reuses it from a cache keyed by the device's
 * file name, then creates the device and copies the server tree into it through
 * CopyObjectRecurcive and CopyChild. While copying, each measure node is matched to one of the
 * source device's linked measures and kept only if that measure is active and enabled for this
 * center. CreateIu stores the server object and the linked measures in instance fields that the
 * copy methods read, so those methods depend on CreateIu having set them first. After the tree is
 * built, device-level and configuration properties are added from the source device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OPCBase;
using Melnoro.Dictionary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.ImportExport;

namespace Melnoro.Import.OPC.Model.Converters.IU
{
    /// <summary>
    /// Holds per-call state (_opcDevice, _chlidren) that CreateIu overwrites for each device, plus
    /// a cache that lasts as long as the converter instance.
    /// </summary>
    internal class LibXmlConverter : IuConverterBase, IObjectConverter
    {
        #region Fields
        /// <summary>Объект OPC(Д)-сервера в формате xml</summary>
        private IObject _opcDevice;
        /// <summary>Дочерние элементы измерений T3K</summary>
        private IEnumerable<SmallObject> _chlidren;
        /// <summary>Кэш словарей из OPC(Д)-серверов в формате xml, где ключ - предопределённый полный путь, а значение - кортеж списка измерений T3K и OPC(Д)-сервера</summary>
        private Dictionary<string, Tuple<IEnumerable<SmallObject>, IObject>> _cache;
        #endregion Fields

        #region Constructors

        public LibXmlConverter( Grid.IDictionary dictionary, int centerIndex, bool scada )
            : base( dictionary, centerIndex, scada )
        {
            // The cache key is the raw FileName value, so "*a.xml" and "a.xml" are cached
            // separately even if they resolve to the same file.
            _cache = new Dictionary<string, Tuple<IEnumerable<SmallObject>, IObject>>();
        }
        #endregion Constructors

        #region Methods

        #region IObjectConverter Members

        /// <summary>
        /// Returns null when no server object could be loaded; otherwise returns a device whose
        /// children mirror the server tree, filtered to this device's matching measures.
        /// </summary>
        protected override OpcObject CreateIu( SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition,
                                               SmallObject srcChannel )
        {
            // Cleared first so that a failed load never leaves the previous device's server object
            // or measures in place.
            _chlidren = null;
            _opcDevice = null;
            // Папка \OPCServers
            var fileName = srcDevice.Get<string>( Grid.PropertyType.FileName, string.Empty );
            // Кэшируем ?
            if ( _cache.TryGetValue( fileName, out Tuple<IEnumerable<SmallObject>, IObject> cache ) )
            {
                // On a cache hit the measures come from this device's own links and not from the
                // cached Item1, so each device is matched against its own measures.
                _chlidren = srcDevice.Links.Select( l => l.To );
                _opcDevice = cache.Item2;
            }
            else
            {
                var filePath = fileName.GetFilename();
                // If the resolved path does not exist, the leading '*' is toggled and the name is
                // resolved again. For example, "*lib.xml" becomes "lib.xml" and "lib.xml" becomes
                // "*lib.xml". The second path is not checked before it is opened.
                if ( !File.Exists( filePath ) )
                {
                    // При неправильном назаначении исходного пути приходится
                    // самостоятельно изменять его.
                    if ( fileName.StartsWith( "*" ) )
                        filePath = fileName.TrimStart('*');
                    else
                        filePath = "*" + fileName;
                    filePath = filePath.GetFilename();
                }
                // The upper-cased protocol name is only used by the template-based loader below.
                var protocolName = srcDevice.Get<string>( Grid.PropertyType.TemplateCsv, string.Empty ).ToUpper();
                // A file whose name without extension starts with the DicTemplatesName setting is
                // read through the CSV-template loader; any other file is parsed as plain XML.
                if ( Path.GetFileNameWithoutExtension( filePath ).StartsWith( Melnoro.Dictionary.Properties.Settings.Default.DicTemplatesName ) )
                {
                    _opcDevice = OpcXMLLargeFileLoader.ReadByCSVTemplate( new OpcXml(), filePath, Dictionary.PluginsDictionary, protocolName, false );
                }
                else
                {
                    // The file is opened read-only and shared for reading, and the stream is
                    // disposed as soon as Read returns.
                    using ( FileStream xmlStream = new FileStream( filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                    {
                        _opcDevice = new OpcXml().Read( xmlStream, Dictionary.PluginsDictionary );
                    }
                }
            }
            OpcObject newDevice = null;
            if ( _opcDevice != null )
            {
                // Trailing '$' characters are trimmed and a "_{0:D3}" placeholder is appended, so
                // "Dev$$" becomes "Dev_{0:D3}". D3 pads a number to three digits, so 7 would
                // become "007"; the placeholder is passed to CreateObject unformatted.
                var deviceName = Grid.ObjectDefinitionExtentions.Get<string>( deviceDefinition, Grid.PropertyType.IuOpcPrintName, string.Empty ).TrimEnd( '$' ) + "_{0:D3}";
                // The device takes the server definition's UserID, narrowed to short, and number
                // -1.
                newDevice = CreateObject( OPCBase.ObjectType.Device, ( short )_opcDevice.Definition.UserID, -1, deviceName );
                // _chlidren is still null only on a cache miss, which is why this branch both sets
                // it and adds the cache entry.
                if ( _chlidren == null )
                {
                    // Select is lazy, so the sequence re-reads srcDevice.Links each time it is
                    // enumerated.
                    _chlidren = srcDevice.Links.Select( l => l.To );
                    // The cache is filled only here, after a device has loaded, so a file that
                    // fails to load is re-read on every call. Later devices sharing the same path
                    // reuse the loaded server object but take measurements from their own links.
                    _cache.Add( fileName, new Tuple<IEnumerable<SmallObject>, IObject>( _chlidren, _opcDevice ) );
                }
                // The tree has to be copied before AddConfig runs, because AddConfig looks for the
                // UserID 44 child among the children this copy creates.
                CopyObjectRecurcive( newDevice, _opcDevice );
                AddDeviceProperties( srcDevice, newDevice );
                // When no child has UserID 44, null is passed and AddConfig returns without doing
                // anything.
                AddConfig( srcDevice, newDevice.Children.FirstOrDefault( c => c.Definition.UserID == 44 ) );
            }
            return newDevice;
        }

        /// <summary>
        /// Copies every property of xmlObj with ImportAction.Add, then walks its children. Measure
        /// nodes are copied only when a matching source measure passes CheckMeasure; every other
        /// node is copied unconditionally, and CopyChild recurses into its subtree.
        /// </summary>
        private void CopyObjectRecurcive( OpcObject @object, OPCBase.IObject xmlObj )
        {
            foreach ( var prop in xmlObj.Properties )
            {
                AddProperty( @object, prop.Value, ( PropertyType )prop.Definition.ID, ImportAction.Add );
            }
            foreach ( var xmlObjChild in xmlObj.Children )
            {
                if ( IsMeasureObject( xmlObjChild ) )
                {
                    // The name is taken after the first dot, so "Dev.Ch1.U" becomes "Ch1.U". A
                    // name without a dot gives IndexOf -1, and Substring(0) keeps the whole name.
                    var xmlObjName = TrimIuMeasureName( xmlObjChild.FullName );
                    // Builds the key from properties 7524 and 7514, joined by '|'. Values 5 and 12
                    // give "5|12"; a missing property becomes an empty string, for example "5|".
                    var xmlObjHiAdr = string.Format( "{0}|{1}", xmlObjChild.PropertyByID( 7524 )?.Value, xmlObjChild.PropertyByID( 7514 )?.Value );
                    // This is a lazy query, so Count and FirstOrDefault below each enumerate the
                    // links again.
                    var srcMeasures = _chlidren.Where( m => m.Get<string>( Grid.PropertyType.IntAddrInOut, string.Empty ).Equals( xmlObjHiAdr ) );
                    // If several measures share the address, the one whose Name equals the trimmed
                    // node name is chosen. If exactly one shares it, that one is taken whatever
                    // its name. If none share it, the result is null.
                    SmallObject third = srcMeasures.Count() > 1 ? srcMeasures.FirstOrDefault( m => m.Get<string>( Grid.PropertyType.Name, string.Empty ).Equals( xmlObjName ) ) : srcMeasures.FirstOrDefault();
                    // Костыль из за проблем в данных ((
                    if ( third == null )
                        third = _chlidren.FirstOrDefault( m => m.Get<string>( Grid.PropertyType.Name, string.Empty ).Equals( xmlObjName ) );
                    // A measure node with no match, or whose match fails CheckMeasure, is dropped
                    // together with its whole subtree.
                    if ( CheckMeasure( third ) )
                    {
                        // CopyChild first copies the XML node's own properties and children;
                        // AddPropertyMeasure then adds or replaces properties taken from the
                        // source measure.
                        var measure = CopyChild( @object, xmlObjChild );
                        AddPropertyMeasure( measure, third, xmlObjChild );
                    }
                }
                else
                    CopyChild( @object, xmlObjChild );
            }
        }

        private bool CheckMeasure( SmallObject measure )
        {
            // True only for a non-null, active measure whose MaskCenters has bit _centerIndex set.
            // For example, mask 5 (binary 101) with index 2 gives 5>>2 = 1, so it passes; with
            // index 1 it gives 2&1 = 0, so it fails.
            return measure != null && measure.Get<bool>( Grid.PropertyType.Activity, false ) && ( ( measure.Get<int>( Grid.PropertyType.MaskCenters, 0 ) >> _centerIndex ) & 1 ) == 1;
        }

        private OpcObject CopyChild( OpcObject @object, OPCBase.IObject child )
        {
            // The copy keeps the XML child's type, UserID (narrowed to short), number and name.
            var channel = CreateObject( child.Definition.Type, ( short )child.Definition.UserID, child.Number, child.Name );
            CopyObjectRecurcive( channel, child );
            // The child is attached to its parent only after its whole subtree has been filled.
            @object.Add( channel );
            return channel;
        }

        private string TrimIuMeasureName( string measureName )
        {
            var pos = measureName.IndexOf( '.' );
            return measureName.Substring( pos + 1 );
        }
        #endregion IObjectConverter Members

        #region Private Methods

        /// <summary>
        /// Only the listed UserIDs count as measure nodes. 45 and 105 return false explicitly,
        /// which is the same result as any unlisted ID.
        /// </summary>
        private static bool IsMeasureObject( OPCBase.IObject node )
        {
            switch ( node.Definition.UserID )
            {
                case 13:
                case 29:
                case 47:
                case 49:
                case 50:
                case 113:
                case 155:
                case 159:
                case 573:
                    return true;
                case 45:
                case 105:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// True only for UserIDs 44 and 108.
        /// </summary>
        private static bool IsNotMeasureObject( OPCBase.IObject node )
        {
            switch ( node.Definition.UserID )
            {
                case 44:
                case 108:
                    return true;
            }
            return false;
        }

        private void AddDeviceProperties( SmallObject srcDevice, OpcObject device )
        {
            // Параметры из таблицы typeChannel для кроссплатформенной поддержки (в фоновом режиме собираем все)

            // Время опроса всего цикла
            AddProperty( device, srcDevice.Get<int>( Grid.PropertyType.ObjectNumber, 0 ), PropertyType.OPCD_TS870, ImportAction.None );
            // Признак периодичности опроса параметра. Дискретные параметры опрашиваются всегда вне зависимости от значения данного поля. 
            AddProperty( device, srcDevice.Get<int>( Grid.PropertyType.ID_IED, 0 ), PropertyType.OPCD_TS3039, ImportAction.Add);
            // Проверяем - загружен ли словарь OPC(Д)-сервера с параметрами
            AddProperty( device, 3039, PropertyType.OPCD_STATUS, ImportAction.None);
            // Имя
            var name = srcDevice.Get<string>( Grid.PropertyType.Name, string.Empty );
            // The name from the XML is replaced only when the source device has a non-empty name.
            AddProperty( device, name, PropertyType.Name, string.IsNullOrEmpty( name ) ? ImportAction.None : ImportAction.Replace );
            // Параметры из таблицы typeChannel для OPC(Д)-сервера
            AddProperty( device, PropertyType.OPCD_TS868, srcDevice[Grid.PropertyType.DeviceAddress], ImportAction.Replace);
            AddProperty( device, PropertyType.OPCD_ExchangeParams, srcDevice[Grid.PropertyType.DebugIU], ImportAction.Replace);
            AddPropertyIfExists( device, PropertyType.OPCD_TS752, srcDevice[Grid.PropertyType.PasswordFirstLevel], ImportAction.Replace);
            AddPropertyIfExists( device, NumPortIuToWrite, PropertyType.OPCD_NumPort, ImportAction.Replace);
            // The IP address and TCP port from the linked channel are added only when no
            // port-number property ended up on the device.
            if ( device.Properties.FirstOrDefault( p => p.Definition.ID == ( int )PropertyType.OPCD_NumPort ) == null )
            {
                // The channel linked to the source device is looked up in the base class's
                // DeviceVsChannel map.
                var linkedChannel = DeviceVsChannel[ srcDevice ];
                AddPropertyIfExists( device, PropertyType.OPCD_TS742, linkedChannel[Grid.PropertyType.IPAddress], ImportAction.Replace);
                AddPropertyIfExists( device, PropertyType.OPCD_TS743, linkedChannel[Grid.PropertyType.TCPIPPort], ImportAction.Replace);
            }
        }

        /// <summary>
        /// Does nothing when the configuration child is missing. Otherwise it adds the
        /// configuration properties, then writes dates for the backup ports found in the two period
        /// child groups.
        /// </summary>
        private void AddConfig( SmallObject srcDevice, OpcObject config )
        {
            if ( config == null )
                return;
            AddConfigProperties( srcDevice, config );
            var capabilities = srcDevice.Get<IU_Capabilities>( Grid.PropertyType.Capabilities, 0 );
            // Дата последнего включения по каждому резервному каналу обмена. Дата записывается в виде количества секунд начиная с 1-го января 1970 года.
            var backupPortsOn = srcDevice.Child( Grid.ObjectConsts.MelnoroPeriodsGroups );
            // Dates go to the child with UserID 45, and only when both the source group and that
            // child exist.
            if ( backupPortsOn != null )
            {
                var dataCh = config.Children.FirstOrDefault( c => c.Definition.UserID == 45 );
                if ( dataCh != null )
                {
                    // The loop runs with i from 0 through 16. Each step reads source property
                    // 120+i and writes OPCD_TS7630+i; for example, i = 3 reads 123 and writes
                    // OPCD_TS7633.
                    for ( var i = 0; i <= 16; i++ )
                    {
                        var seconds = backupPortsOn.Get<int>( ( Grid.PropertyType ) ( 120 + i ), -1 );
                        // The default of -1 means absent or negative values are skipped, so a
                        // value of 0 still yields 1 Jan 1970.
                        if ( seconds >= 0 )
                        {
                            // Seconds are counted from 1 Jan 1970. For example, 3600 gives
                            // 1 Jan 1970 01:00.
                            AddProperty( dataCh, new DateTime( 1970, 1, 1 ) + TimeSpan.FromSeconds( seconds ), PropertyType.OPCD_TS7630 + i, ImportAction.Replace ) ;
                        }
                    }
                }
            }
            // Дата последнего включения по каждому резервному каналу опроса. Дата записывается в виде количества секунд начиная с 1-го января 1970 года.
            backupPortsOn = srcDevice.Child( Grid.ObjectConsts.MelnoroPeriodsJournals );
            if ( backupPortsOn != null )
            {
                // Dates from the journals group go to the child with UserID 53.
                var commandCh = config.Children.FirstOrDefault( c => c.Definition.UserID == 53 );
                if ( commandCh != null )
                {
                    // The loop runs with i from 0 through 15. Each step reads property 121+i and
                    // writes OPCD_TS7189+i; for example, i = 0 reads 121 and writes OPCD_TS7189.
                    for ( var i = 0; i < 16; i++ )
                    {
                        var seconds = backupPortsOn.Get<int>( ( Grid.PropertyType ) ( 121 + i ), -1 );
                        if ( seconds >= 0 )
                        {
                            AddProperty( commandCh, new DateTime( 1970, 1, 1 ) + TimeSpan.FromSeconds( seconds ), PropertyType.OPCD_TS7189 + i, ImportAction.Replace );
                        }
                    }
                }
            }
        }

        private void AddConfigProperties( SmallObject srcDevice, OpcObject config )
        {
            // Номер СП с учетом КП Ufs
            if ( srcDevice[Grid.PropertyType.KU_Numerator] != null && srcDevice[Grid.PropertyType.KU_Denominator] != null )
            {
                // Both numerator and denominator must be present. They are written as "n/d", so
                // 10000 and 100 give "10000/100". Formatting follows the current culture, so 0.5
                // may appear as "0,5".
                AddProperty( config, string.Format( "{0}/{1}", srcDevice.Get<double>( Grid.PropertyType.KU_Numerator, 1.0 ), srcDevice.Get<double>( Grid.PropertyType.KU_Denominator, 1.0 ) ),
                             PropertyType.OPCD_TS862, ImportAction.Replace );
            }
            // Номер причастного к ретранслятору СП с учетом КП Ufs
            if ( srcDevice[Grid.PropertyType.KI_Numerator] != null && srcDevice[Grid.PropertyType.KI_Denominator] != null )
            {
                AddProperty( config, string.Format( "{0}/{1}", srcDevice.Get<double>( Grid.PropertyType.KI_Numerator, 1.0 ), srcDevice.Get<double>( Grid.PropertyType.KI_Denominator, 1.0 ) ),
                             PropertyType.OPCD_TS863, ImportAction.Replace );
            }
            // Таймаут
            AddProperty( config, PropertyType.OPCD_TS2000, srcDevice[Grid.PropertyType.PasswordFirstLevel], ImportAction.Replace );
            // Макс. допустимый интервал между приемом запроса связи и ответом
            AddProperty( config, PropertyType.OPCD_TS7015, srcDevice[Grid.PropertyType.EventPollInterval], ImportAction.Replace );
            // Макс. допустимое время задержки ответа на запрос связи
            AddProperty( config, PropertyType.OPCD_TS459, srcDevice[Grid.PropertyType.TimeSyncPeriod], ImportAction.Replace );
            // Макс. кол-во циклов, допустимых для опроса КП + 1
            AddProperty( config, PropertyType.OPCD_TS7532, srcDevice[Grid.PropertyType.StartAddressTIT], ImportAction.Replace );
            // Макс. кол-во циклов, допустимых для чтения группы ТИД + 1
            AddProperty( config, PropertyType.OPCD_TS7226, srcDevice[Grid.PropertyType.StartAddressTS], ImportAction.Replace );
            // Макс. время, допустимое для одного цикла опроса КП
            AddProperty( config, PropertyType.OPCD_TS858, srcDevice[Grid.PropertyType.StartAddressTU], ImportAction.Replace );
            // Плановое время, к которому рассчитывается время опроса КП
            if ( srcDevice[Grid.PropertyType.OscListInterval] != null )
            {
                // A negative interval is skipped. FromOADate(0.0) is 30 Dec 1899 at midnight and
                // the minutes are added to it, so 90 gives 30 Dec 1899 01:30.
                int planTime = srcDevice.Get<int>( Grid.PropertyType.OscListInterval, 0 );
                if ( planTime >= 0 )
                {
                    DateTime dt = DateTime.FromOADate( 0.0 );
                    dt = dt.AddMinutes( planTime );
                    AddPropertyIfExists( config, dt, PropertyType.OPCD_TS7647, ImportAction.Replace);
                }
            }
        }

        /// <summary>
        /// Overlays a kept measure node with data from its matched source measure. First the XML
        /// properties are applied again: the listed address-related IDs replace existing values,
        /// and all others use Add. Then status, name, masks, the IEC address and type-specific
        /// properties are added.
        /// </summary>
        private void AddPropertyMeasure( OpcObject measure, SmallObject srcMeasure, OPCBase.IObject srcChild )
        {
            foreach ( var prop in srcChild.Properties )
            {
                PropertyType propId = ( PropertyType )prop.Definition.ID;
                switch ( propId )
                {
                    case PropertyType.OPCD_TS873:
                    case PropertyType.OPCD_TS874:
                    case PropertyType.OPCD_TS886:
                    case PropertyType.OPCD_Address_Object:
                    case PropertyType.OPCD_Address_FieldValue:
                    case PropertyType.OPCD_Address_FieldName:
                        AddProperty( measure, prop.Value, propId, ImportAction.Replace ); break;
                    default:
                        AddProperty( measure, prop.Value, propId, ImportAction.Add ); break;
                }
            }
            // Номер объекта
            AddProperty( measure, srcChild.Number, PropertyType.OPCD_TS870, ImportAction.None );
            // Состояние
            AddProperty( measure, 2035, PropertyType.OPCD_STATUS, ImportAction.None );
            // Флаг Присвоения состояния "Не обновлялся"
            AddProperty( measure, false, PropertyType.OPCD_TS2043, ImportAction.None );
            // Комментарий
            AddPropertyIfExists( measure, srcChild.Name, PropertyType.OPCD_Comment, ImportAction.Replace );
            // Флаг автоматической обработки
            AddPropertyIfExists( measure, PropertyType.AutoProc, srcMeasure[Grid.PropertyType.Activity], ImportAction.Replace );
            // Наименование
            var name = srcMeasure.Get<string>( Grid.PropertyType.Description, string.Empty );
            // Without a Description, the measure's own name is added with Add; with one, the
            // Description replaces the name.
            if ( string.IsNullOrEmpty( name ) )
                AddProperty( measure, measure.Name, PropertyType.Name, ImportAction.Add );
            else
                AddProperty( measure, name, PropertyType.Name, ImportAction.Replace );

            // Mask group and mask center properties are skipped for UserIDs 45 and 47.
            if ( measure.Definition.UserID != 45 && measure.Definition.UserID != 47 )
            {
                AddPropertyMaskGroup( measure, srcMeasure );
                AddPropertyMaskCenters( measure, srcMeasure );
            }

            int iec = GetIecAddress( srcMeasure );
            // Only a non-negative IEC address is written.
            if ( iec >= 0 )
            {
                AddPropertyIfExists( measure, iec, PropertyType.OPCD_TS7529, ImportAction.Replace);
            }    
            // Extra properties depend on the node's UserID: 50 and 113 get analog properties, 155
            // gets a mnemonic and four thresholds, and 29 gets harmonic properties.
            switch ( measure.Definition.UserID )
            {
                case 50:
                case 113:
                {
                    AddAnalogMeasureProperties( measure, srcMeasure );
                } break;
                case 155:
                {
                    // Source property type 309 is read as text and written only when it is not
                    // blank.
                    var mnemonic = srcMeasure.Get<string>( ( Grid.PropertyType ) 309, string.Empty );
                    if ( !string.IsNullOrWhiteSpace( mnemonic ) )
                    {
                        AddPropertyIfExists( measure, mnemonic, PropertyType.OPCD_TS7541, ImportAction.Replace);
                    }
                    AddPropertyIfExists( measure, PropertyType.OPCD_TS7525, srcMeasure[Grid.PropertyType.AbsoluteAperture], ImportAction.Replace);
                    AddPropertyIfExists( measure, PropertyType.OPCD_TS303, srcMeasure[Grid.PropertyType.Threshold1], ImportAction.Replace);
                    AddPropertyIfExists( measure, PropertyType.OPCD_TS304, srcMeasure[Grid.PropertyType.Threshold2], ImportAction.Replace);
                    AddPropertyIfExists( measure, PropertyType.OPCD_TS302, srcMeasure[Grid.PropertyType.Threshold3], ImportAction.Replace);
                    AddPropertyIfExists( measure, PropertyType.OPCD_TS305, srcMeasure[Grid.PropertyType.Threshold4], ImportAction.Replace);
                } break;
                case 29:
                {
                    AddHarmonicProperties( measure, srcMeasure );
                } break;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Accepts only source devices with definition 200400 and a non-empty FileName, which is
        /// the value CreateIu uses to locate the server file.
        /// </summary>
        protected override bool SupportedDevice( SmallObject srcDevice )
        {
            return srcDevice.DefinitionId == 200400 && srcDevice.Get<string>( Grid.PropertyType.FileName, string.Empty ) != string.Empty;
        }
        #endregion Methods
    }
}
