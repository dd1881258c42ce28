using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;

namespace Grid.Logic
{
    /// <summary>
    /// Extension helpers that name objects, find controllers and interfaces in the tree, classify
    /// channels and modules, and build the folders where each controller's configuration is stored.
    /// </summary>
    public static class FnController
    {
        private const string NameDeviceTemplate = "{0} #A{1}";
        private const string NameDeviceWithNumberTemplate = "{0} {1}";

        public static string NameDevice(this string deviceName, IPropertyBase address)
        {
            // The address is read with an empty-string default, so a device with a missing address
            // still formats, ending in "#A" with nothing after it.
            return string.Format(NameDeviceTemplate, deviceName, address.Get(string.Empty));
        }

        public static string NameDeviceWithNumber(this string deviceName, int number)
        {
            return string.Format(NameDeviceWithNumberTemplate, deviceName, number);
        }

        /// <summary>
        /// Returns the display name of the nearest naming object above this one, or an empty string
        /// for a null object or when no such object is found.
        /// </summary>
        public static string GetName(this IObjectBase @object)
        {
            // The predicate is tested on the object itself first, so a controller, device, link or
            // parameter names itself.
            var device = @object?.NearestParent(o =>
                o.Definition.Type == ObjectType.Controller
                || o.Definition.Type == ObjectType.ExhibitorDevice
                || o.Definition.Type == ObjectType.CommunicationLink
                || o.Definition.Type == ObjectType.Parameter);

            if (device == null)
                return string.Empty;

            if (device.Definition.Type == ObjectType.Parameter)
            {
                // A parameter is searched for again from itself, and the predicate accepts only
                // controllers and devices, so a hit can never be the parameter itself.
                var controller = device.NearestParent(o =>
                    o.Definition.Type == ObjectType.Controller
                    || o.Definition.Type == ObjectType.ExhibitorDevice);

                if (controller == null) return string.Empty;
                if (controller == device) return device.Name;

                // The result reads as "controller name / parameter name", where the controller
                // part carries the address for exhibitor devices.
                return controller.NameDevice() + " / " + device.Name;
            }

            if (device.Definition.Type == ObjectType.CommunicationLink)
            {
                return device.Name;
            }

            return device.NameDevice();
        }


        private static string NameDevice(this IObjectBase @object)
        {
            // Only exhibitor devices and devices get the address suffix; for any other type the
            // plain object name is used.
            if (@object.Definition.Type == ObjectType.ExhibitorDevice || @object.Definition.Type == ObjectType.Device)
            {
                var device = @object.GetDevice();
                // The address is read from the object returned by GetDevice, which may be a
                // different object from the one passed in.
                return device.Name.NameDevice(device[PropertyType.DeviceAddress]);
            }

            return @object.Name;
        }

        public static string GetTypeName(this IObjectBase @object)
        {
            return @object.Definition.Name + "(" + @object.Definition.ID + ")";
        }

        #region Find Objects

        /// <summary>
        /// Определение объекта-источника имени
        /// </summary>
        /// <param name="object"></param>
        /// <returns></returns>
        public static IObjectBase NameSource(this IObjectBase @object)
        {
            // Parameters are resolved up to a controller or exhibitor device; other objects prefer
            // the communication link given by GetInterface.
            if (@object == null) return null;

            if (@object.Definition.Type == ObjectType.Parameter)
            {
                var parent = @object.NearestParent(o =>
                    o.Definition.Type == ObjectType.Controller
                    || o.Definition.Type == ObjectType.ExhibitorDevice);
                return parent ?? @object; // чтобы параметр возвращался самим собой, когда достигли корня дерева objectBase
            }

            var ifc = @object.GetInterface();
            if (ifc != null) return ifc;

            // When no interface is found, the nearest controller, exhibitor device or
            // communication link is used, and the object itself is returned if the search reaches
            // the top of the tree without a hit.
            var prt = @object.NearestParent(o =>
                    o.Definition.Type == ObjectType.Controller
                    || o.Definition.Type == ObjectType.ExhibitorDevice
                    || o.Definition.Type == ObjectType.CommunicationLink);
            return prt ?? @object; // чтобы параметр возвращался самим собой, когда достигли корня дерева objectBase
        }

