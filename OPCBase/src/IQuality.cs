/*
 * Quality code held both as a raw short and as a QualityType category, with one boolean per
 * category and a change event.
 */
using System;

namespace OPCBase
{
    public interface IQuality
    {
        short Value { get; set; }
        QualityType Type { get; set; }

        bool Good { get; }
        bool Bad { get; }
        // Not Available
        bool NA { get; }

        bool Uncertain { get; }

        event EventHandler<QualityChangeArg> QualityChanged;

        void SilentSet(QualityType type); // без сохранения и уведомления
    }
}
