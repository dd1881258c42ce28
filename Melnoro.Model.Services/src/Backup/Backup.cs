/*
 * Data contracts describing a backup: BackupFileInfo holds one file's name, mode and content, and
 * BackupLinkInfo pairs a source and a target name. BackupFilesDefinitions groups both arrays and
 * totals their sizes. Only members marked DataMember are serialized, so FileContent is outside the
 * contract while FileLength is inside it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Melnoro.Model.Services.Backup
{
    /// <summary>
    ///     Описание файла резервной копии
    /// </summary>
    [DataContract]
    public class BackupFileInfo
    {
        /// <summary>
        /// Backing field for FileContent; its setter keeps FileLength in step.
        /// </summary>
        private byte[] _fileContent;

        /// <summary>
        /// Empty name, mode 0 and no content, so FileLength starts at 0.
        /// </summary>
        public BackupFileInfo()
            : this(string.Empty, 0)
        {
        }

        /// <summary>
        ///     Задание параметров резервной копии
        /// </summary>
        public BackupFileInfo(string filename, int mode, byte[] fileContent = null)
        {
            Filename = filename;
            Mode = mode;
            // Goes through the property so FileLength is derived from the array.
            FileContent = fileContent;
        }

        /// <summary>
        ///     Сформированное имя файла резервной копии
        /// </summary>
        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public int Mode { get; set; }

        /// <summary>
        /// Serialized on its own; after deserialization it keeps the sent value while FileContent
        /// remains null.
        /// </summary>
        [DataMember]
        public Int64 FileLength { get; set; }


        /// <summary>
        ///     Описание содержимого файла резервной копии
        /// </summary>
        public byte[] FileContent
        {
            get { return _fileContent; }
            set
            {
                _fileContent = value;
                // Example: a 512-byte array sets FileLength to 512, and null sets it to 0.
                FileLength = _fileContent == null ? 0 : _fileContent.Length;
            }
        }
    }

    [DataContract]
    public class BackupFilesDefinitions
    {
        [DataMember]
        public BackupFileInfo[] BackupFilesInfos { get; set; }

        [DataMember]
        public BackupLinkInfo[] BackupLinksInfos { get; set; }

        /// <summary>
        /// Computed, not serialized; a null array counts as 0. Example: files of 100 and 200 bytes
        /// plus a link with SourceFileLength 50 give 350.
        /// </summary>
        public Int64 AllFilesLength
        {
            get { return (BackupFilesInfos != null ? BackupFilesInfos.Sum(bfi => bfi.FileLength) : 0) + (BackupLinksInfos != null ? BackupLinksInfos.Sum(bfi => bfi.SourceFileLength) : 0); }
        }
    }

    [DataContract]
    public class BackupLinkInfo
    {
        public BackupLinkInfo()
            : this(string.Empty, string.Empty, 0)
        {
        }

        public BackupLinkInfo(string sourceFileName, string targetFileName, int mode)
        {
            // Null names are rejected; the parameterless constructor passes empty strings instead.
            if (sourceFileName == null) throw new ArgumentNullException("sourceFileName");
            if (targetFileName == null) throw new ArgumentNullException("targetFileName");
            SourceFileName = sourceFileName;
            TargetFileName = targetFileName;
            Mode           = mode;
        }

        [DataMember]
        public string SourceFileName { get; set; }

        [DataMember]
        public string TargetFileName { get; set; }

        [DataMember]
        public int Mode { get; set; }
        /// <summary>
        /// No constructor sets it, so it stays 0 until assigned, and AllFilesLength counts only
        /// what is assigned here.
        /// </summary>
        [DataMember]
        public Int64 SourceFileLength { get; set; }
    }
}
