/*
 * Exposes an RS232 interface's name to a configuration page. It re-raises the name's change notice
 * whenever a ReadCompletedMessage arrives on the messenger. The registration is made once in the
 * constructor, and Dispose contains no code.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class RS232CommunicationConfigViewModel : PageViewModel, IDisposable
    {
        private readonly InterfaceRS232 _rs;

        public RS232CommunicationConfigViewModel(InterfaceRS232 interfaceRS)
        {
            _rs = interfaceRS;
            // The handler ignores the message contents, so a completed read of any kind triggers a
            // refresh.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
        }

        public void Dispose()
        {
        }

        public string Name { get { return _rs?.Name; } }

        internal override PageID ID { get { return PageID.RS232CommunicationConfig; } }
        public override TagID Function { get { return TagID.Undefined; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?)) { }
        public override bool FunctionSupported(TagID tagID = TagID.Undefined)
        {
            return tagID == Function;
        }

        private bool OnLinux
        {
            get { return (_rs as InterfaceKP)?.Controller != null && ExtensionsModel.OnLinux((_rs as InterfaceKP).Controller); }
        }

        private void RefreshView()
        {
            // Name is read from the interface on every get, so raising its change notice is enough
            // for bindings to pick up a name changed by a configuration read.
            RaisePropertyChanged(() => Name);
        }

        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            RefreshView();
        }
    }
}
