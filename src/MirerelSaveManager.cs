/*
 * Stores game save data and a global settings object as files under
 * Application.persistentDataPath. Each file can be zlib-compressed, prefixed with a check string
 * from Md5Util.Md5 and Rijndael-encrypted. Save wraps the game JSON with app version and device
 * identifiers, may first copy the current file to a rolling or daily backup, and writes through
 * Serialize and Encrypt. Load reads through Deserialize and Decrypt and falls back across the
 * backup files in a fixed order. Keys and salts come from getSaltBytes, which cuts them out of the
 * static key-material array. Initialize must run before SaveGlobalData or any Save with backups,
 * because both use globalData.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UnityEngine;

public class MirerelSaveManager
{
	/// <summary>
	/// Fixed 12-byte prefix that Encrypt writes only when a payload is both encrypted and
	/// compressed. Decrypt treats a matching signature in the first four bytes as the sign that the
	/// rest was compressed.
	/// </summary>
	private struct SaveCompressionHeader
	{
		public int signature;
		public int version;
		public int decompressedSz;

		public SaveCompressionHeader(int sig, int ver, int decompSz)
		{
			signature = sig;
			version = ver;
			decompressedSz = decompSz;
		}

		/// <summary>
		/// Packs the three ints in field order at offsets 0, 4 and 8, each in the machine's byte
		/// order as BitConverter gives it.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] data = new byte[size()];

			Array.Copy(BitConverter.GetBytes(signature), data, 4);
			Array.Copy(BitConverter.GetBytes(version), 0, data, 4, 4);
			Array.Copy(BitConverter.GetBytes(decompressedSz), 0, data, 8, 4);

			return data;
		}

		public static int size ()
		{
			return 12;
		}
	}

	/// <summary>
	/// Slot numbers used by getSaltBytes; each slot picks the two-byte start offset read at twice
	/// its value. Count only marks the number of slots.
	/// </summary>
	private enum DataIndex
	{
		InteractSaltIndex,
		InteractQuerySaltIndex,
		GamestateSaltIndex,
		GlobalSaveKeyIndex,
		GlobalSaveSaltIndex,
		SaveKeyIndex,
		SaveSaltIndex,
		Count
	}

	/// <summary>
	/// Indexes saveFileNames, so the order here must match that array: CurrentSave is save.dat and
	/// LastSuccessfullyLoadedSave is save.backup3.
	/// </summary>
	private enum SaveType
	{
		CurrentSave,
		LastSave,
		DailySave,
		LastSuccessfullyLoadedSave,
		Count
	}

	/// <summary>
	/// Global settings object loaded by Initialize and rewritten by SaveGlobalData; it holds the
	/// last daily-backup timestamp read by Save.
	/// </summary>
	private static JSONObject globalData;
	// Placeholder for the 4096 bytes of key material
	private static byte[] hiveRandomData = new byte[4096];
	/// <summary>
	/// Wrap length for salt reads in getSaltBytes; it must not exceed hiveRandomData.Length.
	/// </summary>
	private static int hiveRandomData_len = 4096;
	/// <summary>
	/// Value compared against the first four bytes in Decrypt to detect the compression header.
	/// </summary>
	private static int COMPRESS_SIGNATURE = 1347240710;
	private static int CURR_SAVE_COMPRESSION_VERSION = 0;
	private static int dayInSeconds = 86400;
	private static int saltSize = 32;
	private static int hashSize = 32;
	private static int keySize = 32;
	private static int blockSize = 16; //in bytes,
	/// <summary>
	/// One shared IV of blockSize bytes, passed to every encrypt and decrypt call so both
	/// directions match.
	/// </summary>
	private static byte[] AES_IV = new byte[blockSize];

	private static string saveManagerTimestampKey = "SaveManagerTimestamp";
	private static string saveManagerAppVersionKey = "SaveManagerAppVersion";
	private static string saveManagerLastDailySaveKey = "SaveManagerLastDailySave";
	private static string saveManagerDeviceID = "SaveManagerDeviceID";
	private static string saveManagerOpenID = "SaveManagerOpenID";
	private static string saveManagerUnitySaveKey = "UnitySaveData";

	private static string globalSaveName = "globalsave.dat";
	/// <summary>
	/// Save and backup file names, indexed by SaveType.
	/// </summary>
	private static string[] saveFileNames = {"save.dat",
		"save.backup1",
		"save.backup2",
		"save.backup3"
	};

	/// <summary>
	/// XORs each byte in place with the byte after it, wrapping at the end, over the first
	/// min(destSize, length) bytes. Because the loop runs in order, the last byte mixes with the
	/// already-changed first byte. For example, [1,2,3] becomes [3,1,0].
	/// </summary>
	private static byte[] defaultMangleFunction(byte[] src, int destSize)
	{
		int len = Mathf.Min(destSize, (int)src.Length);
		for (int i = 0; i < len; ++i)
			src[i] = (byte)(src[i] ^ src[(i + 1) % len]);
		return src;
	}

	/// <summary>
	/// Builds destSize bytes by reading a ushort start offset from the key material at index*2,
	/// then copying bytes from there with wraparound. It returns null when the array is missing or
	/// shorter than index + destSize.
	/// </summary>
	private static byte[] getSaltBytes(int index, int destSize)
	{
		if (hiveRandomData == null ||
		    hiveRandomData.Length < index + destSize) {
			return null;
		}

		// For example, SaveKeyIndex (5) reads the offset from bytes 10 and 11.
		ushort first = BitConverter.ToUInt16(hiveRandomData, index * 2);

		byte[] salt = new byte[destSize];
		for (int i = 0; i < destSize; ++i) {
			// A start of 4090 with destSize 32 takes positions 4090 to 4095, then 0 to 25.
			salt[i] = hiveRandomData[(first + i) % hiveRandomData_len];
		}

		// The mangle length of 32 caps mixing at the first 32 bytes regardless of destSize.
		salt = defaultMangleFunction(salt, 32);

		return salt;
	}

	private static byte[] getSaltBytes(MirerelSaveManager.DataIndex indexType, int destSize)
	{
		return getSaltBytes ((int)indexType, destSize);
	}

	private static byte[] getSaveSalt(int destSize)
	{
		return getSaltBytes(DataIndex.SaveSaltIndex, destSize);
	}

	private static byte[] getSaveKey(int destSize)
	{
		return getSaltBytes(DataIndex.SaveKeyIndex, destSize);
	}

	/// <summary>
	/// Writes globalData synchronously, encrypted and compressed with the global key and salt
	/// slots. Initialize must have run first, or globalData is null.
	/// </summary>
	private static void SaveGlobalData()
	{
		Serialize (globalSaveName, globalData.ToString (),
			true, // do hash and encrypt
			true, // will compress
			false, // will not async
			getSaltBytes (DataIndex.GlobalSaveKeyIndex, keySize),
			getSaltBytes (DataIndex.GlobalSaveSaltIndex, saltSize));
	}

	/// <summary>
	/// Loads the global file with the same key and salt slots used by SaveGlobalData. A missing,
	/// unreadable or failed-check file yields a fresh empty object instead.
	/// </summary>
	public static void Initialize()
	{
		string globalDataString = Deserialize (globalSaveName,
			true, // do decryption and checkin
			getSaltBytes (DataIndex.GlobalSaveKeyIndex, keySize),
			getSaltBytes (DataIndex.GlobalSaveSaltIndex, saltSize));
		if (!string.IsNullOrEmpty(globalDataString))
		{
			globalData = new JSONObject (globalDataString);
		}
		else
		{
			globalData = new JSONObject (JSONObject.Type.OBJECT);
		}
	}

	/// <summary>
	/// Finishes a BeginWrite started by Serialize. Write errors are swallowed, and the stream is
	/// closed either way, so a failed async save is not reported.
	/// </summary>
	private static void EndWriteCallback(IAsyncResult result)
	{
		FileStream dataFile = result.AsyncState as FileStream;
		if (dataFile != null)
		{
			try
			{
				dataFile.EndWrite (result);
			}
			catch
			{
			}
			finally
			{
				dataFile.Close ();
			}
		}
	}

	/// <summary>
	/// Encrypts first, then writes to persistentDataPath/filename, replacing any existing file.
	/// With async, the FileStream is handed to EndWriteCallback, which owns closing it.
	/// </summary>
	public static void Serialize(string filename, string dataString,
		bool shouldHashAndEncrypt = false, bool shouldCompress = false,
		bool async = false, byte[] saveKey = null, byte[] saveSalt = null)
	{
		if (async)
		{
			byte[] data = Encrypt (dataString, shouldHashAndEncrypt, shouldCompress, saveKey, saveSalt);
			FileStream dataFile = new FileStream (Application.persistentDataPath +
				"/" + filename, FileMode.Create);
			dataFile.BeginWrite (data, 0, data.Length, new AsyncCallback(EndWriteCallback), dataFile);
		} else {
			File.WriteAllBytes (Application.persistentDataPath + "/" + filename,
				Encrypt (dataString, shouldHashAndEncrypt, shouldCompress, saveKey, saveSalt));
		}
	}

	/// <summary>
	/// Returns null for a missing or zero-length file and for any exception thrown while
	/// decrypting. It returns an empty string when decryption or the check fails, so callers test
	/// with IsNullOrEmpty.
	/// </summary>
	public static string Deserialize(string filename, bool shouldDecryptAndCheckHash = true,
		byte[] saveKey = null, byte[] saveSalt = null)
	{
		string filePath = Application.persistentDataPath + "/" + filename;

		if (File.Exists (filePath)) {
			byte[] encryptedData = File.ReadAllBytes (filePath);
			if (encryptedData.Length > 0) {
				// Catching here covers short files that make BitConverter or Array.Copy throw
				// inside Decrypt.
				try
				{
					return Decrypt (encryptedData, shouldDecryptAndCheckHash, saveKey, saveSalt);
				}
				catch
				{
					return null;
				}
			}

			return null;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Unlike the file overload, exceptions from Decrypt propagate to the caller.
	/// </summary>
	public static string Deserialize(byte[] encryptedData, bool shouldDecryptAndCheckHash = true,
		byte[] saveKey = null, byte[] saveSalt = null)
	{
		if (encryptedData != null && encryptedData.Length > 0) {
			return Decrypt (encryptedData, shouldDecryptAndCheckHash, saveKey, saveSalt);
		}

		return null;
	}

	/// <summary>
	/// Always returns true once the write is issued. Backup copies happen before the new data is
	/// written, so a backup file holds the previous save.
	/// </summary>
	public static bool Save(string jsonString, bool shouldBackup = false, bool shouldHashAndEncrypt = false, bool shouldCompress = false, bool async = false)
	{

		//Back up the data
		if (shouldBackup) {
			string saveFile = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.CurrentSave];
			string backupFile;

			DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			Double currentEpochTimeStamp = (DateTime.UtcNow - epochTime).TotalSeconds;
			Double lastBackupTimestamp = globalData.GetFieldNumber(saveManagerLastDailySaveKey, 0);
			// With no stored timestamp the default is 0, so the first backup goes to the daily
			// file. For example, last=1000 and now=87500 gives 86500 > 86400, so it is a daily
			// backup.
			if (currentEpochTimeStamp - lastBackupTimestamp > dayInSeconds)
			{
				backupFile = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.DailySave];
				globalData.AddField(saveManagerLastDailySaveKey, currentEpochTimeStamp);
				SaveGlobalData();
			}
			else
			{
				backupFile = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.LastSave];
			}

			//Copy over the file
			if (File.Exists(saveFile))
			{
				File.Copy(saveFile, backupFile, true);
			}
		}

		JSONObject wrapKeyContainer = new JSONObject(JSONObject.Type.OBJECT);

		//NOTE: If you wish to add more sections of save data, please put the unity json object as
		//a child of the wrapKeyContainer
		wrapKeyContainer.AddField(saveManagerAppVersionKey, SystemShell.GetAppVersion());
		wrapKeyContainer.AddField(saveManagerDeviceID, SystemShell.getDeviceID());
		wrapKeyContainer.AddField(saveManagerOpenID, SystemShell.getOpenUdid());
		wrapKeyContainer.AddField(saveManagerUnitySaveKey, jsonString);

		// The wrapped object, not the raw jsonString, is what gets written; Load unwraps the
		// UnitySaveData field.
		Serialize(saveFileNames[(int)SaveType.CurrentSave], wrapKeyContainer.ToString(), shouldHashAndEncrypt, shouldCompress, async, getSaveKey(keySize), getSaveSalt(saltSize));

		return true;
	}

	/// <summary>
	/// Decrypts bytes supplied by the caller with the save key and salt. It returns null when
	/// decryption fails or the UnitySaveData field is empty.
	/// </summary>
	public static string Load(byte[] encryptedData, bool shouldBackup = false, bool shouldDecryptAndCheckHash = true)
	{
		string loadString = Deserialize (encryptedData, shouldDecryptAndCheckHash, getSaveKey(keySize), getSaveSalt(saltSize));

		if (string.IsNullOrEmpty (loadString)) {
			return null;
		}

		JSONObject dataLoaded = new JSONObject (loadString);

		string loadedSave = dataLoaded.GetFieldString (saveManagerUnitySaveKey, string.Empty);

		if (string.IsNullOrEmpty (loadedSave)) {
			return null;
		} else {
			if (shouldBackup)
			{
				string lastSuccessfullyLoadedSave = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.CurrentSave];
				string backupToLastSuccessfullyLoadedSave = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.LastSuccessfullyLoadedSave];
				// Copies the on-disk save.dat, not the bytes passed in; File.Copy throws if
				// save.dat does not exist.
				File.Copy(lastSuccessfullyLoadedSave, backupToLastSuccessfullyLoadedSave, true);
			}

			return loadedSave;
		}
	}

	/// <summary>
	/// Tries save.dat, then the last backup, then the last successfully loaded copy, then the daily
	/// backup, stopping at the first non-empty result. saveLoaded ends up naming the file that
	/// succeeded.
	/// </summary>
	public static string Load(bool shouldBackup = false, bool shouldDecryptAndCheckHash = true)
	{
		SaveType saveLoaded = SaveType.CurrentSave;
		string loadString = Deserialize (saveFileNames[(int)SaveType.CurrentSave],
			shouldDecryptAndCheckHash,
			getSaveKey(keySize),
			getSaveSalt(saltSize));

		if (string.IsNullOrEmpty (loadString)) {
			loadString = Deserialize (saveFileNames[(int)SaveType.LastSave],
				shouldDecryptAndCheckHash,
				getSaveKey(keySize),
				getSaveSalt(saltSize));
			saveLoaded = SaveType.LastSave;
		}

		if (string.IsNullOrEmpty (loadString)) {
			loadString = Deserialize (saveFileNames[(int)SaveType.LastSuccessfullyLoadedSave],
				shouldDecryptAndCheckHash,
				getSaveKey (keySize),
				getSaveSalt (saltSize));
			saveLoaded = SaveType.LastSuccessfullyLoadedSave;
		}

		if (string.IsNullOrEmpty (loadString)) {
			loadString = Deserialize (saveFileNames[(int)SaveType.DailySave],
				shouldDecryptAndCheckHash, 
				getSaveKey (keySize),
				getSaveSalt (saltSize));
			saveLoaded = SaveType.DailySave;
		}

		if (string.IsNullOrEmpty (loadString)) {
			return null;
		}

		JSONObject dataLoaded = new JSONObject (loadString);
		string loadedSave = dataLoaded.GetFieldString (saveManagerUnitySaveKey, string.Empty);

		if (string.IsNullOrEmpty (loadedSave))
		{
			return null;
		}

		// Refreshes the last-successfully-loaded copy from whichever file worked, unless that copy
		// was itself the source.
		if (shouldBackup && saveLoaded != SaveType.LastSuccessfullyLoadedSave)
		{
			string saveContainingLastSuccessfullyLoadedSave = Application.persistentDataPath + "/" + saveFileNames[(int)saveLoaded];
			string backupToLastSuccessfullyLoadedSave = Application.persistentDataPath + "/" + saveFileNames[(int)SaveType.LastSuccessfullyLoadedSave];
			File.Copy(saveContainingLastSuccessfullyLoadedSave, backupToLastSuccessfullyLoadedSave, true);
		}

		return loadedSave;
	}

	/// <summary>
	/// Layout when hashing: the first hashSize UTF-8 bytes of the check string, then the payload,
	/// all encrypted. A 12-byte header is added in front only if compressed as well.
	/// </summary>
	public static byte[] Encrypt(string original, bool shouldHashAndEncrypt = false, bool shouldCompress = true, byte[] saveKey = null, byte[] saveSalt = null)
	{
		byte[] origBytes = Encoding.UTF8.GetBytes (original);
		byte[] saveBytes;

		if (shouldCompress) {
			saveBytes = Ionic.Zlib.ZlibStream.CompressBuffer (origBytes);
		} else {
			saveBytes = origBytes;
		}

		// If the key or salt is null, the data is returned compressed or plain but unencrypted,
		// with no error.
		if (shouldHashAndEncrypt && saveKey != null && saveSalt != null) {
			byte[] dataWithSalt = new byte[saveBytes.Length + saltSize];
			Array.Copy (saveBytes, 0, dataWithSalt, 0, saveBytes.Length);
			Array.Copy (saveSalt, 0, dataWithSalt, saveBytes.Length, saltSize);
			// The check string covers the payload followed by the salt. Decrypt rebuilds it the
			// same way, so the salt must match on both sides.
			string base64Hash = Md5Util.Md5 (dataWithSalt, 0, dataWithSalt.Length);
			byte[] hashBytes = Encoding.UTF8.GetBytes (base64Hash);
			byte[] finalData = new byte[saveBytes.Length + hashSize];
			// The check string must encode to at least hashSize bytes, or Array.Copy throws.
			Array.Copy (hashBytes, 0, finalData, 0, hashSize);
			Array.Copy (saveBytes, 0, finalData, hashSize, saveBytes.Length);
			byte[] encryptedSaveBytes = EncryptBytesToBytes (finalData, saveKey, AES_IV);

			// The header's presence is the only compression marker Decrypt reads. Encrypted but
			// uncompressed output has no header and is treated as uncompressed.
			if (shouldCompress) {
				SaveCompressionHeader compHeader = new SaveCompressionHeader (COMPRESS_SIGNATURE, 0, encryptedSaveBytes.Length);
				byte[] compHeaderBytes = compHeader.GetBytes ();
				compHeader.signature = COMPRESS_SIGNATURE;
				compHeader.version = CURR_SAVE_COMPRESSION_VERSION;
				compHeader.decompressedSz = encryptedSaveBytes.Length;
				byte[] finalSaveBytes = new byte[encryptedSaveBytes.Length + compHeaderBytes.Length];
				Array.Copy (compHeaderBytes, 0, finalSaveBytes, 0, compHeaderBytes.Length);
				Array.Copy (encryptedSaveBytes, 0, finalSaveBytes, compHeaderBytes.Length, encryptedSaveBytes.Length);
				return finalSaveBytes;
			} else {
				return encryptedSaveBytes;
			}
		} else {
			return saveBytes;
		}
	}

	/// <summary>
	/// Undoes Encrypt. With shouldDecryptAndCheckHash false, the bytes are decoded with
	/// Encoding.Default and nothing else is done.
	/// </summary>
	public static string Decrypt(byte[] encrypted, bool shouldDecryptAndCheckHash = false, byte[] saveKey = null, byte[] saveSalt = null)
	{
		if (!shouldDecryptAndCheckHash) {
			return Encoding.Default.GetString (encrypted);
		}

		bool wasCompressed = false;

		SaveCompressionHeader compHeader;
		compHeader = new SaveCompressionHeader ();

		// Needs at least four bytes, or BitConverter throws.
		if (BitConverter.ToInt32 (encrypted, 0) == COMPRESS_SIGNATURE)
		{
			compHeader.signature = BitConverter.ToInt32 (encrypted, 0);
			compHeader.version = BitConverter.ToInt32 (encrypted, 4);
			compHeader.decompressedSz = BitConverter.ToInt32 (encrypted, 8) + 1;

			// Rejects the header with null when the stored size plus one is not positive; the size
			// is not used otherwise.
			if (compHeader.decompressedSz <= 0)
			{
				return null;
			}

			wasCompressed = true;
		}

		byte[] encryptedData;
		if (wasCompressed)
		{
			int hdrSize = SaveCompressionHeader.size ();
			// Strips the 12-byte header so only the ciphertext is decrypted.
			byte[] compData = new byte[(encrypted.Length) - hdrSize];
			Array.Copy (encrypted, hdrSize, compData, 0, (encrypted.Length) - hdrSize);
			encryptedData = DecryptBytesFromBytes(compData, saveKey, AES_IV);
		} else {
			encryptedData = DecryptBytesFromBytes (encrypted, saveKey, AES_IV);
		}

		//In the event of a decryption error, return an empty string
		if (encryptedData == null) {
			return string.Empty;
		}

		// Splits the decrypted bytes into the stored check bytes and the payload. Fewer than
		// hashSize bytes makes Array.Copy throw, and a null saveSalt throws at the salt copy.
		byte[] hashData = new byte[hashSize];
		Array.Copy (encryptedData, 0, hashData, 0, hashSize);
		string savedHashString = Encoding.UTF8.GetString (hashData);
		byte[] compressedData = new byte[encryptedData.Length - hashSize];
		Array.Copy (encryptedData, hashSize, compressedData, 0, encryptedData.Length - hashSize);
		byte[] dataWithSalt = new byte[compressedData.Length + saltSize];
		Array.Copy (compressedData, 0, dataWithSalt, 0, compressedData.Length);
		Array.Copy (saveSalt, 0, dataWithSalt, compressedData.Length, saltSize);
		string generatedBase64Hash = Md5Util.Md5 (dataWithSalt, 0, dataWithSalt.Length);

		// A mismatch means a wrong salt, a wrong key that still unpadded, or altered data, and
		// yields an empty string.
		if (!savedHashString.Equals(generatedBase64Hash))
		{
			return string.Empty;
		}

		string returnValue;
		// Only headered data is inflated. Headerless encrypted data is taken as plain bytes.
		if (wasCompressed) {
			byte[] decodedBytes = Ionic.Zlib.ZlibStream.UncompressBuffer (compressedData);
			returnValue = Encoding.Default.GetString (decodedBytes);
		} else {
			returnValue = Encoding.Default.GetString (compressedData);
		}

		if (string.IsNullOrEmpty (returnValue)) {
			return string.Empty;
		} else {
			return returnValue;
		}
	}

	/// <summary>
	/// Encrypts a string through a CryptoStream. The array is taken after the writer is disposed,
	/// so the final padded block has been flushed into the MemoryStream.
	/// </summary>
	static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
	{
		if (plainText == null || plainText.Length <= 0)
			throw new ArgumentNullException ("plainText");
		if (Key == null || Key.Length <= 0)
			throw new ArgumentNullException ("Key");
		if (IV == null || IV.Length <= 0)
			throw new ArgumentNullException ("Key");
		byte[] encrypted;

		using (Rijndael rjndl = Rijndael.Create ()) {
			rjndl.Key = Key;
			rjndl.IV = IV;

			ICryptoTransform encryptor = rjndl.CreateEncryptor (rjndl.Key, rjndl.IV);

			using (MemoryStream memoryStream = new MemoryStream ()) {
				using (CryptoStream cStream = new CryptoStream (memoryStream, encryptor, CryptoStreamMode.Write)) {
					using (StreamWriter swEncrypt = new StreamWriter (cStream)) {
						swEncrypt.Write (plainText);
					}
					encrypted = memoryStream.ToArray ();
				}
			}
		}

		return encrypted;
	}

	/// <summary>
	/// One-shot Rijndael encryption with the default mode and padding. Any transform error is
	/// logged and returns null instead of throwing.
	/// </summary>
	static byte[] EncryptBytesToBytes(byte[] plainText, byte[] Key, byte[] IV)
	{
		if (plainText == null || plainText.Length <= 0)
			throw new ArgumentNullException ("plainText");
		if (Key == null || Key.Length <= 0)
			throw new ArgumentNullException ("Key");
		if (IV == null || IV.Length <= 0)
			throw new ArgumentNullException ("Key");
		byte[] encrypted;

		using (Rijndael rjndl = Rijndael.Create ()) {
			rjndl.Key = Key;
			rjndl.IV = IV;

			ICryptoTransform encryptor = rjndl.CreateEncryptor (rjndl.Key, rjndl.IV);

			try
			{
				encrypted = encryptor.TransformFinalBlock (plainText, 0, plainText.Length);
			}
			catch
			{
				Debug.LogError("AESCrypt:Encrypt Error");
				return null;
			}
		}

		return encrypted;
	}

	/// <summary>
	/// Decrypts to a string with zero padding, returning null if reading the stream throws.
	/// </summary>
	static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
	{
		if (cipherText == null || cipherText.Length <= 0)
			throw new ArgumentNullException ("cipherText");
		if (Key == null || Key.Length <= 0)
			throw new ArgumentNullException ("Key");
		if (IV == null || IV.Length <= 0)
			throw new ArgumentNullException ("IV");

		string plaintext = null;

		using (Rijndael rjndl = Rijndael.Create ()) {
			rjndl.Padding = PaddingMode.Zeros;
			rjndl.Key = Key;
			rjndl.IV = IV;

			ICryptoTransform decryptor = rjndl.CreateDecryptor (rjndl.Key, rjndl.IV);

			using (MemoryStream msDecrypt = new MemoryStream(cipherText)) {
				using (CryptoStream csDecrypt = new CryptoStream (msDecrypt, decryptor, CryptoStreamMode.Read)) {
					using (StreamReader srDecrypt = new StreamReader (csDecrypt)) {
						try
						{
							plaintext = srDecrypt.ReadToEnd ();
						}
						catch
						{
							return null;
						}
					}
				}
			}
		}

		return plaintext;
	}

	/// <summary>
	/// Decrypts with PKCS7 padding, matching the default padding used by EncryptBytesToBytes.
	/// </summary>
	static byte[] DecryptBytesFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
	{
		if (cipherText == null || cipherText.Length <= 0)
			throw new ArgumentNullException ("cipherText");
		if (Key == null || Key.Length <= 0)
			throw new ArgumentNullException ("Key");
		if (IV == null || IV.Length <= 0)
			throw new ArgumentNullException ("IV");

		byte[] decryptBytes = null;

		using (Rijndael rjndl = Rijndael.Create ()) {
			rjndl.Padding = PaddingMode.PKCS7;
			rjndl.Key = Key;
			rjndl.IV = IV;

			ICryptoTransform decryptor = rjndl.CreateDecryptor (rjndl.Key, rjndl.IV);

			try
			{
				// A wrong key or corrupted ciphertext usually fails the padding check here, and
				// that is reported as null, not as an exception.
				decryptBytes = decryptor.TransformFinalBlock (cipherText, 0, cipherText.Length);
			}
			catch
			{
				return null;
			}
		}

		return decryptBytes;
	}
}
