/*
 * Defines the feature identifiers, and the subset that is on without needing a registry flag.
 */
namespace Melnoro.Features
{
	public enum ApprovedFeatures
	{
		AddressingTable = (int)ConfiguratorFeature.AddressingTable,

		SoftwareUpdateWithCheck = (int)ConfiguratorFeature.SoftwareUpdateWithCheck,

		CommonConfigJson = (int)ConfiguratorFeature.CommonConfigJson,

		AccountingModeOnLinux = (int)ConfiguratorFeature.AccountingModeOnLinux,
	}

	/// <summary>
	/// Members take their values from their position, and ApprovedFeatures copies those values by
	/// cast, so the two enums stay aligned when this list changes.
	/// </summary>
	public enum ConfiguratorFeature
	{
		ControllerTypeKPR,

		AddressingTable,

		AddressingTableRetransmission,

		SoftwareUpdateWithCheck,

		CommonConfigJson,

		OscillogramInComtrade,

		AccountingModeOnLinux,

		CredentialArchiveViewer,

		DLMSConfigOnLinux,

		CollectionAnyDiagnostics,

		IskraM2M,
	}
}
