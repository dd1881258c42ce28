/*
 * Help context identifiers for the application's screens. Every member has an explicit hexadecimal
 * value and is grouped by topic, with a blank line between groups. These numbers identify help
 * topics, so changing one changes which topic opens for that screen.
 */
namespace Melnoro.ViewModel
{
	public enum HelpIndex
	{
		WebInterface = 0x100A,

		UserRights = 0x9CA5,
		ControllerAuthorizationParameters = 0x9CA6,
		UserActivitiesRegistration = 0x9CA7,

		DirectConnection = 0x9D09,
		ConnectionWithOPC = 0x9D0A,

		ReadWriteControllerConfiguration = 0x9D6D,
		ConfigurationExportImport = 0x9D6E,
		NetworkConfiguration = 0x9D6F,

		Restart = 0x9E35,
		DefaultSettings = 0x9E36,
		CommandLine = 0x9E37,
		ConfigurationReport = 0x9E38,
		UpgradeFirmware = 0x9E39,
		VirtualMachinePreparing = 0x9E3A,
		DiskPatrition = 0x9E3B,
		DiskManagement = 0x9E3C,
		Backup = 0x9E3D,

		Communication = 0x9E9B,
		FunctionalModulesAddition = 0x9E9C,
		ElectricityMetersAddition = 0x9E9D,
		ConfiguringInformationArchivingSettings = 0x9EA1,
		DebugInformationLogConfiguring = 0x9EA2,

		ControllerElectricityAccounting = 0x9EFD,
		MeterElectricityAccounting = 0x9EFE,

		CEESetTime = 0x9F61,
		UniversalTimeSystem = 0x9F62,

		SetpointsByCenters = 0x9FC6,
		Telemechanics = 0x9FC7,
	}
}
