/*
 * Builds a network configuration ribbon group with read and write buttons that forward to the
 * network config commands of ConfigViewModel.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.Properties;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    /// <summary>
    /// Группа с настройкой для сетей первоначального пуска для диска
    /// </summary>
    internal class NetStartGroupViewModel : GroupViewModelBase
    {
        public NetStartGroupViewModel()
        {
            Title = Resources.NetworkConfig;

            // In the designer the group gets an empty list, and ConfigViewModel is not resolved.
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
                return;
            }

            var items = new ObservableCollection<ViewModelBase>();
            // Both buttons sit in a single button group, and each command is read from
            // ConfigViewModel once, when its button is created.
            items.Add(ButtonGroupViewModel.Create(
                ButtonViewModel.Create(Resources.ReadNetwork, ReadCommand, "/Melnoro.View;component/Images/Small/Read.png"),
                ButtonViewModel.Create(Resources.WriteNetwork, WriteCommand, "/Melnoro.View;component/Images/Small/Save.png")));
            Items = items;
        }

        /// <summary>
        /// Команда "Прочитать конфигурацию сети"
        /// </summary>
        public ICommand ReadCommand
        {
            // Resolved through Service on each read; this class keeps no reference of its own.
            get { return Service.GetInstance<ConfigViewModel>().ReadNetworkConfigCommand; }
        }

        /// <summary>
        /// Команда "Записать конфигурацию сети"
        /// </summary>
        public ICommand WriteCommand
        {
            get { return Service.GetInstance<ConfigViewModel>().WriteNetworkConfigCommand; }
        }
    }
}
