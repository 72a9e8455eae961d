/*
 * Holds one level's settings, victory conditions, spawn rates, board layout and cell properties,
 * and moves them between memory and two stored forms. The packed form joins each part's bytes
 * behind small size and count headers, spreads them over a one-row texture at four bytes per RGBA
 * pixel, then PNG-encodes and encrypts the result. LoadLevel reverses these steps, and LoadBytes
 * walks the headers with bounds checks. LoadLevel can first assemble the data from numbered remote
 * test values and falls back to the bundled resource. The JSON form nests each part's own JSON and
 * is stored as files in the project's Resources folder.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class LevelData {

    public LevelSetting setting;
    public List<VictoryCondition> victoryConditions = new List<VictoryCondition>();
    public List<PuzzleRate> rates = new List<PuzzleRate>();
    public GameLevel gridData;
    public GridInfo gridInfo;

    public LevelData() {

    }

    /// <summary>
    /// The save paths are absolute file-system paths inside the Assets folder. The load path is
    /// relative for Resources.Load, which takes no extension, so both refer to the same Levels
    /// directory.
    /// </summary>
    public static string GetSavePath() {
        return Application.dataPath + "/Resources/Levels/";
    }

    public static string GetJsonSavePath() {
        return Application.dataPath + "/Resources/Levels/json/";
    }

    public static string GetLoadPath() {
        return "Levels/";
    }

    /// <summary>
    /// Layout, in order: setting length and setting; piece byte size, condition byte size,
    /// condition count and conditions; rate byte size, rate count and rates; grid width, grid
    /// height and grid; info width, info height, 4-byte info length and info. Each single-byte
    /// header truncates above 255, so counts and dimensions must stay within 0–255.
    /// </summary>
    public byte[] GetBytes() {
        byte[] settingBytes = setting.GetBytes();
        byte[] victoryBytes = VictoryToBytes();
        byte[] rateBytes = RatesToBytes();
        byte[] gridBytes = gridData.GetBytes();
        byte[] gridInfoBytes = gridInfo.GetBytes();
        byte[] gridInfoSize = System.BitConverter.GetBytes(gridInfoBytes.Length);

        // The constants count exactly the header bytes written below: 1 for the setting length, 1
        // for the piece size plus 2 for condition size and count, 2 each for the rate and grid
        // headers, and 2 dimensions plus the 4-byte length for grid info.
        byte[] bytes = new byte[1 + settingBytes.GetLength(0) +
                                1 + 2 + victoryBytes.GetLength(0) +
                                2 + rateBytes.GetLength(0) +
                                2 + gridBytes.GetLength(0) +
                                2 + gridInfoSize.GetLength(0) + gridInfoBytes.GetLength(0)];
        int index = 0;

        bytes[index] = (byte)settingBytes.Length;
        index++;
        for (int i = 0; i < settingBytes.GetLength(0); i++) {
            bytes[index] = settingBytes[i];
            index++;
        }

        //Add data to be stored by victoryBytes and rateBytes
        bytes[index] = (byte)PuzzlePiece.ByteSize;
        index++;

        // The piece byte size written just before this is stored only once, and LoadBytes passes
        // it to the condition, rate and grid decoders.
        bytes[index] = (byte)VictoryCondition.ByteSize;
        index++;
        bytes[index] = (byte)victoryConditions.Count;
        index++;
        for (int i = 0; i < victoryBytes.GetLength(0); i++) {
            bytes[index] = victoryBytes[i];
            index++;
        }

        bytes[index] = (byte)PuzzleRate.ByteSize;
        index++;
        bytes[index] = (byte)rates.Count;
        index++;
        for (int i = 0; i < rateBytes.GetLength(0); i++) {
            bytes[index] = rateBytes[i];
            index++;
        }

        //Add data to be stored by gridBytes
        bytes[index] = (byte)gridData.background.GetLength(0);
        index++;
        bytes[index] = (byte)gridData.background.GetLength(1);
        index++;
        // Only the dimensions come before the grid bytes. LoadBytes recomputes the grid length as
        // width × height × 3 × piece byte size, so gridData.GetBytes must produce exactly that
        // many bytes.
        for (int i = 0; i < gridBytes.GetLength(0); i++) {
            bytes[index] = gridBytes[i];
            index++;
        }

        //Add data to be stored by gridInfoBytes
        bytes[index] = (byte)gridInfo.properties.GetLength(0);
        index++;
        bytes[index] = (byte)gridInfo.properties.GetLength(1);
        index++;
        // Unlike the grid, grid info also carries an explicit 4-byte length, so its payload need
        // not follow from its dimensions.
        for (int i = 0; i < gridInfoSize.GetLength(0); i++) {
            bytes[index] = gridInfoSize[i];
            index++;
        }

        for (int i = 0; i < gridInfoBytes.GetLength(0); i++) {
            bytes[index] = gridInfoBytes[i];
            index++;
        }

        return bytes;
    }

    public JSONObject GetJSON() {

        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

        json.AddField("setting", setting.GetJSON());
        json.AddField("victoryConditions", VictoryToJSON());
        json.AddField("rates", RatesToJSON());
        json.AddField("gridData", gridData.GetJSON());
        json.AddField("gridInfo", gridInfo.GetJSON());

        return json;
    }

    /// <summary>
    /// Replaces the setting, conditions, grid and info. Rates are replaced only when the JSON has a
    /// rates field.
    /// </summary>
    public void LoadJSON(string jString) {
        JSONObject json = new JSONObject(jString);

        setting = LevelSetting.ToLevelSetting(json.GetField("setting"));
        JSONToVictory(json.GetField("victoryConditions"));
        JSONToRates(json.GetField("rates"));
        gridData = GameLevel.ToGameLevel(json.GetField("gridData"));
        gridInfo = GridInfo.ToGridInfo(json.GetField("gridInfo"));
    }

    /// <summary>
    /// Returns false and logs on an empty name, a missing resource or malformed data. Remote and
    /// bundled bytes go through the same decrypt, PNG decode and pixel unpacking, so remote data
    /// must be GetLevelBytes output encoded as Base64.
    /// </summary>
    public bool LoadLevel(string name, bool lookForAbTestData = false) {
        if (string.IsNullOrEmpty(name)) {
            Debug.LogError("Invalid Level Name: Empty");
            return false;
        }

        byte[] bytes = null;

        if (lookForAbTestData) {
            GameData gd = GameData.Instance;

            //Try to read from parts
            StringBuilder b64Data;
            // Remote data may be split over the keys part0, part1 and so on for this level name. A
            // null, empty or "." value ends the sequence, and an unusable part0 skips the remote
            // path entirely. For example, part0 "abcd", part1 "efgh" and part2 "." give the text
            // "abcdefgh".
            string dataPart = gd.GetSwrveValue(name, "part0");
            if (dataPart != null && !string.IsNullOrEmpty(dataPart) && dataPart != ".") {
                b64Data = new StringBuilder();
                b64Data.Append(dataPart);

                var i = 1;
                while (true) {
                    dataPart = gd.GetSwrveValue(name, "part" + i);
                    if (dataPart != null && !string.IsNullOrEmpty(dataPart) && dataPart != ".")
                        b64Data.Append(dataPart);
                    else
                        break;

                    i++;
                }

                // A Base64 error sets bytes to null, so the bundled resource below is used instead
                // of failing the load.
                try {
                    bytes = System.Convert.FromBase64String(b64Data.ToString());
                    Debug.Log("Loaded A/B Test Level (" + name + ")");
                } catch {
                    bytes = null;
                    Debug.LogError("Failed Load A/B Test Level (" + name + ")");
                }
            }
        }

        if (bytes == null) {
            // Resources.Load returns a .bytes file as a TextAsset. A null result means no such
            // asset exists under Levels.
            TextAsset levelAsset = Resources.Load(GetLoadPath() + name) as TextAsset;
            if (levelAsset == null) {
                Debug.LogError("Invalid Level Name: Does not exist");
                return false;
            }

            bytes = levelAsset.bytes;
        }

        bytes = ByteCrypt.Instance.Decrypt(bytes);
        Texture2D t = new Texture2D(0, 0);
        t.LoadImage(bytes);

        byte[] level = Texture2DToBytes(t);
        // Only the InvalidDataException from the bounds checks becomes a false return. Fields
        // parsed before the failing section keep their new values, and other exception types
        // propagate.
        try {
            LoadBytes(level);
        } catch (InvalidDataException e) {
            Debug.LogError("Invalid Level Data (" + name + "): " + e.Message);
            Object.Destroy(t);
            return false;
        }
        Object.Destroy(t);

        return true;
    }

    public bool LoadLevelJSON(string name) {
        if (string.IsNullOrEmpty(name)) {
            Debug.LogError("Invalid Level Name: Empty");
            return false;
        }

        if (!File.Exists(GetJsonSavePath() + name + ".json")) {
            Debug.LogError("No such level");
            return false;
        }

        StreamReader sr = new StreamReader(GetJsonSavePath() + name + ".json");
        string jString = sr.ReadToEnd();
        sr.Close();

        LoadJSON(jString);

        return true;
    }

    /// <summary>
    /// Reads row 0 only, four RGBA bytes per pixel. The result is a multiple of 4 and may end with
    /// up to three zero padding bytes that LoadBytes never reaches.
    /// </summary>
    private byte[] Texture2DToBytes(Texture2D level) {
        byte[] byteList = new byte[level.width * 4];

        for (int i = 0; i < level.width; i++) {
            Color c = level.GetPixel(i, 0);
            byteList[i * 4] = (byte)(c.r * 255.0f);
            byteList[i * 4 + 1] = (byte)(c.g * 255.0f);
            byteList[i * 4 + 2] = (byte)(c.b * 255.0f);
            byteList[i * 4 + 3] = (byte)(c.a * 255.0f);
        }

        return byteList;
    }

    /// <summary>
    /// Packs the bytes into a one-row texture, encodes it as PNG, then encrypts it; LoadLevel
    /// undoes these steps in reverse order. Only the encoded bytes are kept, so the texture is
    /// destroyed.
    /// </summary>
    public byte[] GetLevelBytes() {
        Texture2D jTexture = new Texture2D(0, 0);
        byte[] bytes = GetBytes();
        jTexture = BytesToTexture2D(bytes);

        byte[] pngEncoded = jTexture.EncodeToPNG();
        pngEncoded = ByteCrypt.Instance.Encrypt(pngEncoded);

        Object.Destroy(jTexture);

        return pngEncoded;
    }

    /// <summary>
    /// Removes any existing .bytes file and its .meta companion before writing, so the editor
    /// creates a new .meta on the next import.
    /// </summary>
    public void SaveLevel(string name) {
        if (string.IsNullOrEmpty(name)) {
            Debug.LogError("Invalid Level Name: Empty");
            return;
        }

        byte[] pngEncoded = GetLevelBytes();

        if (File.Exists(GetSavePath() + name + ".bytes")) {
            File.Delete(GetSavePath() + name + ".bytes");
        }
        if (File.Exists(GetSavePath() + name + ".bytes.meta")) {
            File.Delete(GetSavePath() + name + ".bytes.meta");
        }

        File.WriteAllBytes(GetSavePath() + name + ".bytes", pngEncoded);
    }

    public void SaveLevelJSON(string name) {
        if (string.IsNullOrEmpty(name)) {
            Debug.LogError("Invalid Level Name");
            return;
        }

        if (File.Exists(GetJsonSavePath() + name + ".json")) {
            File.Delete(GetJsonSavePath() + name + ".json");
        }

        StreamWriter sw = File.CreateText(GetJsonSavePath() + name + ".json");
        sw.WriteLine(GetJSON().print());
        sw.Close();
    }

    /// <summary>
    /// Width is ceil(length / 4). For 45 bytes that gives 12 pixels, and the last pixel holds byte
    /// 44 plus three zeros. The buffer is zeroed after each pixel, and the partial group is flushed
    /// when i reaches the last index.
    /// </summary>
    private Texture2D BytesToTexture2D(byte[] byteList) {
        Texture2D t = new Texture2D(Mathf.CeilToInt((float)byteList.GetLength(0) / 4.0f), 1);

        int x = 0;

        int index = 0;
        byte[] bytes = new byte[4];
        for (int i = 0; i < byteList.GetLength(0); i++) {
            bytes[index] = byteList[i];
            index++;
            if (index == 4 || i == byteList.GetLength(0) - 1) {
                Color c = ConvertColor(bytes[0], bytes[1], bytes[2], bytes[3]);
                t.SetPixel(x, 0, c);
                index = 0;
                bytes[0] = 0;
                bytes[1] = 0;
                bytes[2] = 0;
                bytes[3] = 0;
                x++;
            }
        }

        return t;
    }

    /// <summary>
    /// Comparing count with Length - index avoids the int overflow that index + count could reach
    /// with a huge decoded length. For example, Length 12, index 10 and count 3 give 3 &gt; 2, so
    /// it throws.
    /// </summary>
    private static void EnsureAvailable(byte[] byteList, int index, int count) {
        if (byteList == null || index < 0 || count < 0 || count > byteList.Length - index) {
            throw new InvalidDataException("Level data is truncated or malformed");
        }
    }

    /// <summary>
    /// Walks the GetBytes layout and checks each header and payload with EnsureAvailable before
    /// copying. Element sizes come from the data itself, and any bytes after the grid info are
    /// ignored.
    /// </summary>
    private void LoadBytes(byte[] byteList) {

        int index = 0;
        EnsureAvailable(byteList, index, 1);
        // The setting block may be longer than 24 bytes. LevelSetting reads the first 24, and
        // index += size skips the rest.
        int size = byteList[0];
        if (size < LevelSetting.ByteSize) {
            throw new InvalidDataException("Level setting data is too short");
        }

        //Loading setting data
        index++;
        EnsureAvailable(byteList, index, size);
        byte[] settingBytes = new byte[size];
        for (int i = 0; i < size; i++) {
            settingBytes[i] = byteList[index + i];
        }
        setting = LevelSetting.ToLevelSetting(settingBytes);
        index += size;

        //Loading data stored by victoryBytes and rateBytes
        EnsureAvailable(byteList, index, 3);
        // Here size holds the per-condition byte size and victorySize the condition count, in the
        // order GetBytes writes them. The rate section below reuses both variables the same way.
        int pieceByteSize = byteList[index];
        index++;
        size = byteList[index];
        index++;
        int victorySize = byteList[index];
        index++;
        EnsureAvailable(byteList, index, size * victorySize);
        byte[] victoryBytes = new byte[size * victorySize];
        for (int i = 0; i < size * victorySize; i++) {
            victoryBytes[i] = byteList[index + i];
        }
        BytesToVictory(victoryBytes, pieceByteSize, size);
        index += victorySize * size;

        EnsureAvailable(byteList, index, 2);
        size = byteList[index];
        index++;
        victorySize = byteList[index];
        index++;
        EnsureAvailable(byteList, index, size * victorySize);
        byte[] rateBytes = new byte[size * victorySize];
        for (int i = 0; i < size * victorySize; i++) {
            rateBytes[i] = byteList[index + i];
        }
        BytesToRates(rateBytes, pieceByteSize, size);
        index += victorySize * size;

        //Loading data stored by gridBytes
        EnsureAvailable(byteList, index, 2);
        int width = byteList[index];
        index++;
        int height = byteList[index];
        index++;
        // The grid length is derived, not stored. A 6 × 8 board with a piece size of 2 needs 6 × 8
        // × 3 × 2 = 288 bytes.
        EnsureAvailable(byteList, index, width * height * 3 * pieceByteSize);
        byte[] gridBytes = new byte[width * height * 3 * pieceByteSize];
        for (int i = 0; i < width * height * 3 * pieceByteSize; i++) {
            gridBytes[i] = byteList[index + i];
        }
        gridData = GameLevel.ToGameLevel(gridBytes, pieceByteSize, width, height);
        index += width * height * 3 * pieceByteSize;

        //Loading data stored by gridInfoBytes
        EnsureAvailable(byteList, index, 6);
        // The six bytes checked above are two dimensions and the 4-byte length. A negative length
        // read from corrupt data fails EnsureAvailable's count check.
        width = byteList[index];
        index++;
        height = byteList[index];
        index++;
        byte[] size4BytesTemp = new byte[4];
        for (int i = 0; i < 4; i++) {
            size4BytesTemp[i] = byteList[index + i];
        }
        int gridInfoSize = System.BitConverter.ToInt32(size4BytesTemp, 0);
        index += 4;
        EnsureAvailable(byteList, index, gridInfoSize);
        byte[] gridInfoBytes = new byte[gridInfoSize];
        for (int i = 0; i < gridInfoSize; i++) {
            gridInfoBytes[i] = byteList[index + i];
        }
        gridInfo = GridInfo.ToGridInfo(gridInfoBytes, width, height);
    }

    /// <summary>
    /// Copies exactly ByteSize bytes from each condition, so any extra bytes from
    /// VictoryCondition.GetBytes are dropped.
    /// </summary>
    private byte[] VictoryToBytes() {
        byte[] bytes = new byte[victoryConditions.Count * VictoryCondition.ByteSize];

        for (int i = 0; i < victoryConditions.Count; i++) {
            byte[] condition = victoryConditions[i].GetBytes();
            for (int j = 0; j < VictoryCondition.ByteSize; j++) {
                bytes[i * VictoryCondition.ByteSize + j] = condition[j];
            }
        }

        return bytes;
    }

    private JSONObject VictoryToJSON() {
        JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < victoryConditions.Count; i++) {
            json.Add(victoryConditions[i].GetJSON());
        }

        return json;
    }

    private byte[] RatesToBytes() {
        byte[] bytes = new byte[rates.Count * PuzzleRate.ByteSize];

        for (int i = 0; i < rates.Count; i++) {
            byte[] rate = rates[i].GetBytes();
            for (int j = 0; j < PuzzleRate.ByteSize; j++) {
                bytes[i * PuzzleRate.ByteSize + j] = rate[j];
            }
        }

        return bytes;
    }

    private JSONObject RatesToJSON() {
        JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < rates.Count; i++) {
            json.Add(rates[i].GetJSON());
        }

        return json;
    }

    /// <summary>
    /// The array length is count × elementSize, so slicing it into elementSize chunks yields
    /// exactly count conditions. A count of zero gives an empty array and adds nothing.
    /// </summary>
    private void BytesToVictory(byte[] byteList, int pieceSize, int elementSize) {
        victoryConditions.Clear();

        for (int i = 0; i < byteList.GetLength(0); i += elementSize) {
            byte[] condition = new byte[elementSize];
            for (int j = 0; j < elementSize; j++) {
                condition[j] = byteList[i + j];
            }

            victoryConditions.Add(VictoryCondition.ToVictoryCondition(condition, pieceSize));
        }
    }

    /// <summary>
    /// A null field leaves an empty list, because the list is cleared first.
    /// </summary>
    private void JSONToVictory(JSONObject obj) {
        victoryConditions.Clear();

        if (obj == null)
            return;

        for (int i = 0; i < obj.list.Count; i++) {
            victoryConditions.Add(VictoryCondition.ToVictoryCondition((JSONObject)obj.list[i]));
        }
    }

    private void BytesToRates(byte[] byteList, int pieceSize, int elementSize) {
        rates.Clear();

        for (int i = 0; i < byteList.GetLength(0); i += elementSize) {
            byte[] rate = new byte[elementSize];
            for (int j = 0; j < elementSize; j++) {
                rate[j] = byteList[i + j];
            }

            rates.Add(PuzzleRate.ToPuzzleRate(rate, pieceSize));
        }
    }

    /// <summary>
    /// Unlike JSONToVictory, this returns before clearing on a null field, so rates loaded earlier
    /// stay in place.
    /// </summary>
    private void JSONToRates(JSONObject obj) {
        if (obj == null)
            return;

        rates.Clear();

        for (int i = 0; i < obj.list.Count; i++) {
            rates.Add(PuzzleRate.ToPuzzleRate((JSONObject)obj.list[i]));
        }
    }

    /// <summary>
    /// The three-channel overloads give alpha 1 through Color's three-argument constructor. Packing
    /// uses the four-byte overload, so alpha carries data.
    /// </summary>
    private Color ConvertColor(int red, int green, int blue) {
        return new Color((float)red / 255.0f, (float)green / 255.0f, (float)blue / 255.0f);
    }

    private Color ConvertColor(int red, int green, int blue, int alpha) {
        return new Color((float)red / 255.0f, (float)green / 255.0f, (float)blue / 255.0f, (float)alpha / 255.0f);
    }

    private Color ConvertColor(byte red, byte green, byte blue) {
        return new Color((float)red / 255.0f, (float)green / 255.0f, (float)blue / 255.0f);
    }

    private Color ConvertColor(byte red, byte green, byte blue, byte alpha) {
        return new Color((float)red / 255.0f, (float)green / 255.0f, (float)blue / 255.0f, (float)alpha / 255.0f);
    }
}
