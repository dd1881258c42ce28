using System;

namespace Grid
{
    /// <summary>
    /// Объект, представляющий связь между объектами.
    /// </summary>
    /// 
    public interface ILinkBase
    {
        /// <summary>
        /// Уникальный идентификатор.
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Откуда.
        /// </summary>
        IObjectBase From { get; }

        /// <summary>
        /// Куда.
        /// </summary>
        IObjectBase To { get; }

        /// <summary>
        /// Тип связи.
        /// </summary>
        Relation Relation { get; }

        /// <summary>
        /// Коэффициент пропорциональности (деления).
        /// </summary>
        double K { get; set; }

        /// <summary>
        /// Время установки связи (время начала действия связи).
        /// </summary>
        DateTime TimeInstall { get; set; }

        /// <summary>
        /// Время окончания действия связи (если окончания нет - null).
        /// </summary>
        DateTime? TimeUninstall { get; set; }

    }

    /// <summary>
    /// Setters used when a link is loaded or saved; IdChanged fires when a saved link gets its
    /// store ID.
    /// </summary>
    public interface ILinkInternals
    {
        void SetAddressSpaceInternals(IAddressSpaceInternals internals);
        void SetId(int id);
        void SetK(double k);
        void SetTimeInstall(DateTime time);
        /// <summary>
        /// null means the link has no end time.
        /// </summary>
        void SetTimeUninstall(DateTime? time);
        event EventHandler<LinkBaseIdChangedEventArg> IdChanged;
    }
}
