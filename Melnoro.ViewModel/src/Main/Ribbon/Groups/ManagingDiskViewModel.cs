/*
 * Builds the disk management ribbon group from two fixed sets of items: a disk manager button
 * group, and a boot flash disk button group that exists only when a registry value matches the
 * configured access key. At start Items shows only the second set. Setting
 * EnabledDiskControlCommands rebuilds Items with or without the disk manager group in front. Items
 * is assigned the very collection held in _defaultDiskPartCmd, so later edits through Items also
 * change that field's contents.
 */
using GalaSoft.MvvmLight;
using Melnoro.Function.KP;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class ManagingDiskViewModel : GroupViewModelBase
    {
        private readonly IEnumerable<ViewModelBase> _defaultDiskControlCmd;
        private readonly ObservableCollection<ViewModelBase> _defaultDiskPartCmd;

        public ManagingDiskViewModel()
        {
            Title = Resources.ManagingDiskGroup;
            _defaultDiskControlCmd = new []
            {
                ButtonGroupViewModel.Create(ButtonViewModel.Create(Resources.DiskManager, OpenDiskManagerCommand, "/Melnoro.View;component/Images/Small/HDD.png")),
            };

            // The registry check runs before the design-mode test, so it is also made in the
            // designer. Without a matching value the flash disk set is empty.
            if (!ActivatedDiskPartCommand())
            {
                _defaultDiskPartCmd = new ObservableCollection<ViewModelBase>();
            }
            else
            {
                _defaultDiskPartCmd = new ObservableCollection<ViewModelBase>
                {
                    ButtonGroupViewModel.Create(ButtonViewModel.Create(Resources.CreateFlashDisk, CreateFlashDiskCommand, "/Melnoro.View;component/Images/Small/UpgradeFirmware.png", null, ButtonSize.Medium))
                };
            }

            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
                return;
            }
            Items = _defaultDiskPartCmd;
        }

        #region Команды сервисного меню

        /// <summary>
        /// Команда "Менеджер дисков"
        /// </summary>
        public ICommand OpenDiskManagerCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().OpenDiskManagerCommand; }
        }

        /// <summary>
        /// Команда "Создать загрузочный диск"
        /// </summary>
        public ICommand CreateFlashDiskCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateFlashDiskCommand; }
        }

        /// <summary>
        /// Команда вывода справки для "Менеджера дисков"
        /// </summary>
        public ICommand Help_OpenDiskManagerCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_OpenDiskManagerCommand; }
        }

        /// <summary>
        /// Команда вывода справки для "Создать загрузочный диск"
        /// </summary>
        public ICommand Help_CreateFlashDiskCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_CreateFlashDiskCommand;  }
        }

        #endregion

        /// <summary>
        /// Проверка наличия ключа в реестре
        /// </summary>
        public bool  ActivatedDiskPartCommand()
        {
            // Registry.GetValue returns null when the key does not exist, which gives false here.
            // Otherwise the stored value's string form must equal
            // Settings.Default.RegistryDiskPartAccessKey exactly.
            var readKey = Microsoft.Win32.Registry.GetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistryAccessKeyName, string.Empty);
            return readKey != null && readKey.ToString() ==
                   Settings.Default.RegistryDiskPartAccessKey;
        }

        /// <summary>
        /// Состояние кнопок загрузочного диска
        /// </summary>
        public bool EnabledDiskControlCommands
        {
            get
            {
                // The getter is true only when every disk manager group is present in Items by
                // reference, and the loop stops at the first missing one. Example: with Items
                // holding just the flash disk group, the disk manager group is missing, isEnabled
                // becomes true, and the getter returns false.
                var isEnabled = false;
                foreach (var itemCmd in _defaultDiskControlCmd)
                {
                    isEnabled = !Items.Any(cmd => cmd == itemCmd);
                    if (isEnabled)
                        break;
                }
                return !isEnabled;
            }
            set
            {
                // Setting the current value does nothing. Otherwise Items is cleared and refilled
                // with the flash disk set, preceded by the disk manager set when value is true.
                if (value == EnabledDiskControlCommands)
                    return;
                var itemsDiskControl = new List<ViewModelBase>(_defaultDiskControlCmd);
                // Both sets are copied before Items.Clear. This matters because Items can be the
                // same collection as _defaultDiskPartCmd, and clearing it first would lose the
                // flash disk items.
                var itemsDiskPart = new List<ViewModelBase>(_defaultDiskPartCmd);
                if (value)
                    itemsDiskPart.InsertRange(0, itemsDiskControl);
                Items.Clear();
                foreach (var it in itemsDiskPart)
                    Items.Add(it);
            }
        }
    }
}
