using System;
using System.Xml.Serialization;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// A file the installation service installs: its name in the service's installation folder,
	/// the SHA1 hash it must have, the command line and the package code.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(MspFile))]
	[XmlInclude(typeof(ExeFile))]
	public abstract class InstFile : IInstFile
	{
		public byte[] Hash { get; set; }

		public string FileName { get; set; }

		public string CommandLine { get; set; }

		public Guid PackageCode { get; set; }

		public override string ToString()
		{
			return string.Format("{0} {1} {2:B}", this.GetType().Name, this.FileName, this.PackageCode);
		}
	}

	/// <summary>
	/// An installation file that Windows Installer applies as patch.
	/// </summary>
	public interface IMspFile : IInstFile
	{
	}

	/// <summary>
	/// A patch file (MSP).
	/// </summary>
	[Serializable]
	public class MspFile : InstFile, IMspFile
	{
	}

	/// <summary>
	/// A setup program (EXE).
	/// </summary>
	[Serializable]
	public class ExeFile : InstFile
	{
	}
}
