using System;
using System.Security.Cryptography;

namespace Encryption
{
	/// <summary>
	/// Decrypts what Encryptor wrote, given the same algorithm, key and IV.
	/// </summary>
	public class Decryptor
	{
		private EncryptionAlgorithm algorithm;
		private byte[] initVec;

		public Decryptor(EncryptionAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		public byte[] IV
		{
			get { return initVec; }
			set { initVec = value; }
		}

		public byte[] Decrypt(byte[] data, byte[] key)
		{
			using (SymmetricAlgorithm cipher = Cipher.create(algorithm))
			{
				return Cipher.transform(cipher.CreateDecryptor(key, initVec), data);
			}
		}
	}
}
