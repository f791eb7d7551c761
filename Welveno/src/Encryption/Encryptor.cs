using System;
using System.Security.Cryptography;

namespace Encryption
{
	/// <summary>
	/// Encrypts data in CBC mode with the chosen algorithm, the given key and the IV set before.
	/// </summary>
	public class Encryptor
	{
		private EncryptionAlgorithm algorithm;
		private byte[] initVec;

		public Encryptor(EncryptionAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		public byte[] IV
		{
			get { return initVec; }
			set { initVec = value; }
		}

		public byte[] Encrypt(byte[] data, byte[] key)
		{
			using (SymmetricAlgorithm cipher = Cipher.create(algorithm))
			{
				return Cipher.transform(cipher.CreateEncryptor(key, initVec), data);
			}
		}
	}
}
