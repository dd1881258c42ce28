/*
 * Decides whether an optional configurator feature is turned on. A feature listed in
 * ApprovedFeatures is always on. Otherwise IsFeatureUsed falls back to a per-feature registry
 * flag: it maps the feature to a hive, subkey and value name, and treats any nonzero unsigned
 * number as enabled. Registry errors and unmapped features both count as off, so the registry can
 * switch extra features on but cannot switch approved ones off.
 */
using Microsoft.Win32;
using System;

namespace Melnoro.Features
{
	public static class ConfiguratorFeatures
	{
		public static bool IsFeatureApproved(ConfiguratorFeature feature)
		{
			// ApprovedFeatures members carry the same integers as ConfiguratorFeature, so the cast
			// lets the lookup match by value. For example, CommonConfigJson is 4 in both.
			bool isApproved = Enum.IsDefined(typeof(ApprovedFeatures), (int)feature);

			return isApproved;
		}

		public static bool IsFeatureUsed(ConfiguratorFeature feature)
		{
			// Approval is checked first, so the registry is never read for approved features.
			if(IsFeatureApproved(feature) || IsFeatureUsedByRegister(feature))
				return true;

			return false;
		}

		private static bool HasFeaturedRegistryParams(ConfiguratorFeature feature, out RegistryHive hive, out string subKey, out string param)
		{
			// The outs are set before the switch so the default case still assigns them, as C#
			// requires for out parameters.
			hive = RegistryHive.LocalMachine;
			subKey = string.Empty;
			param = string.Empty;

			switch(feature)
			{
				// ControllerTypeKPR is the only flag read from the machine-wide hive, under the
				// Experimental key. The rest are per-user under Features.
				case ConfiguratorFeature.ControllerTypeKPR:
					subKey = SubKeySoftwareExperimental;
					param = NameControllerTypeKPREnabled;
					hive = RegistryHive.LocalMachine;
					return true;

				case ConfiguratorFeature.AddressingTable:
					subKey = SubKeySoftwareFeatures;
					param = NameAddressingTableEnabled;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.AddressingTableRetransmission:
					subKey = SubKeySoftwareFeatures;
					param = NameAddressingTableRetransmissionEnabled;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.SoftwareUpdateWithCheck:
					subKey = SubKeySoftwareFeatures;
					param = NameSoftwareUpdateWithCheckEnabled;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.CommonConfigJson:
					subKey = SubKeySoftwareFeatures;
					param = NameCommonConfigJsonEnabled;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.OscillogramInComtrade:
					subKey = SubKeySoftwareFeatures;
					param = NameOscillogramInComtrade;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.AccountingModeOnLinux:
					subKey = SubKeySoftwareFeatures;
					param = NameAccountingModeOnLinux;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.CredentialArchiveViewer:
					subKey = SubKeySoftwareFeatures;
					param = NameCredentialArchiveViewer;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.DLMSConfigOnLinux:
					subKey = SubKeySoftwareFeatures;
					param = NameDLMSConfigOnLinux;
					hive = RegistryHive.CurrentUser;
					return true;

				case ConfiguratorFeature.CollectionAnyDiagnostics:
					subKey = SubKeySoftwareFeatures;
					param = NameCollectionAnyDiagnostics;
					hive = RegistryHive.CurrentUser;
					return true;

				// Features without a case, such as IskraM2M, have no flag, so the registry never
				// enables them.
				default:
					return false;
			}
		}

		private static bool IsFeatureUsedByRegister(ConfiguratorFeature feature)
		{
			RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

			if(!HasFeaturedRegistryParams(feature, out RegistryHive hive, out string subKey, out string param))
				return false;

			RegistryKey baseKey = null;

			try
			{
				baseKey = RegistryKey.OpenBaseKey(hive, registryView);

				var regKey = baseKey?.OpenSubKey(subKey);

				// A missing key or value defaults to 0, which means off.
				var val = regKey?.GetValue(param, 0u) ?? 0u;

				// Going through ToString accepts both DWORD and string data: DWORD 1 or the string
				// "1" parses to 1 and gives true. Text that isn't an unsigned number fails the
				// parse and ends at the final false. So does a DWORD above 0x7FFFFFFF, which
				// GetValue returns as a negative int.
				bool isParsed = uint.TryParse(val.ToString(), out uint regValue);

				if(isParsed)
					return (regValue == 0 ? false : true);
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

			// Reached only when the stored value could not be parsed.
			return false;
		}

		#region registry values

		private const string SubKeySoftwareFeatures = @"SOFTWARE\VALNEVIA\Melnoro\Features";

		private const string SubKeySoftwareExperimental = @"SOFTWARE\Valnevia\Melnoro\Experimental";

		private const string NameControllerTypeKPREnabled = @"Kpr01Enabled";

		private const string NameAddressingTableEnabled = @"AddressingTableEnabled";

		private const string NameAddressingTableRetransmissionEnabled = @"AddressingTableRetransmissionEnabled";

		private const string NameSoftwareUpdateWithCheckEnabled = @"SoftwareUpdateWithCheckEnabled";

		private const string NameCommonConfigJsonEnabled = @"CommonConfigJsonEnabled";

		private const string NameOscillogramInComtrade = @"OscillogramInComtradeEnabled";

		private const string NameAccountingModeOnLinux = @"AccountingModeOnLinuxEnabled";

		private const string NameCredentialArchiveViewer = @"CredentialArchiveViewerEnabled";

		private const string NameDLMSConfigOnLinux = @"DLMSConfigOnLinuxEnabled";

		private const string NameCollectionAnyDiagnostics = @"CollectionAnyDiagnosticsEnabled";

		#endregion
	}
}
