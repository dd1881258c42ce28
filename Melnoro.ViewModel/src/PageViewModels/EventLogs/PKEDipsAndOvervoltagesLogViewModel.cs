/*
 * Renders the PKE journal in rms.bin of the current KP into HTML and shows it. Refresh reads the
 * file for a Linux KP, parses it with PkeJournal, renders it through the base
 * GetPKEHtmlFromJournalType, then saves and shows rms.html; no KP or no data leaves the view
 * unchanged, and failures are logged.
 */
using Melnoro.Model.KP;
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using System;
    using System.Text;
    using Valnevia.Melnoro.Journals;
    using Model.Services;
    using NLog;
  
    public class PKEDipsAndOvervoltagesLogViewModel : HtmlLogViewModel
    {
        public PKEDipsAndOvervoltagesLogViewModel()
        {
        }

        public void Refresh()
        {
            if (KP == null)
                return;
            try
            {
                byte[] data = null;
                if (KP.OnLinux())
                    data = FileCache.ReadFile(KP, "/KPR/BASE/JRN/rms.bin");

                if (data == null) return;
                var journal = Valnevia.Melnoro.Journals.PkeJournal.FromFile(data);
                var html = GetPKEHtmlFromJournalType(journal);
                // The page is written in code page 1251 before SetHtmlFile is given its expanded
                // path.
                FileCache.SaveFile(KP, "/KPR/BASE/JRN/rms.html", Encoding.GetEncoding(1251).GetBytes(html));
                SetHtmlFile(FileCache.ExpandFileName(KP, "/KPR/BASE/JRN/rms.html"));
            }
            catch (Exception ex)
            {
              LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке журнала ПКЭ - Провалы и перенапряжения для " + KP.Name);
            }
        }
    }
    
}
