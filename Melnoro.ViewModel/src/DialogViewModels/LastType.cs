/*
 * Keeps a process-wide map from a parent type number to the type number last chosen under it, and
 * persists it to a binary file. The static constructor creates the empty map before any member
 * runs. Save and Load log I/O failures instead of throwing, so callers never see an exception from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NLog;

namespace Melnoro.ViewModel.DialogViewModels
{
    public static class LastType
    {
        static LastType()
        {
            LastTypes = new Dictionary<int, int>();
        }

        static Dictionary<int, int> LastTypes;

        public static int LastTypeFor(int parentType)
        {
            if (!LastTypes.ContainsKey(parentType))
            {
                // -1 means nothing has been recorded for this parent.
                return -1;
            }

            return LastTypes[parentType];
        }

        public static void SetLastTypeFor(int parentType, int type)
        {
            LastTypes[parentType] = type;
        }

        public static void Save(string filename)
        {
            try
            {
                using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                using (var writer = new BinaryWriter(stream))
                {
                    // File layout: an Int32 entry count, then each key and value as Int32 pairs,
                    // little-endian as BinaryWriter writes them.
                    writer.Write(LastTypes.Count);
                    foreach (var pair in LastTypes)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при записи карты последних типов");
            }
        }

        public static void Load(string filename)
        {
            try
            {
                // Cleared first, so a missing file or a read failure leaves the map empty rather
                // than stale.
                LastTypes.Clear();
                if (!File.Exists(filename))
                {
                    return;
                }

                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new BinaryReader(stream))
                {
                    var count = reader.ReadInt32();
                    var types = new Dictionary<int, int>();
                    for (var i = 0; i < count; i++)
                    {
                        var key = reader.ReadInt32();
                        types[key] = reader.ReadInt32();
                    }

                    // Entries are read into a separate dictionary and swapped in only after all
                    // are read, so a truncated file never yields a partial map.
                    LastTypes = types;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при чтении карты последних типов");
            }
        }
    }
}
