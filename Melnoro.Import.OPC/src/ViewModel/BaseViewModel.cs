/*
 * Base for view models that keep the service locator; in design mode the locator is skipped and
 * Services stays null, otherwise null is rejected.
 */
using System;
using GalaSoft.MvvmLight;
using CommonServiceLocator;

namespace Melnoro.Import.OPC.ViewModel
{
    internal class BaseViewModel : ViewModelBase
    {
        public BaseViewModel(IServiceLocator services)
        {
            if (IsInDesignMode)
                return;

            if (services == null)
                throw new ArgumentNullException("services");

            Services = services;
        }

        public IServiceLocator Services { get; private set; }
    }
}
