using System.Security.Cryptography.X509Certificates;

using Microsoft.Deployment.WindowsInstaller;

namespace SYRIVO.Setup.Helper.Signing
{
	/// <summary>
	/// Checks the signature of installation files.
	/// </summary>
	public static class AuthenticodeUtil
	{
		/// <summary>
		/// Determines whether the file is signed and its signer certificate builds a trusted chain.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns><c>true</c> if the file's signer is trusted; <c>false</c> if it is not, or the file is unsigned or its signature invalid.</returns>
		public static bool IsTrusted(string filePath)
		{
			X509Certificate2 signer;
			try
			{
				signer = new X509Certificate2(Installer.GetFileSignatureInformation(filePath));
			}
			catch (Microsoft.Deployment.WindowsInstaller.InstallerException)
			{
				return false;
			}

			using (X509Chain chain = new X509Chain())
			{
				return chain.Build(signer);
			}
		}
	}
}
