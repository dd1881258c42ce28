namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    /// <summary>
    /// Назначение входа ТС КПР (свойство TypeEvent входа): 1 - крышка клеммника, 2 - дверь шкафа
    /// (те же коды читает обмен протокола, Melnoro.Logic.KP ExtensionProtocolExchange).
    /// </summary>
    public static class TypeEventKPR
    {
        public const int None = 0;
        public const int TerminalCover = 1;
        public const int CabinetDoor = 2;
    }
}
