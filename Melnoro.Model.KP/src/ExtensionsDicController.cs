/*
 * Maps a controller type name to its dictionary definition, its group and its modification.
 * NewTypeController picks the definition by a fixed object ID and sets the group in one switch. It
 * then passes the same name and that group to ModifControllerByName, which picks the modification
 * within that group only. The four USPD names share one definition, and so do the six MP-04 names,
 * so within each of those sets only the modification tells the names apart.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Strings;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Типовые расширения для моделей КП по контроллерам
    /// </summary>
    public static class ExtensionsDicController
    {
        #region Dictionary

        /// <summary>
        /// The definition is null for unknown names and for both MP-02 names, which still get group
        /// MP; groupKP is always set.
        /// </summary>
        public static IObjectDefinition NewTypeController(this IAddressSpace space, string typeController, out KP_Group groupKP,out KP_Modif modification)
        {

            // Starting at null lets the MP-02 and default branches return no definition without a
            // lookup.
            IObjectDefinition def = null;
            switch (typeController)
            {
                case "USPD-01.00":
                case "USPD-01.06":
                case "USPD-01.12":
                case "USPD-01.14":
                    def = space.Dictionary.GetObjectByID(200123);
                    groupKP = KP_Group.USPD;
                    break;
                case "CP2.01":
                    def = space.Dictionary.GetObjectByID(200101);
                    groupKP = KP_Group.CP2;
                    break;
                case "CP2.02":
                    def = space.Dictionary.GetObjectByID(200102);
                    groupKP = KP_Group.CP2;
                    break;
                case "CP2.03":
                    def = space.Dictionary.GetObjectByID(200103);
                    groupKP = KP_Group.CP2;
                    break;
                case "MP-02(OLD)":
                case "MP-02":
                    groupKP = KP_Group.MP;
                    break;
                case "MP-04(INV)":
                case "MP-04":
                case "MP-04.00":
                case "MP-04.01":
                case "MP-04.02":
                case "MP-04.03":
                    // Example: "MP-04.02" reads object 200020 and group MP, and
                    // ModifControllerByName then gives MP_04_02.
                    def = space.Dictionary.GetObjectByID(200020);
                    groupKP = KP_Group.MP;
                    break;
                default:
                    // Every branch must assign groupKP because it is an out parameter. The default
                    // branch leaves def null.
                    groupKP = KP_Group.Unknown;
                    break;
            }
            // The modification comes from the name and the group just found; an Unknown group
            // always gives KP_Modif.Unknown.
            modification = ModifControllerByName(typeController, groupKP);
            return def;
        }

        /// <summary>
        /// Names are matched exactly, so case matters. The group alone decides which table is
        /// searched, so a name paired with another group falls to that group's default. Example:
        /// "CP2.02" with group USPD skips the CP2 table and returns USPD_01_06. A null name also
        /// reaches the default case of its group's switch.
        /// </summary>
        public static KP_Modif ModifControllerByName(string nameController,KP_Group groupKP)
        {
			// Stays Unknown for any group other than USPD, MP and CP2, whatever the name.
			var modif = KP_Modif.Unknown;
            if (groupKP == KP_Group.USPD)
            {
                switch (nameController)
                {
                    case "USPD-01.00":
                        modif = KP_Modif.USPD_01_00;
                        break;
                    // Any other name in the USPD group gives the 01.06 modification.
                    case "USPD-01.06":
                    default:
                        modif = KP_Modif.USPD_01_06;
                        break;
                    case "USPD-01.12":
                        modif = KP_Modif.USPD_01_12;
                        break;
                    case "USPD-01.14":
                        modif = KP_Modif.USPD_01_14;
                        break;
                }
            }
            else if (groupKP == KP_Group.MP)
            {
                switch (nameController)
                {
                    // Any other MP name, including MP-02 and MP-04(INV), gives MP-04.00.
                    case "MP-04.00":
                    default:
                        modif = KP_Modif.MP_04_00;
                        break;
                    case "MP-04.01":
                        modif = KP_Modif.MP_04_01;
                        break;
                    case "MP-04.02":
                        modif = KP_Modif.MP_04_02;
                        break;
                    case "MP-04.03":
                        modif = KP_Modif.MP_04_03;
                        break;
                }
            }
            else if (groupKP == KP_Group.CP2)
            {
                switch (nameController)
                {
                    // Any other name in the CP2 group gives CP2_01.
                    case "CP2.01":
                    default:
                        modif = KP_Modif.CP2_01;
                        break;
                    case "CP2.02":
                        modif = KP_Modif.CP2_02;
                        break;
                    case "CP2.03":
                        modif = KP_Modif.CP2_03;
                        break;
                }
            }
            return modif;
        }

        #endregion





    }
}
