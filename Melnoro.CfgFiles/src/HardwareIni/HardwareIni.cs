/*
 * Writes TM/hardware.ini from the given record lines. Only the first line starting with "TypeKP"
 * is rewritten, to a number chosen from the controller modification, and its ';' comment is kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.HardwareIni
{
    public class HardwareIni
    {
        private const string TypeKP = "TypeKP";

        public IEnumerable<string> FromModel(Controller kp, string dir, string[] records)
        {
            for (var i = 0; i < records.Length; i++)
            {
                var line = records[i];
                if (line.StartsWith(TypeKP))
                {
                    int typeKP;
                    // Three CP modifications map to 1, 2 and 3; any other modification gives 0 for
                    // USPD controllers and 6 otherwise.
                    switch (kp.ModificationType)
                    {
                        case KP_Modif.CP_HP6QSF1_401:
                        {
                            typeKP = 1;
                            break;
                        }
                        case KP_Modif.CP_HP3QSF2_401:
                        {
                             typeKP = 2;
                            break;
                        }
                        case KP_Modif.CP_UHP_401:
                        {
                             typeKP = 3;
                            break;
                        }
                        default:
                        {
                            typeKP = kp.IsUSPDControllerType() ? 0 : 6;
                            break;
                        }
                    }
                    var sections = line.Split(';');
                    // Text after the first ';' is kept and anything after a second ';' is dropped:
                    // "TypeKP=6 ;kind" on a CP_UHP_401 becomes "TypeKP=3\t;kind". The caller's
                    // array is changed in place.
                    records[i] = line.Replace(line, $"{TypeKP}={typeKP}\t;{(sections.Count() > 1 ? sections[1] : string.Empty)}");
                    break;
                }
            }
            // Without a TypeKP line, the records are written unchanged.
            File.WriteAllLines(ExtensionsPath.CombineWin(dir, "/TM/hardware.ini"), records);
            return new List<string> { "/TM/hardware.ini" };
        }
    }
}
