/*
 * Turns a serializable value into bytes by binary-serializing it through a TripleDES encrypting
 * stream, and Decrypt reverses this. Both directions use the same static key and IV.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace CymeNix.Framework
{
	/// <summary>
	/// Cifra y descifra valores serializables (las propiedades con [FxProperty(Encrypted = true)]).
	/// </summary>
	public class FxEncrypter : IDisposable
	{
		private static readonly byte[] key = new byte[] { 0x72, 0x71, 0x0d, 0x36, 0x22, 0x51, 0x46, 0x63, 0x1D, 0x14, 0x17, 0x35, 0x66, 0x7E, 0x23, 0x69, 0x17, 0x33, 0x16, 0x5f, 0x31, 0x00, 0x72, 0x2B };
		private static readonly byte[] iv = new byte[] { 0x53, 0x75, 0x70, 0x65, 0x72, 0x76, 0x69, 0x73 };

		private TripleDES algorithm = TripleDES.Create();

		public byte[] Encrypt(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (CryptoStream crypto = new CryptoStream(stream, this.algorithm.CreateEncryptor(key, iv), CryptoStreamMode.Write))
				{
					new BinaryFormatter().Serialize(crypto, value);
				}
				// Read only after the inner using has closed the CryptoStream, because closing it
				// writes the final padded block. ToArray still works after the MemoryStream is
				// closed.
				return stream.ToArray();
			}
		}

		public object Decrypt(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			using (CryptoStream crypto = new CryptoStream(stream, this.algorithm.CreateDecryptor(key, iv), CryptoStreamMode.Read))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// Deserializing any type outside the binder's allowed set throws
				// SerializationException.
				formatter.Binder = new FxSerializationBinder();
				return formatter.Deserialize(crypto);
			}
		}

		public void Dispose()
		{
			if (this.algorithm != null)
			{
				this.algorithm.Clear();
				// After Dispose, Encrypt and Decrypt fail because the algorithm is null.
				this.algorithm = null;
			}
		}
	}
}
