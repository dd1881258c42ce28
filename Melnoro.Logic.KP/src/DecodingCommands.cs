/*
 * Reads lines of command output and looks for two disk rows, each a device path followed by five
 * numeric columns. FindedDiskInfo only reports which of the two row patterns occur.
 * FindFreeSpaceKBInCommandResults takes the fourth numeric column from the first row that matches.
 * It prefers FreeSpaceRegEx and falls back to FreeSpaceWithOutPartitionsRegEx only when no
 * FreeSpaceRegEx row is found. Neither method keeps any state between calls.
 */
namespace Melnoro.Logic.KP
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Grid;

    /// <summary>
    /// Класс для декодирования команд.
    /// </summary>
    public static class DecodingCommands
    {
        /// <summary>
        /// Возможное регулярное выражение свободного места.
        /// </summary>
        private static readonly Regex FreeSpaceRegEx = new Regex(@".+dev\/hd0t78\s+\d+\s+\d+\s+\d+\s+(\d+)\s+\d+");

        /// <summary>
        /// Возможное регулярное выражение свободного места, если разделов нет.
        /// </summary>
        private static readonly Regex FreeSpaceWithOutPartitionsRegEx = new Regex(@".+dev\/hd0t77\s+\d+\s+\d+\s+\d+\s+(\d+)\s+\d+");

        /// <summary>
        /// Находит информацию об диске.
        /// </summary>
        /// <param name="answerCommands">Ответ выполнения команды 'df' 'lsblk'.</param>
        /// <param name="HardwareWithPartitions">Устройство имеет разделы на диске.</param>
        /// <returns>Нашли завпись.</returns>
        public static bool FindedDiskInfo(IEnumerable<string> answerCommands, out bool HardwareWithPartitions)
        {
            // Set by FreeSpaceWithOutPartitionsRegEx rows and alone decides the return value;
            // HardwareWithPartitions reports FreeSpaceRegEx rows independently.
            var lsblkfinded = false;
            HardwareWithPartitions = false;
            if (answerCommands.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var commands in answerCommands)
            {
                // Once both flags are set, later lines can only set them again, so the scan stops
                // early.
                if (lsblkfinded && HardwareWithPartitions)
                {
                    break;
                }

                // A null line makes Regex.Match throw ArgumentNullException; it is swallowed and
                // the scan moves on to the next line.
                try
                {
                    if (FreeSpaceRegEx.Match(commands).Success)
                    {
                        HardwareWithPartitions = true;
                    }

                    if (FreeSpaceWithOutPartitionsRegEx.Match(commands).Success)
                    {
                        lsblkfinded = true;
                    }
                }
                catch (Exception)
                {
                    // Ничего
                }
            }

            // Example: if only a FreeSpaceRegEx row is present, the result is false while
            // HardwareWithPartitions is true.
            return lsblkfinded;
        }

        /// <summary>
        /// Находит количество свободного места в результатах выполнения команд.
        /// </summary>
        /// <param name="answerCommands">Результат выполнения команды 'df'.</param>
        /// <param name="additionalSection">Дополнительный раздел.</param>
        /// <returns>Количество свободного места в Кбайтах.</returns>
        public static long FindFreeSpaceKBInCommandResults(this IEnumerable<string> answerCommands, out bool additionalSection)
        {
            // -1 marks "not found"; it is also what remains if no matching row yields a parsable
            // number.
            var result = -1L;
            additionalSection = false;

            if (answerCommands.IsNullOrEmpty())
            {
                return result;
            }

            bool finded = false;
            foreach (string commands in answerCommands)
            {
                try
                {
                    var matchValue = FreeSpaceRegEx.Match(commands);
                    if (matchValue.Success && matchValue.Groups.Count > 1)
                    {
                        // Both flags are set before parsing, so if the number fails to parse, the
                        // loop goes on to later lines but the fallback pass below is still
                        // skipped.
                        finded = true;
                        additionalSection = finded;
                        // Example: a captured column of "512000" returns 512000; a value beyond
                        // long range throws OverflowException, which is swallowed.
                        result = long.Parse(matchValue.Groups[1].Value);
                        break;
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            // если не нашли раздел
            if (!finded)
            {
                // The fallback pass leaves additionalSection false, so callers can tell which
                // pattern supplied the value.
                foreach (string commands in answerCommands)
                {
                    try
                    {
                        var matchValue = FreeSpaceWithOutPartitionsRegEx.Match(commands);
                        if (matchValue.Success && matchValue.Groups.Count > 1)
                        {
                            finded = true;
                            result = long.Parse(matchValue.Groups[1].Value);
                            break;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }

            return result;
        }
    }
}
