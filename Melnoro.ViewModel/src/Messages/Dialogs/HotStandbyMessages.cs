/*
 * Two memberless message classes, told apart by type alone.
 */
namespace Melnoro.ViewModel.Messages.Dialogs
{
    class ClosedHotStandbySettingsMessage
    {

    }

    class OpenHotStandbySettingsMessage
    {

    }
}
