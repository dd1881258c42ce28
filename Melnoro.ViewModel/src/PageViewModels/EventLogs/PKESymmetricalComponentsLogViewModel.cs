/*
 * Turns the symm.bin PKE journal of the current KP into an HTML page and shows it. For a Linux KP
 * the file is parsed with PkeJournal, rendered by the base GetPKEHtmlFromJournalType, saved as
 * symm.html and passed to SetHtmlFile; no KP or no data changes nothing, and failures are logged.
 */
using Melnoro.Model.KP;
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using System;
    using System.Text;
    using Valnevia.Melnoro.Journals;
    using Model.Services;
    using NLog;

    public class PKESymmetricalComponentsLogViewModel : HtmlLogViewModel
    {
        public PKESymmetricalComponentsLogViewModel()
        {
        }

        public void Refresh()
        {
            if (KP == null) return;
            try
            {
                byte[] data = null;
                if (KP.OnLinux())
                    data = FileCache.ReadFile(KP, "/KPR/BASE/JRN/symm.bin");

                if (data == null) return;
                var journal = Valnevia.Melnoro.Journals.PkeJournal.FromFile(data);

                var html = GetPKEHtmlFromJournalType(journal);
                // The file is saved in code page 1251 first, so the expanded path shown names the
                // page just rendered.
                FileCache.SaveFile(KP, "/KPR/BASE/JRN/symm.html", Encoding.GetEncoding(1251).GetBytes(html));
                SetHtmlFile(FileCache.ExpandFileName(KP, "/KPR/BASE/JRN/symm.html"));
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке журнала ПКЭ - Симметричные составляющие для " + KP.Name);
            }
        }

    }

}
