namespace SYRIVO.Helper.IO.BTnet
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;

	using SYRIVO.Helper.IO.Zip;

	using ICSharpCode.SharpZipLib.GZip;

	/// <summary>
	/// Extracts the data held in the specified 'BTnetFile' object.
	/// </summary>
	public class BTnetFileExtractor
	{
		#region Methods

		/// <summary>
		/// Extracts the GZipped Xml string held in the specified 'BTnetFile' object.
		/// </summary>
		/// <param name="btnetFile">The 'BTnetFile' object containing the file's encoded data.</param>
		/// <returns>Returns the Xml string with all the file's data.</returns>
		public static string ExtractXml(BTnetFile btnetFile)
		{
			ZipFile zipFile = new ZipFile();
			System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(
				typeof(Dictionary<string, string>));

			string retXml = string.Empty;

			using (MemoryStream memStream = new MemoryStream(btnetFile.Data))
			{
				GZipInputStream gzStream = new GZipInputStream(memStream);
				Dictionary<string, string> dict = (Dictionary<string, string>)serializer.ReadObject(gzStream);

				// The payload is read from the "dataObject" key. If its first character is not
				// '<', the first three characters are dropped. An empty value throws here, and a
				// missing key throws KeyNotFoundException.
				if (dict["dataObject"][0] != '<')
					retXml = dict["dataObject"].Substring(3);
				else
					retXml = dict["dataObject"];

				memStream.Close();
			}

			return retXml;
		}

		#endregion
	}
}
