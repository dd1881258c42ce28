#region Using

using System;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.CommonExtensions;

#endregion

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Класс, который управляет возможностями у устройства (КП)
    /// </summary>
    public class CapabilitiesController
    {
        #region Fields
        readonly Controller _kp;
        readonly KPR01M_ParseSerial _wrapper;
        #endregion

        #region Constructors

        /// <summary>
        /// Capabilities are parsed once, here, from the modification code. When the controller's
        /// Type is blank, the code is derived from its serial number instead. Changing kp.Type
        /// later does not update this object.
        /// </summary>
        public CapabilitiesController(Controller kp)
        {
            _kp = kp;
            _wrapper = new KPR01M_ParseSerial();
            _wrapper.InitFromCodeModification(string.IsNullOrWhiteSpace(kp.Type) ? KPR01M_Versions.GetTypeBySerial(kp.SerialNumber) : kp.Type);
        }

        #endregion

        #region Readonly Properties
        /// <summary>
        /// Наличие интерфейса RS-485
        /// </summary>
        public int TotalRS485()
        { 
            return _wrapper.TotalRS485;
        }
        /// <summary>
        /// Наличие интерфейса RS-232
        /// </summary>
        public int TotalRS232() 
        {    
            return _wrapper.TotalRS232; 
        }
        /// <summary>
        /// Наличие интерфейса Ethernet TX
        /// </summary>
        public int TotalEthernetTX()
        { 
            return _wrapper.TotalEthernetTX;
        }
        /// <summary>
        /// Наличие интерфейса CAN
        /// </summary>
        public int TotalCAN()
        { 
            return _wrapper.TotalCAN;
        }
        /// <summary>
        /// Количество входных телесигналов
        /// </summary>
        public int TotalInputTS()
        { 
            return _wrapper.TotalTS;
        }
        /// <summary>
        /// Количество выходных телеуправлений
        /// </summary>
        public int TotalOutputTU() 
        {    
            return _wrapper.TotalTU;
        }
        /// <summary>
        /// Тип входных телесигналов
        /// </summary>
        public int TypeInputTS() 
        {    
            return _wrapper.ValueVoltageTS;
        }

        #endregion

        #region ReadWrite Properties

        public int TotalNAND()
        {
            // The same value, 3, for every device.
            return 3;
        }
        public int TotalFRAM()
        {
            KP_Modif modif = _kp.ModificationType;
            // Every MP-group device reports 1, whatever its modification. Only outside that
            // group do KP1_05 and KP1_07 get 8 and 4; everything else gets 0.
            switch (modif.Group())
            {
                case KP_Group.MP: return 1;
                default:
                    switch(modif)
                    {
                        case KP_Modif.KP1_05: return 8;
                        case KP_Modif.KP1_07: return 4;
                        default:
                            return 0;
                    }
            }
        }
        public float ValueNominalCurrent() 
        {
            return _wrapper.ValueNominalCurrent;
        }
        public float ValueNominalVoltage()
        { 
            return _wrapper.ValueNominalVoltage;
        }
        public float ValueMaxCurrent()
        { 
            return _wrapper.ValueMaximalCurrent;
        }
        public float ValueMaxVoltage()
        {
            return _wrapper.ValuePowerVoltage;
        }
        public int TypeModuleADE()
        {
            // The ADE module is reported only for the KPR group. Other groups give 0 even when
            // the modification code allows ADE.
            return (_kp.ModificationType.Group() == KP_Group.KPR) ? _wrapper.AllowModuleADE.ToInt() : 0;
        }
        public int TypeModuleGSM()
        {
            return _wrapper.AllowModuleGSM.ToInt();
        }
        public int TypeModuleEthernet()
        {
            // Keyed on the exact modification, not the group: KP1_05 gives 1, KP1_07 gives 2, all
            // others 0.
            switch (_kp.ModificationType)
            {
                case KP_Modif.KP1_05:
                    return 1;
                case KP_Modif.KP1_07:
                    return 2;
                default:
                    return 0;
            }
        }

        public bool FunctionOscillogram()
        { 
            return _wrapper.FunctionOscillogram;
        }
        public bool FunctionPKE()
        {
            return _wrapper.FunctionPKE; 
        }

        #endregion

        #region Methods

        public bool FunctionBypassEthernet() //Маршрутизация пакетов
        {
            // Packet routing is reported only for CP1 and CP2 systems.
            switch (_kp.System)
            {
                case KP_System.CP1:
                case KP_System.CP2:
                    return true;
                default:
                    return false;
            }
        }

        public bool FunctionConfiguration(KP_Connect connect, DefaultProtoAddresing addressing) //Конфигурирование КП
        {
            // Mastak is configurable regardless of connection and addressing.
            switch (_kp.System)
            {
                case KP_System.Mastak:
                    return true;
                case KP_System.CP1:
                case KP_System.CP2:
                    // CP1/CP2 are configurable only with QueryRemite addressing over TCP or UDP;
                    // any other combination gives false.
                    if (addressing == DefaultProtoAddresing.QueryRemite)
                        if (connect == KP_Connect.NetTCP || connect == KP_Connect.NetUDP)
                            return true;
                    return false;
                default:
                    return false;
            }
        }
        public bool FunctionDataOutput()//Вывод информации на панель (LCD)
        {
            return true;//разрешаем "вывод информации на панель" для всех КП
        }

        public bool FunctionQueryDataCurrent()
        {
            // Current-data queries follow the system: true only for systems that IsLinuxSystem
            // accepts.
            return _kp.System.IsLinuxSystem();
        }

        /// <summary>
        /// Выполнить обновление ПО
        /// </summary>
        public bool FunctionUpdateSoftware()
        {
            return true;
        }

        /// <summary>
        /// Обновление ОС
        /// </summary>
        public bool FunctionUpdateSystem()
        {
            return true;
        }

        public bool IsEmpty()
        {
            // True when the modification code gave the parser nothing to describe.
            return _wrapper.IsEmpty;
        }
        #endregion
    }
}
