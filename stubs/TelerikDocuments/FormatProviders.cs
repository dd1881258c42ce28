// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.FormatProviders): the registry of
// workbook format providers, chosen by file extension.
using System;
using System.Collections.Generic;
using System.IO;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    public interface IWorkbookFormatProvider
    {
        IEnumerable<string> SupportedExtensions { get; }

        void Export(Workbook workbook, Stream output);

        Workbook Import(Stream input);
    }

    public static class WorkbookFormatProvidersManager
    {
        private static readonly Dictionary<string, IWorkbookFormatProvider> Providers =
            new Dictionary<string, IWorkbookFormatProvider>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A provider registered again for the same extension replaces the earlier one.</summary>
        public static void RegisterFormatProvider(IWorkbookFormatProvider provider)
        {
            lock (Providers)
            {
                foreach (var extension in provider.SupportedExtensions)
                    Providers[Normalize(extension)] = provider;
            }
        }

        /// <summary>Writes the workbook with the provider of the extension ("xlsx" or ".xlsx").</summary>
        public static void Export(Workbook workbook, string extension, Stream output)
        {
            Find(extension).Export(workbook, output);
        }

        /// <summary>Reads a workbook with the provider of the extension.</summary>
        public static Workbook Import(string extension, Stream input)
        {
            return Find(extension).Import(input);
        }

        private static IWorkbookFormatProvider Find(string extension)
        {
            lock (Providers)
            {
                IWorkbookFormatProvider provider;
                if (!Providers.TryGetValue(Normalize(extension), out provider))
                    throw new NotSupportedException("No format provider is registered for the extension " + extension);
                return provider;
            }
        }

        private static string Normalize(string extension)
        {
            return (extension ?? string.Empty).TrimStart('.');
        }
    }
}
