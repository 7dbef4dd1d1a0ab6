using System;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// A mail between the tray app and the installation service: the command and its message
	/// (text, installation file or installation result).
	/// </summary>
	[Serializable]
	public class MailCommand
	{
		public MailCommand(MailCommands command, object message)
		{
			this.Command = command;
			this.Message = message;
		}

		public MailCommands Command { get; set; }

		public object Message { get; set; }

		public override string ToString()
		{
			return string.Format("{0}: {1}", this.Command, this.Message);
		}
	}
}
