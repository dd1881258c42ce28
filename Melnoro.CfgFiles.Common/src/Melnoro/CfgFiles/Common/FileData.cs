using System;
using System.Collections.Generic;
using System.IO;
using Melnoro.Strings;
using NLog;

namespace Melnoro.CfgFiles.Common
{
    /// <summary>
    /// Класс для хранения данных одного файла
    /// </summary>
    public class FileData
    {
        /// <summary>
        /// Имя в кэше... к примеру для alc
        /// </summary>
        public string CacheName;

        /// <summary>
        /// Имя файла
        /// </summary>
        public string Name;

        /// <summary>
        /// Содержимое
        /// </summary>
        public byte[] Content;

        //не используется при загрузке в КП
        public bool Success;

        /// <summary>
        /// конктрольная сумма контента
        /// </summary>
        public string MD5;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Blank names are skipped; each failed read is skipped and overwrites exceptionMsg, which
        /// stays null when all succeed.
        /// </summary>
        public static List<FileData> ToFileData(IEnumerable<string> fileNames, string dir, out string exceptionMsg)
        {
            var fileDatas = new List<FileData>();
            exceptionMsg = null;
            foreach (string file in fileNames)
            {
                if (!string.IsNullOrWhiteSpace(file))
                {
                    try
                    {
                        // A leading '/' is removed and '/' becomes '\', e.g. "/cfg/a.xml" reads
                        // dir\cfg\a.xml; Name and CacheName keep the name as given.
                        fileDatas.Add(new FileData()
                        {
                            Name = file,
                            CacheName = file,
                            Content = File.ReadAllBytes(dir.CombineWin(file))
                        });
                    }
                    catch (Exception e)
                    {
                        exceptionMsg = e?.Message;
                    }
                }
            }
            return fileDatas;
        }
    }
}
