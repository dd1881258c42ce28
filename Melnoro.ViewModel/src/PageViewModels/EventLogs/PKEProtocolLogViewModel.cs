/*
 * Shows protocol.html of the current KP through the base HTML view; nothing is read, rendered or
 * saved here, and a null KP leaves the view as it is.
 */
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using Valnevia.Melnoro.Journals;
    using Model.Services;
    using NLog;

    public class PKEProtocolLogViewModel : HtmlLogViewModel
    {
        public PKEProtocolLogViewModel()
        {
        }

        public void Refresh()
        {
            if (KP == null)
                return;
            SetHtmlFile(FileCache.ExpandFileName(KP, "/KPR/BASE/JRN/protocol.html"));

        }
    }
}
