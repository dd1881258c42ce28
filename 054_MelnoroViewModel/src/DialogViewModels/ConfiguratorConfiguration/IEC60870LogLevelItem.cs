using Grid;
using Grid.Addr;
using Microsoft.Win32;
using Melnoro.Entity.MelnoroProject;
using Melnoro.Entity.MelnoroProject.ConfiguratorConfigurations;
using Melnoro.Entity.MelnoroProject.EthernetSettings;
using Melnoro.Entity.MelnoroProject.IEC61850Configuration;
using Melnoro.Entity.MelnoroProject.LogicalCodes;
using Melnoro.IKPBasis.DataBase.Dictionaries.CustomLogic;
using Melnoro.IKPBasis.DataBase.Enums;
using Melnoro.IKPBasis.DataBase.Model;
using Melnoro.IKPBasis.DataBase.Model.CASDU;
using Melnoro.IKPBasis.DataBase.Model.Signal;
using Melnoro.IKPBasis.DataBase.Model.SignaList;
using Melnoro.IKPBasis.DataBase.Model.SK;
using Melnoro.IKPBasis.DataBase.Model.TIN;
using Melnoro.IKPBasis.DataBase.Source;
using Melnoro.IKPBasis.DataBase.Source.Configuration;
using Melnoro.IKPBasis.DataBase.Source.Dat;
using Melnoro.IKPBasis.DataBase.Source.Signal;
using Melnoro.IKPBasis.DataBase.Source.SK;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.MelnoroProject;
using Melnoro.Model.KP;
using Melnoro.Model.KP.ServerParamsModel;
using Melnoro.UDPClient;
using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.Addedv417;
using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.IEC61850;
using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.IecClient;
using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.SymmetricalTemplates;
using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.SymmetricalTemplates.Rules;
using ValueTypes = Melnoro.IKPBasis.MelnoroProject.ValueTypes;

namespace Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration
{
    /// <summary>
    /// Pairs a log level with its display name for binding in a selection list. The name is taken
    /// once at construction.
    /// </summary>
    public struct IEC60870LogLevelItem
    {
        public IEC60870LogLevelItem(LogIEC60870Level level)
        {
            Name = level.Name();
            Value = level;
        }

        public string Name { get; }
        public LogIEC60870Level Value { get; }
    }
}
