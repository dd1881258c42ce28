using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.Dictionary
{
    /// <summary>
    ///     Чтение xml АСУ ТП 
    /// </summary>
    public class AsutpXml
    {
        public const string FileAsutp = "ASUTP.xml";
        private const string ObjXml = "Obj";
        private const string IdXml = "Id";
        private const string UserIdsXml = "UserIds";
        private const string NameXml = "Name";
        private const string DevTypeXml = "DevType";

        /// <summary>
        /// Fills the caller's dictionary keyed by Id; a repeated Id overwrites the earlier entry.
        /// Returns false on any load or parse failure, leaving entries added so far in place.
        /// </summary>
        public bool LoadXml(string path, Dictionary<int, Tuple<TypeIU, string>> devices)
        {
            try
            {
                var xRoot = XDocument.Load(path).Root;
                var xTar = xRoot?.Element(UserIdsXml);
                if (xTar != null)
                {
                    var xObjs = xTar.Elements(ObjXml);

                    foreach (var xObj in xObjs)
                    {
                        var xAttrId = xObj.Attribute(IdXml);
                        // An Obj missing Id, DevType or Name is skipped silently rather than
                        // failing the whole load.
                        if (xAttrId == null)
                            continue;
                        var xAttrDevType = xObj.Attribute(DevTypeXml);
                        if (xAttrDevType == null)
                            continue;
                        var xAttrName = xObj.Attribute(NameXml);
                        if (xAttrName == null)
                            continue;

                        // DevType is read as an int and cast to TypeIU, so a value outside the
                        // enum is stored as is; a non-numeric Id or DevType throws and ends the
                        // load with false.
                        devices[(int) xAttrId] = new Tuple<TypeIU, string>((TypeIU) (int) xAttrDevType,
                            (string) xAttrName);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
