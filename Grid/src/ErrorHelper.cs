/*
 * Builds a readable multi-line report of an exception. The report holds the message, then the
 * source, method and stack trace when present, then each Data entry, then the same report for the
 * inner exception. If anything fails while it is being built, a short fallback message is returned
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    public static class ErrorHelper
    {
        public static string ExceptionAsText(this Exception e)
        {
            try
            {
                var result = e.Message;
                if (!String.IsNullOrWhiteSpace(e.Source))
                    result += "\nИсточник:\t" + e.Source;
                if (e.TargetSite != null)
                    result += "\nМетод:\t\t" + e.TargetSite.ToString();
                if (!String.IsNullOrWhiteSpace(e.StackTrace))
                    result += "\nStackTrace:\n" + e.StackTrace;
                if (e.Data.Count > 0)
                {
                    result += "\n\nДополнительная информация:";
                    var exceptinos = new List<string>();
                    foreach (var key in e.Data.Keys)
                    {
                        // A Data entry whose formatting throws is skipped, and each distinct error
                        // message is appended once after the entries.
                        try
                        {
                            result += "\n\t[" + key + "]\t" + e.Data[key];
                        }
                        catch (Exception ee)
                        {
                            if (!exceptinos.Contains(ee.Message))
                                exceptinos.Add(ee.Message);
                        }
                    }
                    if (exceptinos.Count > 0)
                        result = exceptinos.Aggregate(result, (current, s) => current + ("\n\t" + s));
                }
                // Recursion nests a full report for each inner exception, so a chain of three
                // exceptions yields three sections.
                if (e.InnerException != null)
                    result += "\n\n\nВнутреннее исключение:\n" + ExceptionAsText(e.InnerException);
                return result;
            }
            catch (Exception ee)
            {
                // Reached, for example, when e itself is null, since reading e.Message throws.
                return "Не удалось вывести сообщение об ошибке: " + ee.Message;
            }
        }
    }
}
