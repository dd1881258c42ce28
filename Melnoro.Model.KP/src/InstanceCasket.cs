using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Получает синглтон <see cref="Casket"/>
    /// </summary>
    internal static class InstanceCasket
    {
        /// <summary>
        /// Инициализация синглтона <see cref="Casket"/>
        /// </summary>
        private static readonly Casket FCasket = new Casket();

        /// <summary>
        /// Получает синглтон <see cref="Casket"/>
        /// </summary>
        /// <returns>Синглтон <see cref="Casket"/></returns>
        internal static Casket GetInstance()
        {
            // The same instance is returned for the life of the process.
            return FCasket;
        }
    }
}
