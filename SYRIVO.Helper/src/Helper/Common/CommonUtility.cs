/*
 * Static helpers for exception dumps, identity and IPv4 lookup, reference swaps, hashing of
 * serialized objects, reflection-based property access, unique file naming, provider-neutral DB
 * parameters, culture-invariant string conversion, two kinds of string encryption, and an
 * incremental 32-bit hash. The MD5 helpers all pass through ObjectToByteArray, so anything hashed
 * must be binary-serializable. The encryption helpers come in matched pairs: the DPAPI pair shares
 * the static entropy field and the current-user scope, and the passphrase pair only round-trips
 * when both calls get the same passphrase, salt, hash algorithm, iterations, IV and key size. The
 * Hash overloads mix bytes into a caller-held uint, and Avalanche then finishes that value into an
 * int.
 */
namespace SYRIVO.Helper.Common {
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Globalization;
	using System.IO;
	using System.Security;
	using System.Text;
	using System.Security.Cryptography;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Runtime.Serialization;
	using System.Text.RegularExpressions;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Data;
	using System.Security.Principal;

	public static class CommonUtility  {
		/// <summary>
		/// Extra input given to ProtectedData by both the DPAPI EncryptString and DecryptString;
		/// changing it stops old ciphertext from decrypting, and DecryptString then returns an
		/// empty SecureString instead of throwing.
		/// </summary>
		private static byte[] entropy = Encoding.Unicode.GetBytes("Salt Is Not A Password");

		public static string GetExceptionDetails(Exception exception) {
			// Reflects over every public property of the runtime exception type and renders one
			// "Name = Value" line for each, with null values shown as empty text; a getter that
			// throws propagates out of this method.
			var details = exception.GetType().GetProperties().Select(property_ => new { Name = property_.Name, Value = property_.GetValue(exception, null) }).Select(x_ => "{0} = {1}".FormatString(x_.Name, x_.Value != null ? x_.Value.ToString() : String.Empty));
			return string.Join("\n", details);
		}

		public static string GetIdentityName() {
			// The thread principal's name wins; the Windows account is used only when that name is
			// null or empty.
			var identityName = Thread.CurrentPrincipal.Identity.Name;

			if (string.IsNullOrEmpty(identityName)) {
				identityName = WindowsIdentity.GetCurrent().Name;
				identityName = identityName.Substring(identityName.IndexOf("\\", StringComparison.Ordinal) + 1);
			}

			return identityName;
		}

		public static string GetLocalIpAddress() {
			var vHostEntry = Dns.GetHostEntry(Dns.GetHostName());
			// Only IPv4 entries are considered, and the loop below returns the first one in the
			// host entry's order.
			var vIpAddresses = from vX in vHostEntry.AddressList where vX.AddressFamily == AddressFamily.InterNetwork select vX;
			foreach (var vValue in vIpAddresses) {
				return vValue.ToString();
			}
			// Fixed fallback returned when the host has no IPv4 address.
			return "127.000.000.001";
		}

		/// <summary>
		/// Picks the one candidate that shares the longest prefix with address, compared character
		/// by character and ignoring case.
		/// </summary>
		public static string GetIpAddress(string address, IList<string> ipAddresses) {
			var matchingIpAddresses = ipAddresses.ToList();
			var matching = string.Empty;
			foreach (var item in address) {
				// Removes candidates that no longer start with the prefix extended by the current
				// character; the list is copied first so removal does not disturb the enumeration.
				foreach (var ipAddress in matchingIpAddresses.Where(ipAddress_ => !ipAddress_.StartsWith(matching + item, StringComparison.OrdinalIgnoreCase)).ToList()) {
					matchingIpAddresses.Remove(ipAddress);
				}

				// Stops before the character that would leave no candidate, so matching is the
				// longest prefix that at least one candidate still shares.
				if (!matchingIpAddresses.Any()) {
					break;
				}

				matching += item;
			}

			// Re-filters the original list, because the working list is empty after a break.
			var foundIpAddresses = ipAddresses.Where(ipAddress_ => ipAddress_.StartsWith(matching, StringComparison.OrdinalIgnoreCase)).ToList();

			if (!string.IsNullOrEmpty(matching) && foundIpAddresses.Count == 1) {
				return foundIpAddresses.Single();
			}

			return string.Empty;
		}

