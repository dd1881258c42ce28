using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.DialogViewModels.DataViewers
{
    /// <summary>
    /// Счётчик
    /// </summary>
    public class CounterViewModel
    {
        /// <summary>
        /// Идентификатор счётчика ЭЭ
        /// </summary>
        private readonly int _id_CEE;

        /// <summary>
        /// Name stays null until it is assigned, which is what happens for meters that appear only
        /// in the archive.
        /// </summary>
        public CounterViewModel(int id_cee)
        {
            _id_CEE = id_cee;
        }

        /// <summary>
        /// The identifier cannot change after construction, while the name can be replaced later by
        /// a name read from the controller.
        /// </summary>
        public CounterViewModel(int id_cee, string name)
        {
            _id_CEE = id_cee;
            Name = name;
        }

        /// <summary>
        /// Выбранный счётчик
        /// </summary>
        public int ID_CEE
        {
            get { return _id_CEE; }
        }

        /// <summary>
        /// Название счетчика
        /// </summary>
        public string Name { get; set; }
    }

}
