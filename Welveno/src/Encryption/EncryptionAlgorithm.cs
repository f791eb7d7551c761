using System;
using System.IO;
using System.Security.Cryptography;

namespace Encryption
{
	/// <summary>
	/// The symmetric algorithms that Encryptor and Decryptor can use.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		Rc2
	}

	/// <summary>
	/// What Encryptor and Decryptor share: the algorithm in CBC mode, and running a transform.
	/// </summary>
	internal class Cipher
	{
		public static SymmetricAlgorithm create(EncryptionAlgorithm algorithm)
		{
			SymmetricAlgorithm cipher = RC2.Create();
			cipher.Mode = CipherMode.CBC;
			return cipher;
		}

		public static byte[] transform(ICryptoTransform transform, byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (CryptoStream stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
				{
					stream.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}
	}
}