		/// <summary>
		/// Locks the object's sync root and swaps the reference values of <paramref name="lhs"/> and <paramref name="rhs"/>.
		/// </summary>
		/// <typeparam name="TObject"></typeparam>
		/// <param name="syncObject"></param>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		public static void SwapReference<TObject>(this object syncObject, ref TObject lhs, ref TObject rhs) {
			// The lock only serializes callers that lock the same syncObject; other code that
			// touches the two variables is not excluded.
			lock (syncObject) {
				SwapReference(ref lhs, ref rhs);
			}
		}

		/// <summary>
		/// Swaps the reference values of <paramref name="lhs"/> and <paramref name="rhs"/>.
		/// </summary>
		/// <typeparam name="TObject"></typeparam>
		/// <param name="lhs">The value that is swapped with <paramref name="rhs"/>.</param>
		/// <param name="rhs">The value that is swapped with <paramref name="lhs"/>.</param>
		public static void SwapReference<TObject>(ref TObject lhs, ref TObject rhs) {
			// Holds the old lhs so it survives being overwritten.
			var temp = lhs;

			lhs = rhs;
			rhs = temp;
		}

        public static string GetMD5Hash(this object parameter, params object[] parameters) {
            using (var provider = MD5.Create()) {
                // The array built here has two elements, parameter and the whole parameters array
                // as one object, so the extra values are serialized and hashed together as a
                // single array.
                return CommonUtility.GetMD5Hash(provider, new object[] { parameter, parameters });
            }
        }

        public static string GetMD5Hash(this object parameter) {
            using (var provider = MD5.Create()) {
                return CommonUtility.GetMD5Hash(provider, new object[] { parameter });
            }
        }

