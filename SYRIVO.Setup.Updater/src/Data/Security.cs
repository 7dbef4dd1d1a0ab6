/*
 * Collects the updater's static cryptographic helpers. It looks up and installs certificates in
 * the machine's trusted root store and encrypts strings with keys derived every time from the same
 * salt inputs. Files are encrypted with a random AES key that is wrapped with RSA and stored in a
 * length-prefixed header. It also signs and verifies XML with enveloped signatures, checks
 * Authenticode signatures on files and hashes files with SHA-1. EncryptString and DecryptString
 * must be used as a pair, as must EncryptFile and DecryptFile, because each reads exactly the key
 * or layout its partner produces.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using SYRIVO.Helper.Common;
using System.Text;
using System.Security.Cryptography.Pkcs;
using System.Diagnostics;
using System.Security.AccessControl;
using SYRIVO.Setup.Helper;
using SYRIVO.Setup.Helper.Signing;

namespace SYRIVO.Setup.Updater.Data
{
	public static class Security
	{
		// Define a salt for each algorithm
		private static readonly string salt = "SALT_PLACEHOLDER";
		/// <summary>
		/// salt and saltBytes together feed Rfc2898DeriveBytes in both createEncryptor and
		/// getAlgorithm. Changing either one changes every derived key, and strings encrypted
		/// before the change can no longer be decrypted.
		/// </summary>
		private static readonly byte[] saltBytes = Encoding.Unicode.GetBytes("SALT_BYTES_PLACEHOLDER");
		/// <summary>
		/// Used only by the root certificate lookup, which matches it against certificate
		/// thumbprints.
		/// </summary>
		private static readonly string RENVAREXRootCertificateThumbprint = "ROOT_CA_THUMBPRINT";

		/// <summary>
		/// Builds a Rijndael instance whose key and IV come from the PBKDF2 stream over salt and
		/// saltBytes with 10 iterations. Because the inputs are fixed, every call yields the same
		/// key and IV, identical to the default branch of getAlgorithm. The caller owns the
		/// returned object and must dispose it.
		/// </summary>
		public static Rijndael createEncryptor()
		{
			Rfc2898DeriveBytes pdb;
			Rijndael alg;

			pdb = new Rfc2898DeriveBytes(salt, saltBytes, 10);

			// Create a new key for use with the Rijndael method. 
			alg = Rijndael.Create();
			// GetBytes continues the same output stream, so the key takes bytes 0–31 and the IV
			// takes bytes 32–47; swapping these two lines would change both values.
			alg.Key = pdb.GetBytes(32);
			alg.IV = pdb.GetBytes(16);

			// NOTE: SolutionBT is expecting there no any padding.
			alg.Padding = PaddingMode.Zeros;

			return alg;
		}

		/// <summary>
		/// Selects a branch in getAlgorithm; Rijndael has no case of its own and goes to the
		/// default branch, as does any undefined value.
		/// </summary>
		public enum CryptoMode
		{
			AES = 1,
			TRIPLEDES = 2,
			Rijndael = 3
		}

		#region Cert Handling

        /// <summary>
        /// Gets the certificate from store.
        /// </summary>
        /// <param name="certSearchText">The cert search text.</param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificateFromStore(string certSearchText)
        {
            // Searches the LocalMachine store by subject distinguished name and uses the current
            // time as the validity date.
            return GetCertificateFromStore(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, certSearchText, X509FindType.FindBySubjectDistinguishedName);
        }

		/// <summary>
		/// Gets the cert from store.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="certSearchText">The cert search text.</param>
		/// <param name="findType">The find type.</param>
		/// <returns></returns>
		public static X509Certificate2 GetCertificateFromStore(StoreLocation location, string certSearchText, X509FindType findType)
		{
            return GetCertificateFromStore(location, certSearchText, findType, DateTime.Now);
		}

        /// <summary>
        /// Gets the cert from store.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="certSearchText">The cert search text.</param>
        /// <param name="findType">The find type.</param>
        /// <param name="validationDate">date which will be checked to be in certificate lifetime</param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificateFromStore(StoreLocation location, string certSearchText, X509FindType findType, DateTime validationDate)
        {
            // getStoreName fixes the store to Root, so only certificates installed as trusted
            // roots are found.
            X509Store store = new X509Store(getStoreName(), location);

            try
            {
                store.Open(OpenFlags.ReadOnly);
                // Time filtering comes first: a certificate outside its validity period at
                // validationDate is dropped before the search text is matched. validOnly is false,
                // so no chain building or revocation check happens here.
                X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByTimeValid, validationDate, false);
                X509Certificate2Collection foundCerts = certs.Find(findType, certSearchText, false);

                // When several certificates match, the first in store order is returned; when none
                // match, the result is null, which callers must handle.
                if (foundCerts.Count == 0)
                {
                    return null;
                }

                return foundCerts[0];
            }
            finally
            {
                // Close runs on both return paths and also when Open or Find throws.
                store.Close();
            }
        }

        /// <summary>
        /// Gets the cert of SYRIVO from store.
        /// </summary>
        /// <param name="validationDate">date which will be checked to be in certificate lifetime</param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificateOfBtFromStore(DateTime validationDate)
        {
            // Performs the same subject lookup as the parameterless overload, but checks validity
            // at a moment the caller chooses instead of now.
            return GetCertificateFromStore(StoreLocation.LocalMachine, "CN=Example Vendor Root CA", X509FindType.FindBySubjectDistinguishedName, validationDate);
        }

        /// <summary>
        /// Gets the cert of SYRIVO from store.
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetCertificateOfBtFromStore()
        {
            return GetCertificateFromStore("CN=Example Vendor Root CA");
        }

		/// <summary>
		/// Gets the cert of RENVAREX from store.
		/// </summary>
		/// <returns></returns>
		public static X509Certificate2 GetCertificateOfRenvarexFromStore()
		{
			return GetCertificateFromStore("CN=Example Partner Root CA");
		}

		/// <summary>
		/// Gets the root certificate from store.
		/// </summary>
		/// <returns></returns>
		public static X509Certificate2 GetCertificateOfThwateRootFromStore()
		{			
			string certificateThumbprint = RENVAREXRootCertificateThumbprint;
			// Looks in the CurrentUser root store first and falls back to LocalMachine only when
			// that search returns null; both searches match by thumbprint at the current time.
			return GetCertificateFromStore(StoreLocation.CurrentUser, certificateThumbprint, X509FindType.FindByThumbprint) ?? GetCertificateFromStore(StoreLocation.LocalMachine, certificateThumbprint, X509FindType.FindByThumbprint);
		}

		/// <summary>
		/// Gets the name of the cert store.
		/// </summary>
		/// <returns></returns>
		private static StoreName getStoreName()
		{
			// Every lookup and SaveCertificateToStore use this, so changing it moves all of them
			// to another store at once.
			return StoreName.Root;
		}

		/// <summary>
		/// Saves the certificate to store.
		/// </summary>
		/// <param name="certPath">The cert path.</param>
		public static void SaveCertificateToStore(string certPath)
		{
			// The extension check is case-insensitive: root.CER and root.crt pass, while a .pem
			// file is rejected before any file is opened.
			if ((Path.GetExtension(certPath).ToUpperInvariant() != ".CRT") && (Path.GetExtension(certPath).ToUpperInvariant() != ".CER"))
			{
				throw new ArgumentException("Cert.Extension.Invalid", "certPath");
			}

			X509Certificate2 cert = null;
			X509Store store = null;
			try
			{
				// Loading throws for a missing or unreadable file; the catch logs and rethrows, so
				// the second try block is never reached with a null store.
				cert = new X509Certificate2(certPath, String.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet)
;
                store = new X509Store(getStoreName(), StoreLocation.LocalMachine);
            }
			catch (Exception ex)
			{
				Trace.TraceError("Saving the certificate failed: {0}", ex.Message);
				throw;
			}
			
			try
			{
				// Writing to the LocalMachine root store needs administrative rights; a refusal
				// surfaces as a CryptographicException, which is logged and rethrown.
				store.Open(OpenFlags.ReadWrite);
				store.Add(cert);
				Trace.TraceInformation("Certificate {0} saved to store {1}.", certPath, store.Name);
			}
			catch (CryptographicException ex)
			{
				Trace.TraceError("Saving the certificate failed: {0}", ex.Message);
				throw;
			}
			finally
			{
				store.Close();
			}
		}

		#endregion

		#region String Handling

		/// <summary>
		/// Encrypts the string.
		/// </summary>
		/// <param name="inString">In string.</param>
		/// <returns>Encrypted string in base64</returns>
		public static string EncryptString(string inString)
		{
			// A null argument throws at once. Every later failure is only traced and returns an
			// empty string, so callers cannot tell a failed encryption from an empty result.
			if (inString == null)
			{
				throw new ArgumentNullException("inString");
			}

			string outString = string.Empty;
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					// Key and IV come from the AES branch of getAlgorithm, which DecryptString
					// also requests, so both sides derive the same values.
					SymmetricAlgorithm algorithm = getAlgorithm(CryptoMode.AES);
					CryptoStream encStream = new CryptoStream(ms, algorithm.CreateEncryptor(algorithm.Key, algorithm.IV), CryptoStreamMode.Write);

					// Uses UTF-8 without a byte-order mark, so only the text bytes are encrypted;
					// the StreamReader in DecryptString reads them back as UTF-8 by default.
					byte[] bytesIn = new UTF8Encoding(false).GetBytes(inString);
					encStream.Write(bytesIn, 0, bytesIn.Length);
					// FlushFinalBlock writes the last block, filled with zero bytes; without it
					// the final partial block would be missing from ms. For example, 5 bytes of
					// text produce 16 bytes of ciphertext, which becomes a 24-character Base64
					// string.
					encStream.FlushFinalBlock();
					encStream = null;

					//Convert encrypted string to Base64 string and return
					byte[] bytesOut = ms.ToArray();
					outString = Convert.ToBase64String(bytesOut);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Encrypting the string failed: {0}", ex.Message);
			}
			return outString;
		}

		/// <summary>
		/// Decrypts the string.
		/// </summary>
		/// <param name="inString">In string.</param>
		/// <returns>Decrypted string</returns>
		public static string DecryptString(string inString)
		{
			// A null argument throws. Invalid Base64, a wrong length or any decryption error is
			// traced together with the input and yields an empty string.
			if (inString == null)
			{
				throw new ArgumentNullException("instring");
			}

			string outString = string.Empty;
			try
			{
				//Convert base64 string to byte array
				byte[] inputBytes = Convert.FromBase64String(inString);
				using (SymmetricAlgorithm algorithm = getAlgorithm(CryptoMode.AES))
				{
					using (MemoryStream ms = new MemoryStream(inputBytes))
					{
						CryptoStream decStream = new CryptoStream(ms, algorithm.CreateDecryptor(algorithm.Key, algorithm.IV), CryptoStreamMode.Read);

						//Read decrypted data out of crypto stream
						StreamReader streamReader = new StreamReader(decStream);
						// ReadToEnd decodes the decrypted bytes as text; the zero bytes added as
						// padding come out as NUL characters, which the next line removes.
						outString = streamReader.ReadToEnd();
						// NOTE: SolutionBT is expecting there no any padding.
						outString = outString.Replace("\0", string.Empty);

						decStream = null;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Decrypting the string {0} failed: {1}", inString, ex.Message);
			}
			return outString;
		}

		/// <summary>
		/// Gets the algorithm.
		/// </summary>
		/// <param name="Algorithm">The algorithm.</param>
		/// <returns></returns>
		private static SymmetricAlgorithm getAlgorithm(CryptoMode Algorithm)
		{
			// A new PBKDF2 generator is created on each call, so every branch starts from the
			// first byte of the stream and a given mode always gets the same key and IV. Within
			// this class only AES is requested, and the caller owns the returned algorithm.
			SymmetricAlgorithm alg;

			using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(salt, saltBytes, 10))
			{
				switch (Algorithm)
				{
					case CryptoMode.TRIPLEDES:
						// TripleDES gets a 16-byte key from bytes 0–15 and an 8-byte IV from bytes
						// 16–23, and keeps the type's default padding.
						TripleDES alg1 = TripleDES.Create();
						alg1.Key = pdb.GetBytes(16);
						alg1.IV = pdb.GetBytes(8);
						return alg1;

					case CryptoMode.AES:
						// Object initializers assign in the order written, so the IV takes bytes
						// 0–15 and the key takes bytes 16–31, giving a 128-bit AES key. Reordering
						// the two lines would swap them and make existing encrypted strings
						// undecryptable.
						alg = new AesManaged
						{
							IV = pdb.GetBytes(16),
							Key = pdb.GetBytes(16),
							//NOTE: With-out Zeros, decrypting the string not working
							Padding = PaddingMode.Zeros
						};

						// break leaves the using block, which disposes the generator, before alg
						// is returned below; the other branches return directly and dispose it the
						// same way.
						break;

					default:
						// Mode 3 and any other value arrive here: a 32-byte key from bytes 0–31
						// and a 16-byte IV from bytes 32–47, the same derivation as
						// createEncryptor.
						RijndaelManaged alg2 = new RijndaelManaged();
						alg2.Key = pdb.GetBytes(32);
						alg2.IV = pdb.GetBytes(16);
						// NOTE: SolutionBT is expecting there no any padding.
						alg2.Padding = PaddingMode.Zeros;
						return alg2;
				}
			}

			return alg;
		}

		#endregion

		#region File Encrypting

		/// <summary>
		/// Encrypts the file.
		/// </summary>
		/// <param name="inFile">In file.</param>
		/// <param name="rsaPublicKey">The RSA public key.</param>
		public static void EncryptFile(string inFile, RSACryptoServiceProvider rsaPublicKey)
		{
			// Encrypts the content of inFile with a fresh random AES-256 key and IV and writes it
			// next to the input with the .enc extension, overwriting any existing file; for
			// example, C:\Temp\setup.msi becomes C:\Temp\setup.enc. Only the holder of the RSA
			// private key that matches rsaPublicKey can recover the AES key, through DecryptFile.
			using (AesManaged aes = new AesManaged())
			{
				// KeySize 256 makes the generated key 32 bytes long. The key and IV are created on
				// first use and stay the same for both the encryptor and the key exchange below.
				aes.KeySize = 256;
				aes.BlockSize = 128;
				aes.Mode = CipherMode.CBC;
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
#region Exchange Key Encryption

					RSAPKCS1KeyExchangeFormatter keyFormatter = new RSAPKCS1KeyExchangeFormatter(rsaPublicKey);
					// Wraps the AES key with RSA PKCS#1 v1.5 padding, which DecryptFile undoes
					// with Decrypt(..., false). The wrapped key is as long as the RSA modulus, for
					// example 256 bytes for a 2048-bit key.
					byte[] keyEncrypted = keyFormatter.CreateKeyExchange(aes.Key, aes.GetType());

#endregion

#region Lenght Calculation

					byte[] LenK = new byte[4];
					byte[] LenIV = new byte[4];

					int lKey = keyEncrypted.Length;
					// BitConverter writes in the machine's byte order, and DecryptFile also reads
					// with BitConverter, so both sides must use the same order.
					LenK = BitConverter.GetBytes(lKey);
					int lIV = aes.IV.Length;
					LenIV = BitConverter.GetBytes(lIV);

#endregion

#region Write Data

					int startFileName = inFile.LastIndexOf("\\") + 1;
					// Keeps the directory and base name and replaces the extension with .enc; only
					// the part after the last backslash is passed to GetFileNameWithoutExtension.
					string outFile = Path.GetDirectoryName(inFile) + "\\" + Path.GetFileNameWithoutExtension(inFile.Substring(startFileName)) + ".enc";
					string subDir = Path.GetDirectoryName(inFile) + "\\";

					Directory.CreateDirectory(subDir);
					using (FileStream outputFile = new FileStream(outFile, FileMode.Create))
					{
						// The header is a 4-byte key length, a 4-byte IV length, the wrapped key
						// and then the IV. With a 2048-bit RSA key that is 4 + 4 + 256 + 16 bytes,
						// so the ciphertext starts at byte 280.
						outputFile.Write(LenK, 0, 4);
						outputFile.Write(LenIV, 0, 4);
						outputFile.Write(keyEncrypted, 0, lKey);
						outputFile.Write(aes.IV, 0, lIV);
#endregion

						#region Encrypted Data Write

						CryptoStream csInputFile = new CryptoStream(outputFile, encryptor, CryptoStreamMode.Write);

						// Reads 16 bytes at a time; the loop ends after a read that returns 0,
						// whose zero-length write changes nothing.
						int bufferSize = aes.BlockSize / 8;
						byte[] bytes = new byte[bufferSize];
						int count = 0;
						using (FileStream inputFile = new FileStream(inFile, FileMode.Open))
						{
							do
							{
								count = inputFile.Read(bytes, 0, bufferSize);
								csInputFile.Write(bytes, 0, count);
							}
							while (count > 0);
							// Writes the last block with the default PKCS7 padding of AesManaged,
							// so the ciphertext length is the next multiple of 16 above the
							// plaintext length: 100 bytes become 112, and a 96-byte file also
							// becomes 112.
							csInputFile.FlushFinalBlock();
						}
						csInputFile = null;

						#endregion
					}
				}
			}
		}

#endregion

		#region File Decrypting

		/// <summary>
		/// Decrypts the file.
		/// </summary>
		/// <param name="inFile">In file.</param>
		/// <param name="rsaPrivateKey">The RSA private key.</param>
		public static void DecryptFile(string inFile, RSACryptoServiceProvider rsaPrivateKey)
		{
			// Reverses EncryptFile: it reads the length-prefixed header and unwraps the AES key
			// with the RSA private key. It then writes the plaintext next to inFile with the
			// extension changed to .msi, so C:\Temp\setup.enc becomes C:\Temp\setup.msi, replacing
			// any existing file of that name.
			using (AesManaged aes = new AesManaged())
			{
				aes.KeySize = 256;
				aes.BlockSize = 128;
				aes.Mode = CipherMode.CBC;

				int keyExchangeLengthSize = 4;
                int keyExchangeLengthSize2 = 4;

				byte[] encKeyExLengthSize = new byte[keyExchangeLengthSize];
				byte[] encKeyExLengthSize2 = new byte[keyExchangeLengthSize2];

                int keyEncryptedLength;
				byte[] keyEncrypted;
				byte[] IV;

				string subDir = Path.GetDirectoryName(inFile);

				string OutFile = Path.ChangeExtension(inFile, ".msi");
				using (FileStream inputFile = new FileStream(inFile, FileMode.Open))
				{
					inputFile.Seek(0, SeekOrigin.Begin);
					
					inputFile.Seek(0, SeekOrigin.Begin);
					inputFile.Read(encKeyExLengthSize, 0, 3);
					inputFile.Seek(4, SeekOrigin.Begin);
					inputFile.Read(encKeyExLengthSize2, 0, 3);
					int keyExchangeSize = BitConverter.ToInt32(encKeyExLengthSize, 0);
					int ivSize = BitConverter.ToInt32(encKeyExLengthSize2, 0);
					// startC is where the ciphertext begins, matching the header EncryptFile
					// writes: with a 256-byte wrapped key and a 16-byte IV it is 8 + 256 + 16 =
					// 280.
					int startC = 4 + 4 + keyExchangeSize + ivSize;
					keyEncryptedLength = keyExchangeSize;
					int ivLength = ivSize;
					keyEncrypted = new byte[keyEncryptedLength];
					IV = new byte[ivLength];
					inputFile.Seek(8, SeekOrigin.Begin);
					inputFile.Read(keyEncrypted, 0, keyEncryptedLength);
					inputFile.Seek(8 + keyEncryptedLength, SeekOrigin.Begin);
					inputFile.Read(IV, 0, ivLength);
					Directory.CreateDirectory(subDir);

					// false selects PKCS#1 v1.5 padding, the counterpart of
					// RSAPKCS1KeyExchangeFormatter. The wrong private key or a damaged header
					// throws a CryptographicException here, before the output file is created.
					byte[] Key = rsaPrivateKey.Decrypt(keyEncrypted, false);
					using (ICryptoTransform transform = aes.CreateDecryptor(Key, IV))
					{
						using (FileStream outputFile = new FileStream(OutFile, FileMode.Create))
						{
							int count = 0;

							int bufferSize1 = aes.BlockSize / 8;
							byte[] bytes1 = new byte[bufferSize1];

							inputFile.Seek(startC, SeekOrigin.Begin);
							// The decryptor writes through to outputFile. FlushFinalBlock removes
							// the PKCS7 padding and throws a CryptographicException when the
							// padding is invalid, as a wrong key or truncated ciphertext normally
							// causes; whatever was already written stays behind in the output
							// file.
							CryptoStream csInputFile = new CryptoStream(outputFile, transform, CryptoStreamMode.Write);

							do
							{
								count = inputFile.Read(bytes1, 0, bufferSize1);
								csInputFile.Write(bytes1, 0, count);
							} while (count > 0);

							csInputFile.FlushFinalBlock();
							csInputFile = null;
						}
					}
				}
			}
		}

#endregion

#region Xml Sign/Verify


		/// <summary>
		/// Signs the XML.
		/// </summary>
		/// <param name="xmlDoc">The XML doc.</param>
		/// <param name="Key">The key.</param>
		public static void SignXml(XmlDocument xmlDoc, RSA Key)
		{
			// Check arguments.
			if (xmlDoc == null)
			{
				throw new ArgumentNullException("xmlDoc");
			}
			if (Key == null)
			{
				throw new ArgumentNullException("Key");
			}

			// Create a SignedXml object.
			SignedXml signedXml = new SignedXml(xmlDoc);

			// Add the key to the SignedXml document.
			signedXml.SigningKey = Key;

			// Create a reference to be signed.
			Reference reference = new Reference();
			reference.Uri = "";

			// Add an enveloped transformation to the reference.
			XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
			// The enveloped transform excludes the Signature element itself from the digest, which
			// is why the signature can be appended inside the document it signs. Key must hold an
			// RSA private key for ComputeSignature to succeed.
			reference.AddTransform(env);

			// Add the reference to the SignedXml object.
			signedXml.AddReference(reference);

			// Compute the signature.
			signedXml.ComputeSignature();

			// Get the XML representation of the signature and save
			// it to an XmlElement object.
			XmlElement xmlDigitalSignature = signedXml.GetXml();

			// Append the element to the XML document.
			XmlNode nodeToSign = xmlDoc.DocumentElement;
			// ImportNode is needed because the element from GetXml belongs to a different owner
			// document; the signature becomes the last child of the root element. No KeyInfo is
			// added, so a verifier must already have the public key, as VerifyXml expects.
			nodeToSign.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
		}

		/// <summary>
		/// Verifies the XML.
		/// </summary>
		/// <param name="doc">The doc.</param>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public static bool VerifyXml(XmlDocument doc, RSA key)
		{
			// Check arguments.
			if (doc == null)
			{
				throw new ArgumentNullException("doc");
			}
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			// Create a new SignedXml object and pass it
			// the XML document class.
			SignedXml signedXml = new SignedXml(doc);

			// Find the "Signature" node and create a new
			// XmlNodeList object.
			XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

			// Throw an exception if no signature was found.
			if (nodeList.Count <= 0)
			{
				// Zero or several Signature elements, matched by tag name anywhere in the
				// document, throw instead of returning false; only a document with exactly one
				// signature reaches CheckSignature, which verifies against the given key.
				throw new CryptographicException("Verification failed: No Signature was found in the document.");
			}

			// This example only supports one signature for
			// the entire XML document.  Throw an exception 
			// if more than one signature was found.
			if (nodeList.Count >= 2)
			{
				throw new CryptographicException("Verification failed: More that one signature was found for the document.");
			}

			// Load the first <signature> node.  
			signedXml.LoadXml((XmlElement)nodeList[0]);

			// Check the signature and return the result.
			return signedXml.CheckSignature(key);
		}

#endregion

#region StringNumbericHandling
		/// <summary>
		/// Hashes the numeric string.
		/// </summary>
		/// <param name="stringToBeHashed">The string to be hashed.</param>
		/// <returns></returns>
		public static string HashNumericString(string stringToBeHashed)
		{
			// Maps each digit to the letter at the same offset from A, so 2904 becomes CJAE; the
			// result has the same length as the input. An empty string returns an empty string,
			// and a null argument throws a NullReferenceException from the foreach.
			StringBuilder caption = new StringBuilder();

			foreach (char character in stringToBeHashed)
			{
				if (!Char.IsNumber(character))
				{
					// Any character that is not numeric aborts the whole call, so no partial
					// result is ever returned.
					throw new ArgumentException(@"The string has to contain only numbers!", "stringToBeHashed");
				}

				//this is an ASCII-trick to have a character in 'A...J' instead of a number '0..9' -> they are consecutive
				char achar = (char)((int)'A' + int.Parse(new string(character, 1)));
				caption.Append(achar);
			}
			return caption.ToString();
		}
#endregion

		#region ValidateCerts


		#region Dotnet
		/// <summary>
		/// Gets the certificate from file.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns></returns>
		public static X509Certificate2 GetCertificateFromFile(string filePath)
		{
			// CreateFromSignedFile reads the Authenticode signer certificate embedded in the file
			// and throws for an unsigned file; it does not check whether the signature itself is
			// valid.
			return new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
		}

		/// <summary>
		/// Determines whether file is signed by RENVAREX and its signature verifies.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns>
		/// 	<c>true</c> if [is signed by RENVAREX] [the specified file path]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSignedByRenvarex(string filePath)
		{
			try
			{
				X509Certificate2 certificate = GetCertificateFromFile(filePath);
				// Both conditions must hold: the signer's thumbprint must equal the expected value
				// exactly, compared as an ordinal string, and IsTrusted must accept the file.
				// IsTrusted runs only when the thumbprint matches, and any exception, such as for
				// an unsigned or missing file, gives false.
				return certificate.Thumbprint == "SIGNING_CERTIFICATE_THUMBPRINT" && IsTrusted(filePath);
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region Win32
		/// <summary>
		/// Determines whether the specified file path is trusted.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns>
		/// 	<c>true</c> if the specified file path is trusted; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTrusted(string filePath)
		{
			try
			{
				// A failure of the check is traced and reported as false, so callers get one
				// answer for both an untrusted file and a check that could not run.
				return AuthenticodeUtil.IsTrusted(filePath);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to verify signature information:\r\n{0}", ex.Message);
				return false;
			}
		}

		#endregion
		#endregion

		#region File Hash

		/// <summary>
		/// Berechnet den SHA1-Hash einer Datei.
		/// </summary>
		/// <param name="filePath">Pfad der Datei.</param>
		/// <returns></returns>
		public static byte[] HashFile(string filePath)
		{
			// Returns the 20-byte SHA-1 digest of the file's contents, read with read-only access.
			// Unlike the catch-all methods above, a missing or locked file throws to the caller.
			byte[] fileHash = null;
            using (HashAlgorithm algorithm = new SHA1CryptoServiceProvider())
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    fileHash = algorithm.ComputeHash(fs);
                }
            }
            return fileHash;
		}

		/// <summary>
		/// Vergleicht 2 byte-Arrays.
		/// </summary>
		/// <param name="hash1">Erstes byte-Array.</param>
		/// <param name="hash2">Zweites byte-Array</param>
		/// <returns></returns>
		public static bool IsSameHash(byte[] hash1, byte[] hash2)
		{
			return hash1.IsEqualTo(hash2);
		}

		#endregion
	}

}
