/*
 * Base for ribbon group view models: it holds the title and item list that subclasses fill, and
 * locates the controller to act on.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using GalaSoft.MvvmLight;
	using CommonServiceLocator;
	using Grid;
	using Melnoro.Model.KP;
	using System.Collections.ObjectModel;
	using System.Linq;

	public class GroupViewModelBase : ViewModelBase
	{
		/// <summary>
		/// Заголовок группы
		/// </summary>
		public string Title { get; protected set; }

		/// <summary>
		/// Коллекция кнопок в панели
		/// </summary>
		public ObservableCollection<ViewModelBase> Items { get; protected set; }

		protected IServiceLocator Service => ServiceLocator.Current;

		protected Controller SelectedController => GetSelectedController();

		private Controller GetSelectedController()
		{
			// Uses the first selected object, or the server object of the mboController root when
			// nothing is selected. Workspace then maps that object to its controller.
			var obj = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ??
			Service.GetInstance<IAddressSpace>().Root(ObjectConsts.mboController, false).ServerObject();

			return Service.GetInstance<Workspace>().ControllerByObject(obj);
		}
	}
}
