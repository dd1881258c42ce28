/*
 * Offers developer commands for the object selected in a Workspace. Six of them call
 * Workspace.DevelopTest with a test mode, and some also pass an output folder and full
 * capabilities. The other four resolve the object's controller: two build netstart or netconf
 * configuration, and two query LAN interfaces or routes through LogicNetwork. The folder-writing
 * commands get their folder from GetDevelopPath, which keeps a user-chosen folder for the lifetime
 * of this instance.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using CommonServiceLocator;
    using Grid;
    using Melnoro.Model.KP;
    using Melnoro.ViewModel.Main;
    using System.Windows.Input;
    using System.Windows.Forms;
    using Melnoro.Model.Services;
    using System.IO;
    using Melnoro.CfgFiles.RAY.NetConf;
    using Melnoro.CfgFiles.Netstart;
    using Melnoro.Logic.KP;

    public class TuneViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly IAddressSpace _addressSpace;
        private readonly Workspace _workspace;
        private readonly IObjectBase _selectedObj;

        private ICommand _getToiCommand;
        private ICommand _getIoaCommand;
        private ICommand _getMapObjectsCommand;
        private ICommand _getMapObjectsPropCommand;
        private ICommand _getFullMapObjectsCommand;
        private ICommand _getFullMapObjectsPropCommand;
        private ICommand _toNetstartCommand;
        private ICommand _toNetConfCommand;
        private ICommand _getIpAddressCommand;
        private ICommand _getRoutesCommand;

        /// <summary>
        /// Путь хранения конфигурационных файлов отладки
        /// </summary>
        private string DevelopPath = @"D:\Work\Разработка\Модель объектов\";

        /// <summary>
        /// The selected object is fixed at construction, so every command in this dialog acts on
        /// that one object.
        /// </summary>
        public TuneViewModel(IAddressSpace addressSpace, Workspace workspace, IObjectBase selectedObj)
        {
            _addressSpace = addressSpace;
            _workspace = workspace;
            _selectedObj = selectedObj;
        }

        #region Команды

        /// <summary>
        /// Получение текста отладки объекта.
        /// </summary>
        public ICommand GetToiCommand =>
            this._getToiCommand ?? (_getToiCommand = new MelnoroCommand(this.GetToi));

        /// <summary>
        /// Получить IOA адрес для выбранного типа объекта.
        /// </summary>
        public ICommand GetIoaCommand =>
            this._getIoaCommand ?? (_getIoaCommand = new MelnoroCommand(this.GetIOA));

        /// <summary>
        /// Выгрузка базовых свойств объектов на одном КП-шлюзе.
        /// </summary>
        public ICommand GetMapObjectsCommand =>
            this._getMapObjectsCommand ?? (_getMapObjectsCommand = new MelnoroCommand(this.GetMapObjects));

        /// <summary>
        /// Выгрузка дополнительных свойств объектов на одном КП-шлюзе.
        /// </summary>
        public ICommand GetMapObjectsPropCommand =>
            this._getMapObjectsPropCommand ?? (_getMapObjectsPropCommand = new MelnoroCommand(this.GetMapObjectsProp));

        /// <summary>
        /// Выгрузка базовых свойств объектов всех КП-шлюзов.
        /// </summary>
        public ICommand GetFullMapObjectsCommand =>
            this._getFullMapObjectsCommand ?? (_getFullMapObjectsCommand = new MelnoroCommand(this.GetFullMapObjects));

        /// <summary>
        /// Выгрузка дополнительных свойств объектов всех КП-шлюзов.
        /// </summary>
        public ICommand GetFullMapObjectsPropCommand =>
            this._getFullMapObjectsPropCommand ?? (_getFullMapObjectsPropCommand = new MelnoroCommand(this.GetFullMapObjectsProp));

        /// <summary>
        /// Выгрузка конфигурационного файла netstart процессора связи.
        /// </summary>
        public ICommand ToNetstartCommand =>
            this._toNetstartCommand ?? (_toNetstartCommand = new MelnoroCommand(this.ToNetstart));

        /// <summary>
        /// Выгрузка конфигурационного файла netconf процессора связи.
        /// </summary>
        public ICommand ToNetConfCommand =>
            this._toNetConfCommand ?? (_toNetConfCommand = new MelnoroCommand(this.ToNetConf));

        /// <summary>
        /// Получение IP адрессов LAN интерфейса.
        /// </summary>
        public ICommand GetIpAddressCommand =>
            this._getIpAddressCommand ?? (_getIpAddressCommand = new MelnoroCommand(this.GetIpAddress));

        /// <summary>
        /// Получение маршрутов.
        /// </summary>
        public ICommand GetRoutesCommand =>
            this._getRoutesCommand ?? (_getRoutesCommand = new MelnoroCommand(this.GetRoutes));

        #endregion

        #region Вспомогательные функции

        /// <summary>
        /// Определяет путь для выгрузки отладочной информации
        /// </summary>
        private string GetDevelopPath()
        {
            // The preset path is used whenever it exists, so the folder dialog appears only when
            // it is missing.
            if (Directory.Exists(DevelopPath))
                return DevelopPath;
            var folderDlg = new FolderBrowserDialog();
            folderDlg.ShowNewFolderButton = true;
            folderDlg.Description = @"Выберите путь, для сохранения отладочной информации";

            // On cancel or close, the unchanged preset path is returned and passed on to
            // DevelopTest.
            if (folderDlg.ShowDialog() == DialogResult.OK)
                DevelopPath = folderDlg.SelectedPath;
            return DevelopPath;
        }

        private void GetToi()
        {
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAllIOWithTOIAndOID);
        }

        private void GetIOA()
        {
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAllIOWithCustomIOAForFirstCenter);
        }

        private void GetMapObjects()
        {
            // Differs from GetFullMapObjects only in omitting FullKPCapabilities, which is what
            // separates the one-gateway and all-gateways exports.
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAndSaveInXMLObjects, GetDevelopPath());
        }

        private void GetMapObjectsProp()
        {
            // Same as GetMapObjects but with the mode that also writes object properties.
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAndSaveInXMLObjectsAndProperties, GetDevelopPath());
        }
        
        private void GetFullMapObjects()
        {
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAndSaveInXMLObjects, GetDevelopPath(), Workspace.Test_Capabilities.FullKPCapabilities);
        }

        private void GetFullMapObjectsProp()
        {
            _workspace.DevelopTest(_selectedObj, Workspace.Test_KPModes.PrintAndSaveInXMLObjectsAndProperties, GetDevelopPath(), Workspace.Test_Capabilities.FullKPCapabilities);
        }

        private void ToNetstart()
        {
            // Every command from here on first resolves the controller that owns the selected
            // object.
            var controller = _workspace.ControllerByObject(_selectedObj);
            // The directory is an empty string and the template has no lines.
            new Netstart().FromModel(controller, string.Empty, new string[0]);
        }

        private void ToNetConf()
        {
            var controller = _workspace.ControllerByObject(_selectedObj);
            // The kit depends on whether the controllers list marks this controller's agent as the
            // selected reserve: the reserve gives SecondDevice, otherwise FirstDevice.
            var kit = Locator.GetInstance<ControllersListViewModel>()
                .IsSelectedReserveController(controller.Agent)
                ? Melnoro.IKPBasis.KitNumber.SecondDevice
                : Melnoro.IKPBasis.KitNumber.FirstDevice;
            // As with Netstart, an empty directory is passed; the true flag goes to the NetConf
            // constructor as given.
            new NetConf(true).FromModel(controller, string.Empty, kit);
        }

        private void GetIpAddress()
        {
            // Always queries the first device kit, unlike ToNetConf, which can pick the second.
            LogicNetwork.GetLANInterfaces(_workspace.ControllerByObject(_selectedObj), Melnoro.IKPBasis.KitNumber.FirstDevice);
        }

        private void GetRoutes()
        {
            // Takes only the controller, with no kit or folder argument.
            LogicNetwork.GetRoutes(_workspace.ControllerByObject(_selectedObj));

        }

        /// <summary>
        /// Read from ServiceLocator.Current on every access rather than stored.
        /// </summary>
        private IServiceLocator Locator => ServiceLocator.Current;
        #endregion
    }
}