        #region Обход вверх в поисках искомого объекта
        /// <summary>
        /// Breadth-first search upward along incoming links. The object itself is tested first,
        /// then each level of link sources, and the first match within a level wins in list order.
        /// </summary>
        private static IObjectBase NearestParent(this IObjectBase Object, Func<IObjectBase, bool> predicate)
        {
            if (predicate(Object))
                return Object;

            var links = Object.IncomingLinks.Select(l => l.From).ToList();

            // Nothing records objects already seen, so an object with several incoming paths is
            // tested once per path. A cycle in the incoming links that holds no match would keep
            // this loop from ending.
            while (links.Any())
            {
                var result = links.FirstOrDefault(predicate);
                if (result != null)
                    return result;

                var parents = new List<IObjectBase>();
                foreach (var link in links)
                    parents.AddRange(link.IncomingLinks.Select(l => l.From));
                links = parents;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Определение интерфейса
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static IObjectBase GetInterface(this IObjectBase Object)
        {
            // Walks up through Parent and stops at the root without testing it.
            for (var o = Object; o != null && o.Definition.Type != ObjectType.Root; o = o.Parent())
            {

                // A device or agent found before any communication link means the object is served
                // through a logical protocol, so no interface is returned.
                if (o.Definition.IsDevice() || o.Definition.IsAgent()) // protocol = logic
                    return null;

                if (o.Definition.Type == ObjectType.CommunicationLink) // protocol = native
                    return o;
            }
            return null;
        }

        /// <summary>
        /// Метод определения объекта, к которому относится Object, относительно устройтв
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static IObjectBase GetDeviceController(this IObjectBase Object)
        {
            // Recurses up the parents until GetDevice yields a controller. The walk stops with
            // null at a server or when the object has no parent.
            var Device = Object.GetDevice();
            if (Device != null)
            {
                if (Device.EqualType(ObjectType.Controller)) 
                    return Device;

                var Parent = Object.Parent();
                if (Parent != null && !Device.EqualType(ObjectType.Server)) 
                    return Parent.GetDeviceController();
            }
            return null;
        }

        /// <summary>
        /// Метод определения объекта, к которому относится Object, относительно устройтв
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static IObjectBase GetController(this IObjectBase Object)
        {
            // Recurses up through agent devices until an agent controller is found; any other
            // agent type ends the walk with null.
            var Agent = Object.GetAgent();
            if (Agent != null)
            {
                if (Agent.EqualType(ObjectType.AgentController))
                    return Agent;

                var Parent = Object.Parent();
                if (Parent != null && Agent.EqualType(ObjectType.AgentDevice))
                    return Parent.GetController();
            }
            return null;
        }

        #endregion

        #region Checks

        /// <summary>
        /// Проверка, является ли subblok подключенный по последовательному порту
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static bool IsSubblokConnectedSerialPort(this IObjectBase Object)
        {
            return Object.EqualType(ObjectType.Device) &&
                   (Object.EqualSubType(ObjectSubtype.Module_TIT) || Object.EqualSubType(ObjectSubtype.Module_TII));
        }

        /// <summary>
        /// Проверка, является ли объект каналом к серверу
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static bool IsChannelToServer(IObjectBase Object)
        {
            return IsChannelToServer(Object.Definition);
        }

        public static bool IsSubbloksChannelKP(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.ControllerLogicChannel && definition.EqualSubType(ObjectSubtype.Subbloks);
        }

        public static bool IsOperatorPanelChannelKP(IObjectBase Object)
        {
            return IsOperatorPanelChannelKP(Object.Definition);
        }

        public static bool IsOperatorPanelChannelKP(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.ControllerLogicChannel && definition.EqualSubType(ObjectSubtype.Device_OperatorPanel);
        }

        public static bool IsRadiowatchChannelKP(IObjectBase Object)
        {
            return IsRadiowatchChannelKP(Object.Definition);
        }

        public static bool IsRadiowatchChannelKP(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.ControllerLogicChannel && definition.EqualSubType(ObjectSubtype.Device_RadioWatch);
        }

        public static bool IsChannelToServer(IObjectDefinition definition)
        {
            // The channel check applies to all of the HDLC, IEC101 and IEC104 subtypes; the
            // dictionary types these channels as LogicChannel (see Workspace's channel search).
            return definition.IsLogicalChannel() &&
                   (definition.EqualSubType(ObjectSubtype.ChannelHDLC) ||
                   definition.EqualSubType(ObjectSubtype.ChannelIEC101) ||
                   definition.EqualSubType(ObjectSubtype.ChannelIEC104));
        }

        public static bool IsChannelConfigModem(this IObjectBase Object)
        {
            return IsChannelConfigModem(Object.Definition);
        }

        public static bool IsChannelConfigModem(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Configuration && definition.EqualSubType(ObjectSubtype.Modem);
        }

        public static bool IsChannelIU(this IObjectBase Object)
        {
            return IsChannelIU(Object.Definition);
        }

        public static bool IsChannelIU(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.ControllerLogicChannel && definition.EqualSubType(ObjectSubtype.GRP_DeviceIU);
        }

        /// <summary>
        /// Проверка, является ли внешние модули
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static bool IsExternalDevices(IObjectBase parent)
        {
            return parent.CheckTag(TagID.ExternalDevices);
        }

        /// <summary>
        /// Проверка, является ли Объект ТМ модулем
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static bool IsModulesTM(IObjectBase Object)
        {
            return IsModulesTM(Object.Definition);
        }

        /// <summary>
        /// Проверка, является ли Объект ТМ модулем
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static bool IsModulesTM(IObjectDefinition Object)
        {
            return Object.EqualSubType(ObjectSubtype.Module_TI) ||
                   Object.EqualSubType(ObjectSubtype.Module_TII) ||
                   Object.EqualSubType(ObjectSubtype.Module_TIT) ||
                   Object.EqualSubType(ObjectSubtype.Module_TS) ||
                   Object.EqualSubType(ObjectSubtype.Module_TS3) ||
                   Object.EqualSubType(ObjectSubtype.Module_TU) ||
                   Object.EqualSubType(ObjectSubtype.Module_USO) ||
                   Object.EqualSubType(ObjectSubtype.Module_MP);
        }

        /// <summary>
        /// Проверка, является ли Объект модулем МП
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static bool IsModulesMP(IObjectDefinition Object)
        {
            return Object.EqualSubType(ObjectSubtype.Module_USO) ||
                   Object.EqualSubType(ObjectSubtype.Module_TIT) ||
                   Object.EqualSubType(ObjectSubtype.Module_TS) ||
                   Object.EqualSubType(ObjectSubtype.Module_TU);
        }

        #endregion

        #region Функции по работе с древом
        /// <summary>
        /// !!!! TrackerEventBase.New
        /// </summary>
        /// <param name="kp"></param>
        /// <returns></returns>
        public static IObjectBase ChannelMainKP(IObjectBase kp)
        {
            // Only direct children are searched, and the first server channel found is returned.
            return kp.FindChild(IsChannelToServer, SearchMode.OneLevel);
        }
        #endregion

        #region По работе с путями


        public static IObjectBase GetEquipmentSet(this IObjectBase controller)
        {
            // The 0 argument is passed through to FindChildByTag as it stands.
            return controller.FindChildByTag(TagID.ExternalTM, 0);
        }

        /// <summary>
        /// Формирование директории для хранения конфигурации по Pt42B.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="baseDir"></param>
        /// <returns></returns>
        public static string GetNameDirController(IObjectBase controller, string baseDir)
        {
            // A FolderFiles property set on the owning controller wins. An empty or whitespace
            // value, or exactly "./", falls back to the generated path.
            string path = null;
            var folderFiles = controller.GetDeviceController()?[PropertyType.FolderFiles];
            if (!string.IsNullOrWhiteSpace(folderFiles?.Value?.ToString()) && 
                folderFiles.Value.ToString() != "./")
            {
                path = folderFiles.Value.ToString();
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                // GetNameDirKP always returns a non-empty string, so this method never returns
                // null or empty.
                path = GetNameDirKP(controller, baseDir);
            }

            return path;
        }

        /// <summary>
        /// Формирование директории для хранения конфигурации по ГРАН.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="baseDir"></param>
        /// <returns></returns>
        public static string GetNameDirKP(IObjectBase controller, string baseDir)
        {
            // A separator is appended only to a non-empty base. For example, "D:/cfg" becomes
            // "D:/cfg\", while an empty base stays empty, giving a relative path.
            string dirName = baseDir ?? string.Empty;
            if (dirName.Length > 0 && dirName[dirName.Length - 1] != '\\' && dirName[dirName.Length - 1] != '/')
                dirName += @"\";
            if (controller == null)
            {
                return dirName + @"UndefController\";
            }

            dirName += @"Сервер\"; 

            IObjectBase logicalChannel = controller.GetLogicalChannel();

            // The result has the shape base\Сервер\<channel node>\<GUID>\. With no logical channel
            // the fixed "Непосредственное подключение" folder is used, and a controller without a
            // GUID gets "-".
            dirName += logicalChannel == null ? 
                @"Непосредственное подключение\" : 
                logicalChannel.GetOPCNameNode() + @"\";

            string SuspVal = controller.GetGUID();
            dirName += SuspVal + @"\";

            return dirName;
        }

        /// <summary>
        /// !!!! Тег в словаре OPCArchiveParametersImport PrintName = OPCMinNumberWidth 
        /// Dictionary with TagID = OPCArchiveParametersImport, AFTER .Text LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCDataExportImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCDataMappingImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCExternalTMExportImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCExternalTMImportImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCMainObjectAllParamExportImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCUDPExportImport, BEFORE .Parent LIKE '%OPCMinNumberWidth%'
        /// Dictionary with TagID = OPCArchiveParametersImport, AFTER .Text LIKE '%OPCMinNumberWidth%'
        /// !!!! Свойство в словаре предметном OPCMinNumberWidth DefaultValue Property = OPCMinNumberWidth 
        /// !!!! Имя в OPC NODE
        /// !!!! сложить в OPC шину опросную опрашиваемого устройства
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string GetOPCNameNode(this IObjectBase obj)
        {
            var objDef = obj.Definition;
            // The object number is read with 1 as its default.
            var number = obj.GetNumber(1);
            var nameObject = string.Empty;
            // A width of 0, or a number that is not positive, leaves the print name without a
            // suffix. For example, with width 3 and number 7 the name becomes "Name_007"; a number
            // longer than the width is not cut.
            if (number > 0 && objDef.SubType.OPCMinNumberWidth != 0)
            {
                nameObject = objDef.PrintName + "_";
                var format = "{0:D" + objDef.SubType.OPCMinNumberWidth + "}";
                nameObject += string.Format(format, number);
            }
            else
            {
                nameObject = objDef.PrintName;
            }
            return nameObject;
        }
        #endregion
    }
}
