namespace SYRIVO.Helper.IO.BTnet
{
	/// <summary>
	/// Holds the encoded data of a BTnet file: a GZipped DataContract dictionary whose "dataObject" entry holds the Xml.
	/// </summary>
	public class BTnetFile
	{
		#region Properties

		/// <summary>
		/// Gets or sets the file's binary data as read from disk.
		/// </summary>
		public byte[] Data { get; set; }

		#endregion
	}
}
