using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.KP;

namespace Melnoro.CfgFiles.InfoCsv
{
    /// <summary>
    /// Интерфейс для описателей
    /// </summary>
    public interface IInfoVersion
    {
        string Name { get; set; }
        string Note { get; set; }
        Version VersionSource { get; set; }
        DateTime? DateSource { get; set; }
    }

    /// <summary>
    /// Describes one file of a program package; MD5 and Length identify its content.
    /// </summary>
    public interface IFileDescriptor : IInfoVersion
    {
        string MD5 { get; set; }
        string Path { get; set; }
        int Length { get; set; }
        string FileMode { get; }
        string LinkFile { get; }
        List<KP_Group> SupportedController { get; set; }
    }

    /// <summary>
    /// Интерфейс для описателей ПО
    /// </summary>
    public interface IPODescriptor : IInfoVersion
    {
        /// <summary>
        /// Identifies the program descriptor. FilesName and TotalFiles are only meaningful before
        /// the descriptor is loaded into the model.
        /// </summary>
        int Ident { get; set; }
        /// <summary>
        /// Главный файл описателя
        /// </summary>
        string FileMain { get; }
        /// <summary>
        /// Имена файлов описателя (не действует после загрузки в модель)
        /// </summary>
        List<string> FilesName { get; }
        /// <summary>
        /// Файлы описателя
        /// </summary>
        List<IFileDescriptor> Files { get; set; }
        /// <summary>
        /// Файлы от которых зависит целевое ПО
        /// </summary>
        List<IFileDescriptor> FilesDepends { get; set; }
        /// <summary>
        /// Файлы описателя и зависимые файлы (не действует после загрузки в модель)
        /// </summary>
        List<IFileDescriptor> TotalFiles { get; }
        List<KP_Group> SupportedController { get; set; }
    }
}
