/*
 * Static lookups over small hard-coded tables: one takes a modification value from id/text
 * property pairs, one checks a name against a fixed list, and two map template names to integers.
 * The two name maps hold the same entries and differ only in what an absent name returns. No state
 * is shared, and every call builds its table anew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.ASUTP;
using Int32  = System.Int32;

namespace Melnoro.Dictionary {
    public static class OuterFunctions {
        public static int _GetModification_ForGetDeviceInfo(IEnumerable<Tuple<Int32, String>> props) {

            // свойства модификации ДУ, ИУ
            Int32[] propsModif = new Int32[] {
                836, 872, 878, 889, 890, 891, 7183, 7205, 7206, 7207, 7229, 7517, 7526, 7553, 7655, 8515 };

            // Property order decides. For [(100,"x"),(872,"3"),(836,"5")], the first match is 872,
            // so the result is 3. A matched text that is not an integer makes Int32.Parse throw.
            foreach (var prop in props) {
                for (Int32 i = 0; i < propsModif.Length; i++) {
                    if (prop.Item1 == propsModif[i]) {
                        return Int32.Parse(prop.Item2);
                    }
                }
            }

            // Reached when no id matches, including for an empty sequence.
            return -1;
        }

        public static bool _FilterNameFunction(String name) {

            String[] unwanted = new String[] {
                "Контроллер КПР с разделением данных по двум каналам",
                "Для удаленного конфигурирования КПР. Объект может быть добавлен один раз в Группа_ИУ или в каждый КПР"
                //названия шаблонов, которые не будут парситься
            };

            // The comparison is exact and case-sensitive after trimming, so surrounding spaces are
            // ignored.
            return unwanted.Contains(name.Trim());
        }

        public static Int32 _GetExcludedModification(String name) {

            Dictionary<String, Int32> models = new Dictionary<String, Int32>() {
                { "Sepam_1000_S80", 8 },
                { "Меркурий_230", 0 }
                //названия шаблонов, которые не будут парситься + с каким индексом в перечислении СОМ-модификация
            };

            // Keys compare case-sensitively. An absent name gives 0, the same value stored for the
            // second entry.
            if (!models.ContainsKey(name)){
                return 0;
            } else {
                return models[name];
            }
        }

        public static Int32 _GetExcludedModificationForTest(String name) {

            Dictionary<String, Int32> models = new Dictionary<String, Int32>() {
               { "Sepam_1000_S80", 8 },
                { "Меркурий_230", 0 }
                //названия шаблонов, которые не будут парситься + с каким индексом в перечислении СОМ-модификация
            };

            if (!models.ContainsKey(name)) {
                // Returns -1 so that an absent name stays distinct from a stored 0.
                return -1;
            } else {
                return models[name];
            }
        }

    }
}
