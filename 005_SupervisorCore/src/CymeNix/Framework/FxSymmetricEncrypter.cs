using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CymeNix.Framework
{
	/// <summary>
	/// Cifrado simétrico de texto para enviarlo a otro sitio (la información de Supervisor que se sube al servidor de
	/// información): AES-256 en modo CBC con una clave derivada de la frase de paso del programa. El resultado es Base64
	/// del vector de inicialización (16 bytes) seguido del texto cifrado (UTF-8); quien lo recibe lo descifra con la misma clave.
	/// </summary>
	public sealed class FxSymmetricEncrypter
	{
		private const string passPhrase = "CymeNix.Supervisor.Information";
		private static readonly byte[] salt = Encoding.ASCII.GetBytes("SpvInformation");

		private FxSymmetricEncrypter()
		{
		}

		/// <summary>
		/// Cifra un texto.
		/// </summary>
		public static string Encrypt(string text)
		{
			if (text == null)
				return null;

			using (Aes aes = CreateAes())
			{
				// A fresh random IV is made for every call, so the same text gives a different
				// result each time. The receiver reads it back from the first 16 bytes.
				aes.GenerateIV();
				using (MemoryStream output = new MemoryStream())
				{
					// The IV goes into the stream before the CryptoStream is attached, so it stays
					// unencrypted at the head of the output.
					output.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] plain = Encoding.UTF8.GetBytes(text);
						crypto.Write(plain, 0, plain.Length);
						// The final padded block is written only here. The result is read after
						// this call, so it is complete.
						crypto.FlushFinalBlock();
						return Convert.ToBase64String(output.ToArray());
					}
				}
			}
		}

		private static Aes CreateAes()
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
			{
				// Thirty-two bytes of PBKDF2 output give a 256-bit key.
				aes.Key = key.GetBytes(32);
			}
			return aes;
		}
	}
}
