/*
 * Maps shell commands that copy a chosen software version file from /KPR into a result file onto
 * service numbers. The lookup table is filled at type initialization by calling
 * CopyVersionSoftwareToResultCmdFile for versions 1 to 20, in both old and new form. As a result,
 * ToCMDServiceNumber recognizes only text built exactly by that method, trailing newline included.
 */
using System.Collections.Generic;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.Model.Iec870.KPR
{
    public static class CMD_Kpr01m
    {
        /// <summary>
        /// Returned by ToCMDServiceNumber for null, empty, whitespace or unrecognized commands.
        /// </summary>
        public const int UnknownCmdNumber = -1;
        /// <summary>
        /// Both forms of version N map to service N - 1. Keys must stay distinct, because a
        /// duplicate would make the initializer's Add throw during static initialization; two
        /// out-of-range numbers, for example, would both produce an empty string.
        /// </summary>
        static readonly Dictionary<string, int> Commands = new Dictionary<string, int>
        {
            //Команда                                                      № услуги 
            { CopyVersionSoftwareToResultCmdFile(1, true), 0 },
            { CopyVersionSoftwareToResultCmdFile(1, false), 0 },

            { CopyVersionSoftwareToResultCmdFile(2, true), 1 },
            { CopyVersionSoftwareToResultCmdFile(2, false), 1 },

            { CopyVersionSoftwareToResultCmdFile(3, true), 2 },
            { CopyVersionSoftwareToResultCmdFile(3, false), 2 },

            { CopyVersionSoftwareToResultCmdFile(4, true), 3 },
            { CopyVersionSoftwareToResultCmdFile(4, false), 3 },

            { CopyVersionSoftwareToResultCmdFile(5, true), 4 },
            { CopyVersionSoftwareToResultCmdFile(5, false), 4 },

            { CopyVersionSoftwareToResultCmdFile(6, true), 5 },
            { CopyVersionSoftwareToResultCmdFile(6, false), 5 },

            { CopyVersionSoftwareToResultCmdFile(7, true), 6 },
            { CopyVersionSoftwareToResultCmdFile(7, false), 6 },

            { CopyVersionSoftwareToResultCmdFile(8, true), 7 },
            { CopyVersionSoftwareToResultCmdFile(8, false), 7 },

            { CopyVersionSoftwareToResultCmdFile(9, true), 8 },
            { CopyVersionSoftwareToResultCmdFile(9, false), 8},

            { CopyVersionSoftwareToResultCmdFile(10, true), 9 },
            { CopyVersionSoftwareToResultCmdFile(10, false), 9 },

            { CopyVersionSoftwareToResultCmdFile(11, true), 10 },
            { CopyVersionSoftwareToResultCmdFile(11, false), 10 },

            { CopyVersionSoftwareToResultCmdFile(12, true), 11 },
            { CopyVersionSoftwareToResultCmdFile(12, false), 11 },

            { CopyVersionSoftwareToResultCmdFile(13, true), 12 },
            { CopyVersionSoftwareToResultCmdFile(13, false), 12 },

            { CopyVersionSoftwareToResultCmdFile(14, true), 13 },
            { CopyVersionSoftwareToResultCmdFile(14, false), 13 },

            { CopyVersionSoftwareToResultCmdFile(15, true), 14 },
            { CopyVersionSoftwareToResultCmdFile(15, false), 14 },

            { CopyVersionSoftwareToResultCmdFile(16, true), 15 },
            { CopyVersionSoftwareToResultCmdFile(16, false), 15 },

            { CopyVersionSoftwareToResultCmdFile(17, true), 16 },
            { CopyVersionSoftwareToResultCmdFile(17, false), 16 },

            { CopyVersionSoftwareToResultCmdFile(18, true), 17 },
            { CopyVersionSoftwareToResultCmdFile(18, false), 17 },

            { CopyVersionSoftwareToResultCmdFile(19, true), 18 },
            { CopyVersionSoftwareToResultCmdFile(19, false), 18 },

            { CopyVersionSoftwareToResultCmdFile(20, true), 19 },
            { CopyVersionSoftwareToResultCmdFile(20, false), 19 }
        };

        /// <summary>
        /// Определяет номер услуги(cs_aserv) по команде
        /// </summary>
        /// <param name="command">Команда</param>
        /// <returns>Номер услуги(cs_aserv)</returns>
        public static int ToCMDServiceNumber(string command)
        {
            int numberCmd;
            
            // Null and whitespace are rejected before TryGetValue, which throws on a null key.
            if (string.IsNullOrWhiteSpace(command) ||
                Commands.IsNullOrEmpty()
                || !Commands.TryGetValue(command, out numberCmd))
                return UnknownCmdNumber;

            return numberCmd;
        }

        /// <summary>
        /// Формируем строчку для команды копирования выбранной версии ПО в результирующий файл
        /// </summary>
        /// <param name="numberSoftware">Выбранный пользователем номер ПО</param>
        /// <param name="oldCommandService">Использовать старую команду для выполнения (для работы с версиями ПО до 1.5.0)</param>
        /// <returns>Возвращает строку с командой</returns>
        public static string CopyVersionSoftwareToResultCmdFile(int numberSoftware, bool oldCommandService)
        {
            // Converts the 1-based version number into the 0-based index used for the file name
            // suffix.
            int nSoftware = numberSoftware - 1;

            // Only numbers 1 to 20 are accepted; anything else gives an empty string, which
            // ToCMDServiceNumber rejects as whitespace.
            if (nSoftware < 0 || nSoftware > 19)
                return string.Empty;

            // Index 0 gets no suffix, so version 1 reads /KPR/version.txt and version 3 reads
            // /KPR/version2.txt.
            string versionFilenameAdd = nSoftware <= 0 ? string.Empty : nSoftware.ToString();

            string pathVersionInKpr = $"/KPR/version{versionFilenameAdd}.txt";
            // The flag changes only the destination path; the source file and the mapped service
            // number are the same for both forms.
            string pathResultFileCmd = oldCommandService ? "/tmp/cmd_result.txt" : "/tmp/service_cmd_result.txt";
            return "cp -f " + pathVersionInKpr + " " + pathResultFileCmd + "\n";
        }
    }
}
