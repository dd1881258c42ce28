/*
 * Command progress view model whose title is the name of the controller that owns the command's
 * object, looked up once in the workspace at construction. The shorter constructor passes false
 * for isIndeterminate.
 */
using Grid.Commands;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.DialogViewModels
{
	class CommandViewModel : Valnevia.Controls.ViewModel.CommandViewModel
	{
		readonly string _title;

		public CommandViewModel(ICommandManager commandManager, IObjectCommand command, Workspace workspace)
			: base(commandManager, command, false)
		{
			_title = workspace.ControllerByObject(command.Object).Name;
		}

		public CommandViewModel(ICommandManager commandManager, IObjectCommand command, Workspace workspace, bool isIndeterminate)
			: base(commandManager, command, isIndeterminate)
		{
			_title = workspace.ControllerByObject(command.Object).Name;
		}

		public override string Title => _title;
	}
}
