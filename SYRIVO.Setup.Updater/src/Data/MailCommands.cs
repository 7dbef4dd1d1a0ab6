/*
 * Assigns fixed, consecutive codes 0x00 through 0x0D to the known messages, with no gaps.
 * AreYouThere is 0, so it is also the value of an unset MailCommands field.
 */
namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// Contains known email commands which are relevant in different communication scenarios like
	/// 1. connection manager / installation service
	/// </summary>
	public enum MailCommands
	{
		AreYouThere = 0x0000,
		GiveMeProgressInformations = 0x0001,
		YesImThere = 0x0002,
		ProgressInformationDelivery = 0x0003,
		OpenMainWindow = 0x0004,
		ExecuteInstallation = 0x0005,
		InstallFinished = 0x0006,
		ServiceInstance = 0x0007,
		KillService = 0x0008,
		GetIsBusyCommand = 0x0009,
		AnswerCommand = 0x000A,
		InstFile = 0x000B,
		InstallResult = 0x000C,
		SearchForPatches = 0x000D
	}
}
