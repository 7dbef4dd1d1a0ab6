/*
 * Declares what a service command carries: a command type, an installation file with its hash,
 * file name, command line and package code, and serialization to XML in a directory.
 */
using System;


namespace SYRIVO.Setup.Updater.Data
{
	public enum CommandType
	{
		Update = 0x0080,
		Test = 0x0100
	}

	public interface IInstFile
	{
		byte[] Hash { get; }
		string FileName { get; set; }
		string CommandLine { get; set; }
		Guid PackageCode { get; set; }
	}

	public interface IInstFileBuilder
	{
		IInstFile Build(string path);		
	}

	public interface IServiceCommand
	{
		CommandType Command { get; set; }
		InstFile InstallationFile { get; set; }
		Guid Id { get; }		
		string ToXml(string directoryPath);
	}
}
