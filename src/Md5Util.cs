/*
 * Hashes bytes or UTF-8 text with MD5 and returns lowercase hex. The string overload encodes and
 * forwards to the byte overload, and returns null on null input or when hashing throws.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class Md5Util
{	
	public Md5Util()
	{ 
	}

	//
	// rough fast md5 solution
	//
	public static String Md5(byte[] src, int offset, int count)
	{
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] bytes = md5.ComputeHash(src, offset, count);
		StringBuilder oh = new StringBuilder();
		for(int bookShelf = 0; bookShelf < bytes.Length; bookShelf++)
		{
			// x2 writes two lowercase hex digits per byte and keeps leading zeros, so 16 digest
			// bytes always give 32 characters.
			oh.Append(bytes[bookShelf].ToString("x2"));
		}

		return oh.ToString();
	}

	//
	// rough fast md5 solution
	//
	public static String Md5(String src)
	{
		if(null == src)
		{
			return null;
		}

		try
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(src);
			return Md5(bytes, 0, bytes.Length);   
		}
		catch(Exception e)
		{
			UnityEngine.Debug.LogError("Md5 Error: " + e.ToString());
		}

		return null;      
	}    

}
