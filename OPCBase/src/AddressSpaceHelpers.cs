using System;
using System.Linq;
using OPCBase.Interfaces;

namespace OPCBase
{
    /// <summary>
    /// Extension methods over IAddressSpace.
    /// </summary>
    public static class AddressSpaceHelpers
    {
        /// <summary>
        /// Добавление в объект всем свойств, которые являются обязательными по определению типа
        /// </summary>
        /// <param name="AddrSpace">Адресное пространство</param>
        /// <param name="Object">Объект</param>
        /// <returns>Количество добавленных атрибутов</returns>
        public static int AddRequiredProperties(this IAddressSpace AddrSpace, IObject Object)
        {
            // Counts every required property passed to AddProperty, including ones that already
            // existed and were only reset to their defaults.
            int result = 0;
            // Добавляем обязательные свойства
            var requiredProperties = from p in Object.Definition.Properties
                                     where p.Required
                                     select p;
            foreach (IPropertyDefinition p in requiredProperties)
            {
                // Set to DefaultValue
                AddrSpace.AddProperty(Object, p, p.DefaultValue);
                result++;
            }
            return result;
        }

        /// <summary>
        /// Проверка возможности добавления объекта в адресное пространство
        /// </summary>
        /// <param name="AddrSpace">Адресное пространство</param>
        /// <param name="Owner">Владелец</param>
        /// <param name="Definition">Определение объекта</param>
        /// <param name="Name">Имя</param>
        /// <param name="Number">Номер объекта</param>
        /// <returns>Возможно ли добавить</returns>
        public static bool CanAddObject(this IAddressSpace AddrSpace, IObject Owner, IObjectDefinition Definition, string Name, int Number)
        {
            // The range check is inclusive at both ends: MinNum and MaxNum are both valid numbers.
            if ((Number < Definition.MinNum) || (Number > Definition.MaxNum)) return false;

            // Проверка на уникальность имени и номера объекта
            foreach (IObject o in Owner.Children)
            {
                // A number only conflicts with siblings of the same definition, but a name
                // conflicts with a sibling of any type.
                if (o.Definition.ID == Definition.ID && (Number == o.Number))
                {
                    // Недопустимо использовать один и тот же номер
                    return false;
                }
                if (o.Name == Name)
                {
                    // Недопустимо параметризировать значения одинаковыми именами
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Создание объекта в адресном пространстве в контексте родительского объекта
        /// </summary>
        /// <param name="AddrSpace">Адресное пространтство</param>
        /// <param name="Owner">Родительский объект</param>
        /// <param name="Type">Тип добавляемого объекта</param>
        /// <param name="UserID">Подтип добавляемого объекта</param>
        /// <param name="Name">Имя объекта</param>
        /// <param name="Number">Номер объекта</param>
        /// <returns>Созданный объект</returns>
        public static IObject CreateObject(this IAddressSpace AddrSpace, IObject Owner, ObjectType Type, int UserID, string Name, int Number)
        {
            IObjectDefinition Def = AddrSpace.Dictionary.GetObjectByType(Type, UserID);
            if (Def == null)
            {
                throw new ArgumentException(string.Format("Неизвестные тип и подтип объекта: {0}, {1}", Type, UserID));
            }
            // Properties are not all filled in: allProperties is false, so only required
            // properties with Anywhere visibility are added.
            return AddrSpace.AddObject(Owner, Def, Name, string.Empty, false, Number);
        }

        /// <summary>
        /// Получить свободный номер объекта
        /// </summary>
        /// <param name="AddrSpace">Адресное пространство</param>
        /// <param name="Owner">Владелец или родитель объекта</param>
        /// <param name="ObjDef">Тип объекта</param>
        /// <returns>Свободный (новый) номер, -1 - свободных номеров нет</returns>
        public static int GetFreeObjectNumber(this IAddressSpace AddrSpace, IObject Owner, IObjectDefinition ObjDef)
        {
            if (Owner == null)
            {
                Owner = AddrSpace.Root;
                // A null owner falls back to the root. NullReferenceException is thrown explicitly
                // when the root is missing.
                if (Owner == null) throw new NullReferenceException("Пустая ссылка на корень адресного пространства");
            }

            int minNumber = ObjDef.MinNum;
            // Because the upper bound is one past MaxNum, reaching it means every number in range
            // is taken. For example, MinNum 1, MaxNum 3, used numbers 1, 2, 3: minNumber reaches 4
            // and -1 is returned.
            int maxNumber = ObjDef.MaxNum + 1; // Чтобы +1 не делать каждый раз по циклу - число уже будет увеличено на 1

            // Objects are matched by PrintName, not ID. Sorting by number lets the first gap be
            // found in one pass. For example, used numbers 1, 2, 4 give 3.
            foreach (IObject obj in Owner.Children.OrderBy(o => o.Definition.PrintName).ThenBy(o => o.Number))
            {
                if (obj.Definition.PrintName == ObjDef.PrintName)
                {
                    // Numbers below minNumber, such as duplicates, are skipped.
                    if (obj.Number == minNumber)
                    {
                        minNumber += 1;
                    }
                    else if (obj.Number > minNumber)
                    {
                        // The first number above minNumber proves minNumber is free.
                        break;
                    }
                }
            }

            if (minNumber == maxNumber)
                return -1;

            return minNumber;
        }
    }
}
