/*
 * Resizes a controller's storage areas in proportion to its total memory. Calculate reads
 * MemoryTotal and percentage settings from the controller's StorageConfig and turns each
 * percentage into an amount with Procents. From these it writes archive record counts, four
 * database queue sizes shared among non-reserve channel centers, and the event, time-sync and
 * diagnostic journal sizes. StepedValue rounds the written values down to a step, and
 * TruncateByMax caps them at each property definition's MaxValue. Later steps read values that
 * earlier steps have just written, so the steps must run in this order.
 */
using System;
using System.Linq;
using Grid;
using Melnoro.Model.KP.Channels;
using Melnoro.Function.KP;

namespace Melnoro.Model.KP.Controllers
{
    /// <summary>
    /// Пересчитыват варианты хранилищ
    /// </summary>
    public class StorageCalculate
    {
        readonly Controller _controller;
        public StorageCalculate(Controller controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Согласно праавилам памяти КП автомтически перестравивает хранилища пропорционально общей памяти
        /// </summary>
        public void Calculate()
        {
            // Nothing is recalculated unless MemoryTotal exceeds 1000, so smaller configurations
            // keep their stored sizes.
            var storage = _controller.Storage;
            var totalMemorySize = storage.MemoryTotal;

            // если много памяти выполняем уточнение
            if (totalMemorySize > 1000)
            {
                // оперативная память хранилищ
                TruncateByMax(storage.Properties.ArchiveStorageSize);
                // Uses ArchiveStorageSize after it has been capped just above. For example, a
                // total of 2000 with an archive share of 10 gives 200; 200 * 32 / 5 = 1280, which
                // StepedValue floors to 1000.
                double memArchiveRecords = Procents(totalMemorySize, storage.ArchiveStorageSize) * 32 / 5;                
                // округление до 1000, от 10000 записей - до 10000
                TruncateByMax(storage.Properties.MaxArchiveRecordCount,
                    StepedValue((int)(memArchiveRecords), memArchiveRecords >= 10000 ? 10000 : 1000));

                TruncateByMax(storage.Properties.DataQueueStorageSize);
                // не менее 50, не более 2000, округление до 50
                // пропорции хранилищ БД
                double allWeights = storage.BaseSizeQE0 + storage.BaseSizeQE1 + storage.BaseSizeQM0 + storage.BaseSizeQM1;
                // исправление нулевых весов
                if (allWeights <= 0.1)
                {
                    // When the weights sum to 0.1 or less, each is reset to 25, which gives every
                    // queue an equal 25% share.
                    storage.BaseSizeQE0 = storage.BaseSizeQE1 = storage.BaseSizeQM0 = storage.BaseSizeQM1 = 25;
                    allWeights = 100;
                }
                var persentQE0 = storage.BaseSizeQE0 / allWeights;
                var persentQE1 = storage.BaseSizeQE1 / allWeights;
                var persentQM0 = storage.BaseSizeQM0 / allWeights;
                var persentQM1 = storage.BaseSizeQM1 / allWeights;
                // предварительный расчет по числу использующих каналов
                var count = _controller.Channels.Centers.Count(pu => !pu.IsReserve);
                if (count <= 0)
                    count = 1;
                int dbMemFree = Procents(totalMemorySize, storage.DataQueueStorageSize);

                // записываем результат в хранилища
                storage.BaseSizeQE0 = StepedValue((int)(dbMemFree * persentQE0 / count), 50, 2000);
                storage.BaseSizeQE1 = StepedValue((int)(dbMemFree * persentQE1 / count), 50, 2000);
                storage.BaseSizeQM0 = StepedValue((int)(dbMemFree * persentQM0 / count), 50, 2000);
                storage.BaseSizeQM1 = StepedValue((int)(dbMemFree * persentQM1 / count), 50, 2000);

                // журналы в ЭНП
                TruncateByMax(storage.Properties.EventLogStorageSize);
                // пропорция объема журнала на запись и диагностического
                int bytesJrnEvent = GetBytesJrnEvent(storage);
                // Each journal's byte count is its record count times its record size (11 or 33
                // bytes) plus a fixed 64 bytes. DiagEventLogStorageSize is multiplied by 1024 to
                // match, so it is held in units of 1024 bytes.
                int bytesJrnTDiff = GetBytesJrnTDiff(storage);
                int bytesJrnDiag = storage.DiagEventLogStorageSize * 1024;
                // пропорции байт журналов к общему размеру
                double allbytesJrn = (bytesJrnEvent + bytesJrnTDiff + bytesJrnDiag);
                // These shares of the current total decide how the new journal area is divided;
                // the diagnostic journal receives whatever remains.
                double persBytesJrnEvent = bytesJrnEvent / allbytesJrn;
                double persBytesJrnTime = bytesJrnTDiff / allbytesJrn;

                int bytesJrnENP = Procents(totalMemorySize, storage.EventLogStorageSize);
                // записи в журналы сжатия
                // журнал событий(размер 11 байт)                
                int recordEventsLog = (int)((bytesJrnENP * 1024) * persBytesJrnEvent - 64) / 11;
                // For example, an area of 100 with an event share of 0.5 gives (102400 * 0.5 - 64)
                // / 11 = 4648 records, stepped down to 4000 and then capped by the property
                // maximum.
                TruncateByMax(storage.Properties.EventLogRecordsCount, StepedValue(recordEventsLog, 1000));
                // журнал коррекции времени(размер 33 байта)  
                int recordTimeDiffLog = (int)((bytesJrnENP * 1024) * persBytesJrnTime - 64) / 33;
                TruncateByMax(storage.Properties.TimeSyncEventLogRecordsCount, StepedValue(recordTimeDiffLog, 1000));
                // Остаток занимает журнал диагностики
                int storageBytesJrnDiag = (bytesJrnENP * 1024 - GetBytesJrnEvent(storage) - GetBytesJrnTDiff(storage)) / 1024;
                TruncateByMax(storage.Properties.DiagEventLogStorageSize, StepedValue(storageBytesJrnDiag, 50));
            }
        }

        /// <summary>
        /// Applies the same rounding as the overload below, then caps the result at maxValue.
        /// </summary>
        private int StepedValue(int val, int step, int maxValue)
        {
            return Math.Min(StepedValue(val, step), maxValue);
        }

        /// <summary>
        /// Floors val to a multiple of step, but any value below step, negatives included, returns
        /// step itself: (1280, 1000) gives 1000 and (30, 50) gives 50.
        /// </summary>
        private int StepedValue(int val, int step)
        {
            if (val < step)
                return step;
            // округляем снизу до шага       
            return val - (val % step);
        }


        /// <summary>
        /// Обрезает значение до допустимого
        /// </summary>
        private void TruncateByMax(IPropertyBase property, object setValue)
        {
            // Writes setValue unless its integer value exceeds the definition's MaxValue, in which
            // case the maximum is written instead; there is no lower bound.
            var max = property.Definition.MaxValue;
            // обрезаем по максимуму            
            property.Value = Convert.ToInt32(setValue) > max ? max : setValue;
        }

        private void TruncateByMax(IPropertyBase property)
        {
            // Only lowers a stored value that is above the maximum; a value within range is left
            // untouched and nothing is written.
            var max = property.Definition.MaxValue;
            // обрезаем по максимуму            
            if (Convert.ToInt32(property.Value) > max)
                property.Value = max;
        }
        private static int GetBytesJrnTDiff(StorageConfig storage)
        {
            return storage.TimeSyncEventLogRecordsCount * 33 + 64;
        }

        private static int GetBytesJrnEvent(StorageConfig storage)
        {
            return storage.EventLogRecordsCount * 11 + 64;
        }

        /// <summary>
        /// Возвразщает указанный процент
        /// </summary>
        private int Procents(int total, int procents)
        {
            // Returns procents percent of total, truncated toward zero: Procents(2000, 15) is 300
            // and Procents(50, 3) is 1.
            return (int)((double)total * procents / 100);
        }
    }
}
