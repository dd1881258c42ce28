/*
 * Converts a controller's reserve-power settings and its door and lid input assignments to and
 * from tm_base.xml inside a configuration package. Writing picks one of two builders by controller
 * type; both produce the same layout. That layout is a version element, then the alarm correction
 * time and a ReservePower element when a reserve module is set, then OpenDoor and OpenLid
 * elements. Reading handles only MP controllers: it restores the same values and re-tags the
 * inputs, first resetting every input's event.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.RAY.TmMpXml
{
    public class TmMpXml
    {
        # region Consts
        private const string NodeVersion = "version";
        private const string NodeReservePower = "ReservePower";
        private const string NodeAlarmCorrectionTimeMs = "alarm_correction_time_ms";
        private const string NodeOpenLid = "OpenLid";
        private const string NodeOpenDoor = "OpenDoor";
        private const string AttributeInverse = "Inverse";
        private const string AttributeInput = "Input";
        private const string AttributeModule = "Module";
        # endregion -- Consts ---

        # region Methods
        /// <summary>Сохранение в пакет</summary>
        public bool FromModel(Controller kp, IPackage package)
        {
            // The MP check runs first, so a controller that passed both checks would be written in
            // MP04 form.
            if (kp.IsMPControllerType(out var mp04))
                return FromModelMP04(mp04, package);
            if (kp.IsKPRControllerType(out var kpr))
                return FromModelKPR01M(kpr, package);
            // For any other controller type, no file is added to the package.
            return false;
        }

        /// <summary>Сохранение в пакет</summary>
        public bool FromModelKPR01M(ControllerKPR01M kpr, IPackage package)
        {
            // The version element is always 1; ToModel never reads it.
            var root = new XElement("root",
                new XElement(NodeVersion, 1)
            );

            //Резерв
            var module = kpr.ReserveModule;
            // When there is no reserve module, neither the alarm time nor ReservePower is written,
            // so reading such a file leaves those model values unchanged.
            if (module.HasValue)
            {
                root.Add(
                    new XElement(NodeAlarmCorrectionTimeMs, kpr.SOEV.TimeSyncEventDelta),
                    new XElement(NodeReservePower,
                        new XAttribute(AttributeModule, module.Value),
                        new XAttribute(AttributeInput, kpr.Config.ReservePowerTC),
                        new XAttribute(AttributeInverse, kpr.ReserveInverse)
                        ));
            }

            var inputTs = kpr.InputsTS_KP().ToArray();
            //ЭО и Двери
            void AddToXml(string nodeName, ETypeEvent typeEvent)
            {
                // Only the first input tagged with the event is written; other inputs with the
                // same event do not appear in the file.
                var spe = inputTs.FirstOrDefault(i => i.TypeEvent == (int)typeEvent);
                if (spe != null)
                    root.Add(new XElement(nodeName,
                        new XAttribute(AttributeInput, spe.Number),
                        new XAttribute(AttributeInverse, spe.Inversion)));
            }

            AddToXml(NodeOpenDoor, ETypeEvent.Door);
            AddToXml(NodeOpenLid, ETypeEvent.Lid);

            using (var ms = new MemoryStream())
            {
                var doc = new XDocument(root);
                doc.Save(ms);
                ms.Position = 0;
                package.AddFile("tm_base.xml", ms.ToArray());
            }
            return true;
        }
        /// <summary>Сохранение в пакет</summary>
        public bool FromModelMP04(ControllerMP04 mp04, IPackage package)
        {
            // Builds the same layout as FromModelKPR01M, field for field, so a change to one
            // builder needs the same change in the other to keep the files alike.
            var root = new XElement("root",
                           new XElement(NodeVersion, 1)
                       );

            //Резерв
            var module = mp04.ReserveModule;
            if (module.HasValue)
            {
                root.Add(
                    new XElement(NodeAlarmCorrectionTimeMs, mp04.SOEV.TimeSyncEventDelta),
                    new XElement(NodeReservePower,
                        new XAttribute(AttributeModule, module.Value),
                        new XAttribute(AttributeInput, mp04.Config.ReservePowerTC),
                        new XAttribute(AttributeInverse, mp04.ReserveInverse)
                    ));
            }

            var inputTs = mp04.InputsTS_KP().ToArray();
            //ЭО и Двери
            void AddToXml(string nodeName, ETypeEvent typeEvent)
            {
                var spe = inputTs.FirstOrDefault(i => i.TypeEvent == (int)typeEvent);
                if (spe != null)
                    root.Add(new XElement(nodeName,
                        new XAttribute(AttributeInput, spe.Number),
                        new XAttribute(AttributeInverse, spe.Inversion)));
            }

            AddToXml(NodeOpenDoor, ETypeEvent.Door);
            AddToXml(NodeOpenLid, ETypeEvent.Lid);

            using (var ms = new MemoryStream())
            {
                var doc = new XDocument(root);
                doc.Save(ms);
                ms.Position = 0;
                package.AddFile("tm_base.xml", ms.ToArray());
            }
            return true;
        }

        public bool ToModel(Controller kp, IPackage package)
        {
            // Controllers other than MP, including KPR01M, are not read back, and false is
            // returned.
            if (!kp.IsMPControllerType(out var mp04))
                return false;

            var filedata = package.GetFile("tm_base.xml");
            if (filedata == null)
                return false;

            var doc = Melnoro.CfgFiles.Common.Extensions.XDocumentFromBytes(filedata);
            var root = doc?.Root;
            // If the bytes give no document or no root, false is returned and the model is left
            // unchanged.
            if (root == null)
                return false;

            var alarmDelay = root.Element(NodeAlarmCorrectionTimeMs);
            // The explicit int conversion throws FormatException if the element text is not an
            // integer.
            if (alarmDelay != null)
                mp04.SOEV.TimeSyncEventDelta = (int)alarmDelay;

            //Резерв
            var nodeReserve = root.Element(NodeReservePower);
            if (nodeReserve != null)
            {
                var module = nodeReserve.Attribute(AttributeModule);
                // A missing Module attribute sets ReserveModule to 0, while a missing Input
                // attribute leaves ReservePowerTC unchanged.
                mp04.ReserveModule = module != null ? (int)module : 0;
                var input = nodeReserve.Attribute(AttributeInput);
                if (input != null)
                    mp04.Config.ReservePowerTC = (int)input;
                var inverse = nodeReserve.Attribute(AttributeInverse);
                // A missing Inverse attribute reads as false.
                mp04.ReserveInverse = inverse != null && (bool)inverse;
            }

            var inputTsMp = mp04.InputsTS_KP().ToArray();

            void GetSpecialTs(string nodeName, ETypeEvent typeEvent)
            {
                var nodeMachinery = root.Element(nodeName);
                var inputXml = nodeMachinery?.Attribute(AttributeInput);
                if (inputXml != null)
                {
                    var numberInput = (int)inputXml;
                    // Only input numbers 1 and 2 are accepted. Any other number, or a number with
                    // no matching input, leaves the event unassigned, because every input has
                    // already been reset to None.
                    if (numberInput == 1 || numberInput == 2)
                    {
                        var ts = inputTsMp.FirstOrDefault(n => n.Number == numberInput);
                        if (ts != null)
                        {
                            var inverseXml = nodeMachinery.Attribute(AttributeInverse);
                            ts.Inversion = inverseXml != null && (bool)inverseXml;
                            ts.TypeEvent = (int)typeEvent;
                        }
                    }
                }
            }

            // Every input is cleared before assignment, so an input absent from the XML ends up
            // None, and if door and lid name the same input the lid wins because it is applied
            // last.
            foreach (var ts in inputTsMp) //сбрасываем
                ts.TypeEvent = (int)ETypeEvent.None;
            GetSpecialTs(NodeOpenDoor, ETypeEvent.Door);
            GetSpecialTs(NodeOpenLid, ETypeEvent.Lid);
            return true;
        }
        # endregion -- Methods ---
    }
}
