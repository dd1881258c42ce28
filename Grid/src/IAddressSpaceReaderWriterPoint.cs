using System;

namespace Grid
{
    /// <summary>
    /// Точка записи-считывания адресного пространства
    /// </summary>
    public interface IAddressSpaceReaderWriterPoint
    {
        /// <summary>
        /// Метод добавление нового объекта в адресное пространство с указанным id
        /// </summary>
        /// <param name="parent">Родительский объект.</param>
        /// <param name="id">включенный в адресное пространство ID объекта.</param>
        /// <param name="name">Имя создаваемого объекта.</param>
        /// <param name="definitionId">Id создаваемого объекта.</param>
        /// <param name="number">Номер создаваемого объекта.</param>
        /// <returns>Объект созданного адресного пространства</returns>
        /// <exception cref="ArgumentException">В адресном пространстве уже есть объект с id указанным в параметре.</exception>
        IObject AddObject(IObject parent, int id, string name, int definitionId, int number);

        /// <summary>
        /// Создания нового свойства с указанным id в адресном пространстве
        /// </summary>
        /// <param name="owner">Объект в паре с которым будет использоваться новое свойство</param>
        /// <param name="id">включенный в адресное пространство ID свойства.</param>
        /// <param name="definitionId">Идентификатор создаваемого свойства.</param>
        /// <param name="value">Значение созданного свойства.</param>
        /// <param name="timestamp">Отметка времени созданного свойства.</param>
        /// <returns>Возвращает созданное свойство. В случае не возможности создать свойство возвращается null.</returns>
        /// <exception cref="ArgumentException">В адресном пространстве уже есть свойство с id указанным в параметре.</exception>
        IProperty AddProperty(IObject owner, int id, int definitionId, object value, DateTime timestamp);

        /// <summary>
        /// Создать новую связь в адресном пространстве
        /// </summary>
        /// <param name="from">Объект из которого нужно вызвать.</param>
        /// <param name="to">Объект в который нужно вызвать.</param>
        /// <param name="relation">Тип необходимого перехода.</param>
        /// <returns>Возвращает созданную связь. В случае не возможности создать связь возвращает null.</returns>
        ILink AddLink(IObject from, IObject to, Relation relation);
    }
}
