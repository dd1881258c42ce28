/*
 * Runs an address-space reload as a service task with progress reporting. Run clears the
 * controllers list selection and asks the view-model locator to reload, using saved data when the
 * constructor flag is set. It then reloads the list's channels and signals completion, and Loaded
 * keeps the reload's outcome.
 */
using Melnoro.Model.Services;
using CommonServiceLocator;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.Utils
{
    /// <summary>
    /// Загрузка адресного пространства
    /// </summary>
    public class AddressSpaceLoader : ServiceBase
    {
        private readonly bool _loadSaved;

        public AddressSpaceLoader(bool loadSaved = false)
        {
            _loadSaved = loadSaved;
            Loaded = false;
        }

        public override void Run()
        {
            base.Run();
            LoadAddressSpace();
        }

        private void LoadAddressSpace()
        {
            State = "Подготовка адресного пространства";
            var oldControllerListViewModel = ServiceLocator.Current.GetInstance<ControllersListViewModel>();
            oldControllerListViewModel.RemoveSelectedObjects();
            Loaded = ViewModelLocator.Instance.ReloadAddressSpace(_loadSaved, ConvertInformationProgress);
            oldControllerListViewModel.ReloadChannels();
            // Completion is reported with true whatever the reload returned, so callers must read
            // Loaded to learn whether it succeeded.
            NotifyComplete(true);
        }

        public bool Loaded { get; private set; }

        private void ConvertInformationProgress(int max, int pos)
        {
            // The cast avoids integer division: pos 3 of max 12 gives 0.25 and the text (3/12),
            // and when pos reaches max the title resource is shown instead.
            Progress = (double)pos / max;
            State =
                   pos == max
                        ? Resources.LoadingAddressSpaceTitle
                        : string.Format("Подготовка устройств для загрузки({0}/{1})", pos, max);
        }
    }
}
