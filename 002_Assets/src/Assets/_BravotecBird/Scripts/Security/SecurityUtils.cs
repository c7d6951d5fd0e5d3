/*
 * Reads an RSA public key out of DER bytes by matching each expected byte and skipping lengths,
 * and encrypts or decrypts byte arrays with Rijndael. AES_Encrypt and AES_Decrypt fetch key and IV
 * on every call, so data round-trips only while GetAESKey and GetAESIV return the same bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class SecurityUtils
{
	// Parses a DER encoded X.509 SubjectPublicKeyInfo RSA public key and
	// returns a System.Security.Cryptography.RSACryptoServiceProvider
	// initialized with it, or null if the key cannot be read.
	public static RSACryptoServiceProvider DecodeX509PublicKey(byte[] x509key)
	{
		byte[] seqOID = { 0x30,0x0D,0x06,0x09,0x2A,0x86,0x48,0x86,0xF7,0x0D,0x01,0x01,0x01,0x05,0x00 };
		byte[] seq = new byte[15];
		MemoryStream mem = new MemoryStream(x509key);
		BinaryReader binr = new BinaryReader(mem);
		byte bt = 0;
		ushort twobytes = 0;
		
		try {
			
			// ReadUInt16 is little-endian, so 0x8130 matches stream bytes 30 81; the one or two
			// bytes after it are skipped unchecked.
			twobytes = binr.ReadUInt16();
			if (twobytes == 0x8130)
				binr.ReadByte();
			else if (twobytes == 0x8230)
				binr.ReadInt16();
			else
				return null;

			// On a short stream ReadBytes returns fewer than 15 bytes, which the length check in
			// CompareByteArrays rejects.
			seq = binr.ReadBytes(15);
			if (!CompareByteArrays(seq, seqOID))
				return null;

			twobytes = binr.ReadUInt16();
			if (twobytes == 0x8103)
				binr.ReadByte();
			else if (twobytes == 0x8203)
				binr.ReadInt16();
			else
				return null;

			bt = binr.ReadByte();
			if (bt != 0x00)
				return null;

			twobytes = binr.ReadUInt16();
			if (twobytes == 0x8130)
				binr.ReadByte();
			else if (twobytes == 0x8230)
				binr.ReadInt16();
			else
				return null;

			twobytes = binr.ReadUInt16();
			byte lowbyte = 0x00;
			byte highbyte = 0x00;

			if (twobytes == 0x8102)
				lowbyte = binr.ReadByte();
			else if (twobytes == 0x8202)
			{
				highbyte = binr.ReadByte();
				lowbyte = binr.ReadByte();
			}
			else
				return null;
			// Packs the length little-endian: bytes 0x01 0x01 give modsize 0x0101 = 257, and a
			// one-byte length leaves highbyte 0.
			byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   
			int modsize = BitConverter.ToInt32(modint, 0);

			// Peeks at the first modulus byte, and a leading zero is consumed and dropped, so 257
			// becomes a 256-byte Modulus.
			byte firstbyte = binr.ReadByte();
			binr.BaseStream.Seek(-1, SeekOrigin.Current);
			if (firstbyte == 0x00)
			{	
				binr.ReadByte();	
				modsize -= 1;
			}

			byte[] modulus = binr.ReadBytes(modsize);

			if (binr.ReadByte() != 0x02)			
				return null;
			int expbytes = (int)binr.ReadByte();
			byte[] exponent = binr.ReadBytes(expbytes);

			// ------- create RSACryptoServiceProvider instance and initialize with public key -----
			RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
			RSAParameters RSAKeyInfo = new RSAParameters();
			RSAKeyInfo.Modulus = modulus;
			RSAKeyInfo.Exponent = exponent;
			RSA.ImportParameters(RSAKeyInfo);

			return RSA;

		}
		catch(Exception)
		{
			// A read past the end throws EndOfStreamException and ends up here as null, while
			// finally still closes the reader.
			return null;
		}
		finally
		{
			binr.Close();
		}	
	}
	

	private static bool CompareByteArrays(byte[] a, byte[] b)
	{
		if (a.Length != b.Length)
			return false;
		int i = 0;
		foreach (byte c in a)
		{
			if (c != b[i])
				return false;
			i++;
		}
		return true;
	}


	// AES Encryption And Decryption
	// Returns the Encrypted Data
	public static byte[] AES_Encrypt(byte[] data)
	{
		MemoryStream ms = null;
		CryptoStream cs = null;
		BinaryWriter bw = null;
		
		byte[] Key = GetAESKey();
		byte[] IV = GetAESIV();
		
		try
		{
			ms = new MemoryStream();
			Rijndael alg = new RijndaelManaged();
			cs = new CryptoStream(ms, alg.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
			bw = new BinaryWriter(cs);
			bw.Write(data);
			// Closing the writer closes the CryptoStream, which writes the final padded block;
			// ToArray still works on the closed MemoryStream.
			bw.Close();

			return ms.ToArray();
		}
		catch(Exception ex)
		{
			throw ex;
		}
		finally
		{
			bw.DisposeSafely();
			cs.DisposeSafely();
			ms.DisposeSafely();
		}
	}
	// Returns the Decrypted Data
	public static byte[] AES_Decrypt(byte[] data)
	{
		MemoryStream ms = null;
		CryptoStream cs = null;
		BinaryReader br = null;
		
		byte[] Key = GetAESKey();
		byte[] IV = GetAESIV();
		
		try
		{
			ms = new MemoryStream(data);
			Rijndael alg = new RijndaelManaged();
			cs = new CryptoStream(ms, alg.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
			br = new BinaryReader(cs);

			// The ciphertext length is an upper bound, because padding makes the plaintext shorter
			// and ReadBytes stops at end of stream.
			return br.ReadBytes(data.Length);
		}
		catch(Exception ex)
		{
			throw ex;
		}
		finally
		{
			br.DisposeSafely();
			cs.DisposeSafely();
			ms.DisposeSafely();
		}
	}

	// Key (must be 32 bytes)
	private static byte[] GetAESKey()
	{
		// The first 32 ASCII characters give the 32-byte key.
		string key = "REPLACE_WITH_YOUR_OWN_48_CHARACTER_KEY_MATERIAL_".Substring(0, 32);
		byte[] result = System.Text.Encoding.ASCII.GetBytes(key);	
		return result;
	}

	// Initialization Vector (must be 16 bytes)
	private static byte[] GetAESIV()
	{
		// Characters 31 to 46 give 16 bytes; Substring throws if the string is shorter than 47
		// characters.
		string iv = "REPLACE_WITH_YOUR_OWN_48_CHARACTER_KEY_MATERIAL_".Substring(31, 16);
		byte[] result = System.Text.Encoding.ASCII.GetBytes(iv);	
		return result;
	}
}