        public static string GetMD5Hash(HashAlgorithm hashProvider, params object[] parameters) {
            // The first element's digest is the seed and each later digest is XORed in byte by
            // byte. XOR ignores order and cancels equal terms, so (a, b, b) hashes the same as (a)
            // alone. An empty parameters array throws here.
            var hashBytes = hashProvider.ComputeHash(CommonUtility.ObjectToByteArray(parameters[0]));

            for (int i = 1; i < parameters.Length; i++) {
                var parameterHashBytes = hashProvider.ComputeHash(ObjectToByteArray(parameters[i]));
                for (int j = 0; j < hashBytes.Length; j++) {
                    hashBytes[j] ^= parameterHashBytes[j];
                }
            }

            // Two uppercase hex digits per byte, giving 32 characters for a 16-byte MD5 digest.
            var sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++) {
                sb.Append(hashBytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        public static byte[] ObjectToByteArray(object objectToSerialize) {
            using (var stream = new MemoryStream()) {
                var bin = new BinaryFormatter();
                try {
                    // Types that cannot be serialized fail here; only SerializationException is
                    // rethrown as ArgumentException, and other exceptions pass through unchanged.
                    bin.Serialize(stream, objectToSerialize);
                    return stream.ToArray();
                }
                catch (SerializationException exception) {
                    throw new ArgumentException(exception.Message, "objectToSerialize", exception);
                }
            }
        }

		/// <summary>
		/// Encrypts the given plaintext password
		/// </summary>
		/// <param name="password">The plain text password.</param>
		/// <returns></returns>
		public static string EncryptPassword(string password) {
			using (var md5 = new MD5CryptoServiceProvider()) {
				// The bytes depend on Encoding.Default, so the same password can give a different
				// result under another default encoding; the 16-byte digest becomes a 24-character
				// Base64 string.
				return Convert.ToBase64String(md5.ComputeHash(Encoding.Default.GetBytes(password)));
			}
		}

		/// <summary>
		/// Accepts a local part of letters, digits, underscore, hyphen and dot, then either a
		/// bracketed three-octet numeric prefix or dotted labels, ending in 2 to 4 letters or 1 to
		/// 3 digits and an optional closing bracket.
		/// </summary>
		private const string EmailRegexString = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
		private static Regex _emailRegEx;

		public static Regex EmailRegex {
			get {
				// Built on first access without locking, so concurrent first reads may each
				// compile an equivalent instance, and the last assignment is the one kept.
				if (_emailRegEx == null) {
					_emailRegEx = new Regex(EmailRegexString, RegexOptions.Compiled);
				}

				return _emailRegEx;
			}
		}

		/// <summary>
		/// Gets the public instance properties of the given component.
		/// </summary>
		/// <param name="component"></param>
		public static PropertyInfo[] GetPropertyInfoArray(object component) {
			if (component == null) {
				throw new ArgumentNullException("component");
			}

			// Public instance properties only, inherited ones included; static and non-public
			// properties are never returned.
			return component.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
		}

		/// <summary>
		/// Sets the value of the property with the given property name with a given value.
		/// </summary>
		/// <param name="component"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
		public static void UpdateProperty(object component, string propertyName, object value) {
			if (component == null) {
				throw new ArgumentNullException("component");
			}

			// A blank property name is ignored silently rather than rejected.
			if (string.IsNullOrWhiteSpace(propertyName)) {
				return;
			}

			var propertyInfo = GetPropertyInfo(component, propertyName);
			// An unknown name is ignored as well; SetValue still throws for a read-only property
			// or a value of the wrong type.
			if (propertyInfo != null) {
				propertyInfo.SetValue(component, value, null);
			}
		}

		/// <summary>
		/// Gets the <see cref="PropertyInfo"/> with the given property name.
		/// </summary>
		/// <param name="component"></param>
		/// <param name="propertyName"></param>
		public static PropertyInfo GetPropertyInfo(object component, string propertyName) {
			if (component == null) {
				throw new ArgumentNullException("component");
			}

			if (string.IsNullOrWhiteSpace(propertyName)) {
				return null;
			}

			var propertyInfoArray = CommonUtility.GetPropertyInfoArray(component);

			foreach (PropertyInfo propertyInfo in propertyInfoArray) {
				// The comparison is ordinal and case-sensitive, and the first match is returned.
				if (propertyInfo.Name == propertyName) {
					return propertyInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a unique <see cref="String"/> for a unique file name for the given <paramref name="filePath"/>.
		/// </summary>
		/// <param name="filePath">The path that contains the file name, started from the root.</param>
		/// <returns></returns>
		public static string GetUniqueFilePath(string filePath) {
			if (string.IsNullOrEmpty(filePath)) {
				throw new ArgumentException("Argument null or empty.", "filePath");
			}

			return GetUniqueFilePath(new FileInfo(filePath));
		}

		/// <summary>
		/// Returns a unique <see cref="String"/> for a unique file name for the given <paramref name="fileInfo"/>.
		/// </summary>
		/// <param name="fileInfo">A file reference, started from the root, that contains the file to get the unique name for.</param>
		/// <returns></returns>
		public static string GetUniqueFilePath(FileInfo fileInfo) {
			if (fileInfo == null) {
				throw new ArgumentNullException("fileInfo");
			}

			// A path that is free is returned as its full path, with no suffix added.
			if (!fileInfo.Exists) {
				return fileInfo.FullName;
			}

			var uniqueFilePath = fileInfo.FullName;
			var baseFilename = Path.GetFileNameWithoutExtension(uniqueFilePath);
			var extension = Path.GetExtension(uniqueFilePath);
			var fileCount = 1;

			// Tries name_1, name_2 and so on, so "report.txt" becomes "report_1.txt", then
			// "report_2.txt", until no file has that name. Nothing is created, so the name is only
			// free at the moment of the check.
			do {
				uniqueFilePath = Path.Combine(fileInfo.DirectoryName, string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", baseFilename, fileCount, extension));
				fileCount++;
			} while (File.Exists(uniqueFilePath));

			return uniqueFilePath;
		}

		/// <summary>
		/// Returns a unique <see cref="String"/> for a unique file name based on the date for the given <paramref name="filePath"/>.
		/// </summary>
		/// <param name="dateTime">The date-time to apply on the given path.</param>
		/// <param name="filePath">The path that contains the file name, started from the root.</param>
		/// <returns></returns>
		public static string GetUniqueDateFilePath(DateTime dateTime, string filePath) {
			if (string.IsNullOrEmpty(filePath)) {
				throw new ArgumentException("Argument null or empty.", "filePath");
			}

			// The parts are not zero-padded, so month 3 and minute 7 appear as "3" and "7"; colons
			// are avoided by using underscores between the time parts.
			var dateText = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2} {3}_{4}_{5}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
			// "report.txt" becomes "report <dateText>.txt" in the same directory, and
			// GetUniqueFilePath then adds a _n suffix if that name is taken.
			filePath = Path.Combine(Path.GetDirectoryName(filePath), string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}", Path.GetFileNameWithoutExtension(filePath), dateText, Path.GetExtension(filePath)));
			return GetUniqueFilePath(filePath);
		}

		/// <summary>
		/// Creates a new instance of <see cref="DbParameter"/> for the given <paramref name="command"/>.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="type"></param>
		public static DbParameter CreateDbParameter(DbCommand command, string name, object value, DbType type) {
			if (command == null) {
				throw new ArgumentNullException("command");
			}

			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentException("Argument null or empty.", "name");
			}

			// The command's provider creates the parameter, but it is not added to
			// command.Parameters; the caller must add it.
			var parameter = command.CreateParameter();
			parameter.ParameterName = name;
			parameter.Value = value;
			parameter.DbType = type;
			return parameter;
		}

		/// <summary>
		/// Converts the given object to its string representation or returns an empty string, using the invariant culture format information and trims any wihtespace from the result.
		/// </summary>
		/// <param name="value">An object.</param>
		/// <param name="allowDBNull">Specifies whether the given line is accepting the DbNull value.</param>
		/// <returns>The string representation of <paramref name="value"/> if <paramref name="value"/> is not null; otherwise, <see cref="String.Empty"/>.</returns>
		public static string ConvertToString(object value, bool allowDBNull) {
			// Only with allowDBNull set do null and DBNull take this explicit empty-string path;
			// otherwise every value goes straight to Convert.ToString.
			if (allowDBNull) {
				if (value == null || value is DBNull) {
					return string.Empty;
				}
			}

			// Invariant culture, so 1.5 is written "1.5" whatever the thread culture is, and
			// surrounding whitespace is trimmed.
			return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
		}

		/// <summary>
		/// Gets the rooted path based on the base directory of the executing assembly for a given path, containing non-rooted elements.
		/// </summary>
		/// <param name="path">The path to root.</param>
		/// <returns>The rooted path.</returns>
		public static string GetRootedPath(string path) {
			// Rooted paths are returned unchanged.
			if (Path.IsPathRooted(path)) {
				return path;
			}

			// Tries to get the location of the entry assembly.
			var assembly = Assembly.GetEntryAssembly();

			// If there is no entry assembly, gets the execution location.
			if (assembly == null) {
				assembly = Assembly.GetExecutingAssembly();
			}

			// A relative path such as "config\a.xml" is resolved against the directory of the
			// chosen assembly's file.
			return Path.Combine(Path.GetDirectoryName(assembly.Location), path);
		}

		/// <summary>
		/// Writes a <paramref name="inputStream"/> to an the given <paramref name="outputFile"/>, using the given <paramref name="fileMode"/>.
		/// </summary>
		/// <param name="inputStream">The source stream to write from.</param>
		/// <param name="outputFile">The destination file to write to.</param>
		/// <param name="fileMode">A <see cref="FileMode" /> constant that determines how to open or create the file. Typically, FileMode.Create would be used to overwrite existing or create new.</param>
		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public static void StreamToFile(Stream inputStream, string outputFile, FileMode fileMode) {
			if (inputStream == null) {
				throw new ArgumentNullException("inputStream");
			}
			if (string.IsNullOrEmpty(outputFile)) {
				throw new ArgumentException("Argument null or empty.", "outputFile");
			}

			// Copies from the input stream's current position to its end; the input is neither
			// rewound nor disposed here.
			using (var outputFileStream = new FileStream(outputFile, fileMode, FileAccess.Write)) {
				int bytesRead;
				byte[] buffer = new byte[1024 * 4];
				// A Read result of 0 marks the end of the input.
				while ((bytesRead = inputStream.Read(buffer, 0, 1024 * 4)) != 0) {
					outputFileStream.Write(buffer, 0, bytesRead);
				}
			}
		}

		/// <summary>
		/// The SecureString is copied into a plain managed string, and its UTF-16 bytes are
		/// protected under the current user's DPAPI key plus entropy, then Base64-encoded.
		/// </summary>
		public static string EncryptString(SecureString input) {
			return Convert.ToBase64String(
				ProtectedData.Protect(
					Encoding.Unicode.GetBytes(ToInsecureString(input)),
					entropy,
					DataProtectionScope.CurrentUser));
		}
		public static SecureString DecryptString(string encryptedData) {
			// Reverses EncryptString(SecureString) and expects the same user and the same entropy.
			try {
				byte[] decryptedData = ProtectedData.Unprotect(
					Convert.FromBase64String(encryptedData),
					entropy,
					DataProtectionScope.CurrentUser);
				return ToSecureString(Encoding.Unicode.GetString(decryptedData));
			}
			catch {
				// Any failure, such as bad Base64, another user or different entropy, yields an
				// empty SecureString, so callers cannot tell a failure from an empty plaintext.
				return new SecureString();
			}
		}
		/// <summary>
		/// Derives keySize/8 key bytes (32 for 256) with PasswordDeriveBytes and encrypts UTF-8
		/// text with Rijndael in CBC mode. The default 128-bit block needs initVector to encode to
		/// 16 ASCII bytes, or CreateEncryptor throws. The optional defaults here must match those
		/// of the passphrase DecryptString.
		/// </summary>
		public static string EncryptString(
            SecureString plainText, 
            string passPhrase, 
            string saltValue = "s@1tValue",
            string hashAlgorithm = "MD5",
            int passwordIterations = 2,
            string initVector = "@1B2c3D4e5F6g7H8",
            int keySize = 256) {
            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Salt is taken as ASCII bytes, so non-ASCII characters become '?' and distinct salts
            // can collide.
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);


            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(ToInsecureString(plainText));

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            using (var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations)) {
                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                byte[] keyBytes = password.GetBytes(keySize / 8);

                // Create uninitialized Rijndael encryption object.
                using (var symmetricKey = new RijndaelManaged()) {

                    // It is reasonable to set encryption mode to Cipher Block Chaining
                    // (CBC). Use default options for other symmetric key parameters.
                    symmetricKey.Mode = CipherMode.CBC;

                    // Generate encryptor from the existing key bytes and initialization 
                    // vector. Key size will be defined based on the number of the key 
                    // bytes.
                    var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

                    // Define memory stream which will be used to hold encrypted data.
                    MemoryStream memoryStream = null;

                    // The try/finally covers only the window before the CryptoStream takes over
                    // the MemoryStream.
                    try {
                        memoryStream = new MemoryStream();

                        // Define cryptographic stream (always use Write mode for encryption).
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
                            // Keeps a reference so the ciphertext can still be read after
                            // ownership has passed to the CryptoStream.
                            var encryptedStream = memoryStream;
                            // Clearing the variable hands disposal to the CryptoStream's using
                            // block, so the finally does not dispose the stream a second time.
                            memoryStream = null;
                            // Start encrypting.
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

                            // Finish encrypting.
                            cryptoStream.FlushFinalBlock();
                        
	                        // Convert our encrypted data from a memory stream into a byte array.
    	                    var cipherTextBytes = encryptedStream.ToArray();

        	                // Convert encrypted data into a base64-encoded string.
                	        var cipherText = Convert.ToBase64String(cipherTextBytes);

                    	    // Return encrypted string.
                        	return cipherText;
                        }
                    }
                    finally {
                        // Non-null only if the CryptoStream constructor threw before taking
                        // ownership.
                        if (memoryStream != null) {
                            memoryStream.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the passphrase EncryptString; every argument must equal the one used to
        /// encrypt, or the output is wrong or Read throws a CryptographicException, which this
        /// method does not catch.
        /// </summary>
        public static SecureString DecryptString(
            string cipherText, 
            string passPhrase,
            string saltValue = "s@1tValue",
            string hashAlgorithm = "MD5",
            int passwordIterations = 2,
            string initVector = "@1B2c3D4e5F6g7H8",
            int keySize = 256) {

            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Salt is encoded as ASCII, the same way as in EncryptString.
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be
            // derived. This password will be generated from the specified
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            byte[] keyBytes;
            // The derived key is copied out and the deriver is disposed before decryption starts.
            using (var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations)) {
                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                keyBytes = password.GetBytes(keySize / 8);
            }

            // Create uninitialized Rijndael encryption object.
            using (var symmetricKey = new RijndaelManaged()) {
                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.
                symmetricKey.Mode = CipherMode.CBC;

                // Generate decryptor from the existing key bytes and initialization
                // vector. Key size will be defined based on the number of the key
                // bytes.
                var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
                
                // Tracks the MemoryStream only until the CryptoStream owns it, mirroring
                // EncryptString.
                MemoryStream memoryStream = null;

                try {
                    // Define memory stream which will be used to hold encrypted data.
                    memoryStream = new MemoryStream(cipherTextBytes);

                    // Define cryptographic stream (always use Read mode for encryption).
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
                        // From here the CryptoStream disposes the MemoryStream, so the finally
                        // leaves it alone.
                        memoryStream = null;
                        // Since at this point we don't know what the size of decrypted data
                        // will be, allocate the buffer long enough to hold ciphertext;
                        // plaintext is never longer than ciphertext.
                        byte[] plainTextBytes = new byte[cipherTextBytes.Length];

                        // Start decrypting.
                        int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                        // Convert decrypted data into a string. 
                        // Let us assume that the original plaintext string was UTF8-encoded.
                        return ToSecureString(Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount));
                    }
                }
                finally {
                    // Non-null only when the CryptoStream constructor failed.
                    if (memoryStream != null) {
                        memoryStream.Dispose();
                    }

                }
            }
        }

		public static SecureString ToSecureString(string input) {
			var secure = new SecureString();
			// A null input throws at the foreach.
			foreach (char c in input) {
				secure.AppendChar(c);
			}
			// Read-only from here on, so later AppendChar calls on the returned value throw.
			secure.MakeReadOnly();
			return secure;
		}
		public static string ToInsecureString(SecureString input) {
			string returnValue = string.Empty;
			// Copies the secure contents into an unmanaged BSTR and then into a managed string,
			// which stays in memory as ordinary text.
			IntPtr ptr = Marshal.SecureStringToBSTR(input);
			try {
				returnValue = Marshal.PtrToStringBSTR(ptr);
			}
			finally {
				// The BSTR is zeroed and freed even if the copy throws.
				Marshal.ZeroFreeBSTR(ptr);
			}
			return returnValue;
		}

		/// <summary>
		/// Formats the value of the specified objects using the specified culture-specific format information.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static string FormatString(string format, params object[] args) {
			// Invariant culture, so numbers and dates format the same on every machine.
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}


        #region [Hash]

        /// <summary>
        /// Mixes a string into a running hash: start with a seed, call the Hash overloads in a
        /// fixed order, then pass the value to Avalanche.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe static void Hash(ref uint hash, string str) {
            fixed (char* chars = str)
            {
                var data = (byte*)chars;

                // Each char is two bytes, so the string's UTF-16 code units go in raw, in machine
                // byte order.
                AddToHash(data, str.Length * 2, ref hash);
            }
        }

        [CLSCompliant(false)]
        public unsafe static int Avalanche(uint hash) {
            // Final mixing so the last bytes added also affect the high bits.
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            // Reinterprets the uint bits as an int without a range check, so 0xFFFFFFFF becomes
            // -1.
            return *(int*)&hash;
        }


        [CLSCompliant(false)]
        public unsafe static void Hash(ref uint hash, int data) {
            // The int's four bytes are taken in machine byte order, so the hash depends on
            // endianness.
            var bytes = (byte*)&data;

            AddToHash(bytes, 4, ref hash);
        }

        [CLSCompliant(false)]
        public unsafe static void Hash(ref uint hash, long data) {
            // The same as the int overload, with eight bytes.
            var bytes = (byte*)&data;

            AddToHash(bytes, 8, ref hash);
        }

        /// <summary>
        /// Per byte: add it, add the value shifted left 10, then XOR with the value shifted right
        /// 6. The uint arithmetic wraps modulo 2^32 in an unchecked context.
        /// </summary>
        private unsafe static void AddToHash(byte* data, int length, ref uint hash) {
            for (int i = 0; i < length; i++)
            {
                hash += data[i];
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
        }

        #endregion
	}
}
