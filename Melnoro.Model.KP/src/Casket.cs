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
	/// Содержит настройки для адресного пространства
	/// </summary>
	internal class Casket
	{
		/// <summary>
		/// The fields are set together by Base.SetAddressSpace and read by all model objects.
		/// </summary>
		internal IAddressSpace AddressSpace;
		internal IRightLogic Logic;
		internal string FolderDocs;
	}
}
