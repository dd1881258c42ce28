/*
 * Keeps a most-recent-first list of up to five address-space file paths as string values under a
 * per-user registry key, with one value per numbered slot. SaveRecentAddressSpace reads the
 * current slots through GetStringValue, puts the new path at the front and writes the list back
 * through SetStringValue. GetRecentAddressSpaceByIndex reads a single slot. Both helpers open the
 * base key in the 64-bit view on a 64-bit OS, and they return an empty string or false for the
 * registry errors they catch.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Melnoro.Features
{
	public static class ConfiguratorCacheRegistry
	{
		public static string GetRecentAddressSpaceByIndex(ushort index)
		{
			// Slots are numbered from 1, so index 0 names a value the save path never writes and
			// comes back empty. A missing key or value also gives an empty string.
			return GetStringValue(TempRegistryHive, SubKeySoftwareTemp, string.Format(NameRecentAddressSpaceTemplate, index)).Trim().Trim();
		}

		public static void SaveRecentAddressSpace(string filePath)
		{
			var hive = TempRegistryHive;

			// The new path goes first, and filePath must not be null because Trim is called on it.
			var pathHolder = new List<string>() {filePath.Trim()};

			for(int i = 1; i <= MaxCountRecentAddressSpaces; i++)
			{
				var curRecentPath = GetStringValue(hive, SubKeySoftwareTemp, string.Format(NameRecentAddressSpaceTemplate, i)).Trim();

				if(string.IsNullOrWhiteSpace(curRecentPath))
					continue;

				// Only slot 1 is compared with the new path, so saving the current first entry
				// again does not duplicate it. A match in slots 2 to 5 stays in the list.
				bool cond1 = i == 1;
				bool cond2 = curRecentPath == filePath;

				if(cond1 && cond2)
					continue;

				pathHolder.Add(curRecentPath);
			}

			// Example: the slots hold A to E and F is saved, so the list is F,A,B,C,D,E with six
			// items. Only five are written, and E drops off. Slots beyond the list length keep
			// their old values.
			var maxValue = pathHolder.Count > MaxCountRecentAddressSpaces ? MaxCountRecentAddressSpaces : pathHolder.Count;

			for(int index = 0; index < maxValue; index++)
			{
				int number = index + 1;
				string path = pathHolder[index].Trim();

				if(string.IsNullOrWhiteSpace(path))
					continue;

				// The bool result is not checked, so a failed write leaves that slot unchanged.
				SetStringValue(hive, SubKeySoftwareTemp, string.Format(NameRecentAddressSpaceTemplate, number), path);
			}
		}

		private static bool SetStringValue(RegistryHive hive, string subKeyName, string paramName, string value)
		{
			RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

			RegistryKey baseKey = null;

			try
			{
				baseKey = RegistryKey.OpenBaseKey(hive, registryView);

				// A missing subkey is created, so the first save also works when the key does not
				// exist yet.
				var regKey = baseKey?.OpenSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if(regKey == null)
					regKey = baseKey.CreateSubKey(subKeyName);

				regKey.SetValue(paramName, value, RegistryValueKind.String);

				return true;
			}
			catch(ArgumentException)
			{
				return false;
			}
			catch(UnauthorizedAccessException)
			{
				return false;
			}
			catch(System.Security.SecurityException)
			{
				return false;
			}
			catch(ObjectDisposedException)
			{
				return false;
			}
			catch(System.IO.IOException)
			{
				return false;
			}
			finally
			{
				baseKey?.Close();
			}
		}

		private static string GetStringValue(RegistryHive hive, string subKeyName, string paramName)
		{
			RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

			RegistryKey baseKey = null;

			try
			{
				baseKey = RegistryKey.OpenBaseKey(hive, registryView);

				var regKey = baseKey?.OpenSubKey(subKeyName);

				// A missing subkey or value yields an empty string. A non-string value is returned
				// through its ToString text.
				var val = regKey?.GetValue(paramName, string.Empty) ?? string.Empty;

				return val.ToString();
			}
			catch(ArgumentException)
			{
				return string.Empty;
			}
			catch(UnauthorizedAccessException)
			{
				return string.Empty;
			}
			catch(System.Security.SecurityException)
			{
				return string.Empty;
			}
			catch(ObjectDisposedException)
			{
				return string.Empty;
			}
			catch(System.IO.IOException)
			{
				return string.Empty;
			}
			finally
			{
				baseKey?.Close();
			}
		}

		#region registry values

		private const int MaxCountRecentAddressSpaces = 5;

		private const RegistryHive TempRegistryHive = RegistryHive.CurrentUser;

		private const string SubKeySoftwareTemp = @"SOFTWARE\VALNEVIA\Melnoro\Temp";

		private const string NameRecentAddressSpaceTemplate = @"RecentAddressSpace{0}";

		#endregion
	}
}
