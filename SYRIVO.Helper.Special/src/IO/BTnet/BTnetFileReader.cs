using System.IO;

namespace SYRIVO.Helper.IO.BTnet
{
	/// <summary>
	/// Provides a tool to read the BTnet file present at the specified path or from the provided binary data.
	/// </summary>
	public class BTnetFileReader
	{
		#region Methods

		/// <summary>
		/// Opens a BTnet file at the specified path and retrieves its data.
		/// </summary>
		/// <param name="filePath">The path to the file to open.</param>
		/// <returns>Returns a 'BTnetFile' object with all the data of the specified file.</returns>
		public static BTnetFile ReadFromFile(string filePath)
		{
			// The whole file is read into memory in one go. A missing or unreadable path throws
			// from File.ReadAllBytes.
			return new BTnetFile()
			{
				Data = File.ReadAllBytes(filePath)
			};
		}

		#endregion
	}
}
