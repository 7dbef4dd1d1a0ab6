namespace SYRIVO.Helper.IO.Zip
{
	/// <summary>
	/// Represents a zipped file. BTnetFileExtractor creates one before it unpacks the GZipped data; it
	/// holds no data of its own.
	/// </summary>
	public class ZipFile
	{
	}
}
