/*
 * Scrambles a byte array in place by swapping each even index in the first quarter with the byte
 * one quarter-length further on; for 16 bytes, 0↔4 and 2↔6. A second pass restores it, so Decrypt
 * reruns Encrypt.
 */
using UnityEngine;

public class ByteCrypt 
{
	
	private static ByteCrypt _instance;
		
	private ByteCrypt()
	{
	}
		
	public static ByteCrypt Instance
	{
		get 
		{
			if (_instance == null)
			{
				_instance = new ByteCrypt();
			}
			return _instance;
		}
	}
	

	public byte[] Encrypt(byte[] bytes)
	{
		byte temp;
		for (int i = 0; i < bytes.Length >> 2; i+=2)
		{
			temp = bytes[i];
			bytes[i] = bytes[i + (bytes.Length >> 2)];
			bytes[i + (bytes.Length >> 2)] = temp;
		}
	
		return bytes;
	}
	
	public byte[] Decrypt(byte[] bytes)
	{
		return Encrypt(bytes);
	}

	
}
