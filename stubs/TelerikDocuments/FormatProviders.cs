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
            IWorkbookFormatProvider provider;
            lock (Providers)
            {
                if (!Providers.TryGetValue(Normalize(extension), out provider))
                    throw new NotSupportedException("No format provider is registered for the extension " + extension);
            }
            provider.Export(workbook, output);
        }

        private static string Normalize(string extension)
        {
            return (extension ?? string.Empty).TrimStart('.');
        }
    }
}
