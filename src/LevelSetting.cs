/*
 * Defines the per-level settings record and converts it between the struct, a JSON object and a
 * fixed 24-byte block. GetBytes and the byte-array ToLevelSetting mirror each other and must keep
 * the same offsets, while GetJSON and the JSON ToLevelSetting share the same field names.
 * LevelData embeds the byte form at the head of its packed level data.
 */
using UnityEngine;
using System.Text;

public struct LevelSetting {
    public ELevelType levelType;
    public ELimitType limitType;
    public EVictoryType victoryType;
    public int background;
    public int tutorial;

    public int perMove;
    public int itemMin;
    public int itemMax;
    public int limit;

    public int score1Star;
    public int score2Star;
    public int score3Star;

    /// <summary>
    /// Length of the block GetBytes produces. Offsets 0–7 hold the eight single-byte fields, and
    /// limit and the three star scores follow as 4-byte integers at offsets 8, 12, 16 and 20.
    /// LevelData.LoadBytes rejects a setting block shorter than this.
    /// </summary>
    public static readonly int ByteSize = 24;

    /// <summary>
    /// The JSON reader defaults a missing limitType to NoLimit, not to the MoveLimit set here.
    /// </summary>
    public void Clear()
    {
        this.levelType = ELevelType.ScoreAttack;
        this.limitType = ELimitType.MoveLimit;
        this.victoryType = EVictoryType.Score;
        this.background = 0;
        this.tutorial = 0;

        this.perMove = 0;
        this.itemMin = 0;
        this.itemMax = 0;
        this.limit = 0;

        this.score1Star = 0;
        this.score2Star = 0;
        this.score3Star = 0;
    }

    /// <summary>
    /// The first eight fields are cast to one byte, so only values 0–255 survive the round trip; a
    /// background of 300 is stored as 44. The integers use BitConverter in the platform byte order,
    /// and the reader uses the same class.
    /// </summary>
    public byte[] GetBytes() {
        byte[] limit = System.BitConverter.GetBytes(this.limit);
        byte[] score1Star = System.BitConverter.GetBytes(this.score1Star);
        byte[] score2Star = System.BitConverter.GetBytes(this.score2Star);
        byte[] score3Star = System.BitConverter.GetBytes(this.score3Star);

        byte[] bytes = new byte[limit.GetLength(0) + score1Star.GetLength(0) + score2Star.GetLength(0) + score3Star.GetLength(0) + 8];
        bytes[0] = (byte) this.levelType;
        bytes[1] = (byte) this.limitType;
        bytes[2] = (byte) this.victoryType;
        bytes[3] = (byte) this.background;
        bytes[4] = (byte) this.tutorial;
        bytes[5] = (byte) this.perMove;
        bytes[6] = (byte) this.itemMin;
        bytes[7] = (byte) this.itemMax;

        for (int i = 0; i < limit.GetLength(0); i++) {
            bytes[8 + i] = limit[i];
        }

        for (int i = 0; i < score1Star.GetLength(0); i++) {
            bytes[8 + i + limit.GetLength(0)] = score1Star[i];
        }

        // All the int arrays are 4 bytes long, so these offset sums place score2Star at 16 and
        // score3Star at 20, which matches the reader.
        for (int i = 0; i < score2Star.GetLength(0); i++) {
            bytes[8 + i + limit.GetLength(0) + score2Star.GetLength(0)] = score2Star[i];
        }

        for (int i = 0; i < score3Star.GetLength(0); i++) {
            bytes[8 + i + limit.GetLength(0) + score2Star.GetLength(0) + score3Star.GetLength(0)] = score3Star[i];
        }

        return bytes;
    }

    public JSONObject GetJSON() {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("levelType", this.levelType.ToString());
        json.AddField("limitType", this.limitType.ToString());
        json.AddField("victoryType", this.victoryType.ToString());
        json.AddField("background", this.background);
        json.AddField("tutorial", this.tutorial);
        json.AddField("perMove", this.perMove);
        json.AddField("itemMin", this.itemMin);
        json.AddField("itemMax", this.itemMax);
        json.AddField("limit", this.limit);
        json.AddField("score1Star", this.score1Star);
        json.AddField("score2Star", this.score2Star);
        json.AddField("score3Star", this.score3Star);

        return json;
    }

    /// <summary>
    /// Missing keys fall back to ScoreAttack, NoLimit, Score or zero. Numbers arrive as doubles and
    /// are truncated by the int cast. Enum.Parse throws if a string that is present names no enum
    /// member.
    /// </summary>
    public static LevelSetting ToLevelSetting(JSONObject obj) {
        LevelSetting levelSetting = new LevelSetting();
        levelSetting.levelType = (ELevelType)System.Enum.Parse(typeof(ELevelType), obj.GetFieldString("levelType", ELevelType.ScoreAttack.ToString()));
        levelSetting.limitType = (ELimitType)System.Enum.Parse(typeof(ELimitType), obj.GetFieldString("limitType", ELimitType.NoLimit.ToString()));
        levelSetting.victoryType = (EVictoryType)System.Enum.Parse(typeof(EVictoryType), obj.GetFieldString("victoryType", EVictoryType.Score.ToString()));
        levelSetting.background = (int)obj.GetFieldNumber("background", 0d);
        levelSetting.tutorial = (int)obj.GetFieldNumber("tutorial", 0d);
        levelSetting.perMove = (int)obj.GetFieldNumber("perMove", 0d);
        levelSetting.itemMin = (int)obj.GetFieldNumber("itemMin", 0d);
        levelSetting.itemMax = (int)obj.GetFieldNumber("itemMax", 0d);
        levelSetting.limit = (int)obj.GetFieldNumber("limit", 0d);
        levelSetting.score1Star = (int)obj.GetFieldNumber("score1Star", 0d);
        levelSetting.score2Star = (int)obj.GetFieldNumber("score2Star", 0d);
        levelSetting.score3Star = (int)obj.GetFieldNumber("score3Star", 0d);

        return levelSetting;
    }

    /// <summary>
    /// Expects at least 24 bytes in the GetBytes layout; a shorter array throws
    /// IndexOutOfRangeException. The enum casts accept any byte, even one with no named member.
    /// </summary>
    public static LevelSetting ToLevelSetting(byte[] byteList) {
        LevelSetting levelSetting = new LevelSetting();
        levelSetting.levelType = (ELevelType)byteList[0];
        levelSetting.limitType = (ELimitType)byteList[1];
        levelSetting.victoryType = (EVictoryType)byteList[2];
        levelSetting.background = byteList[3];
        levelSetting.tutorial = byteList[4];
        levelSetting.perMove = byteList[5];
        levelSetting.itemMin = byteList[6];
        levelSetting.itemMax = byteList[7];

        // One scratch buffer serves all four integers, and each copy overwrites all four bytes
        // before ToInt32 reads it.
        byte[] tempBytes = new byte[4];
        for (int i = 0; i < 4; i++) {
            tempBytes[i] = byteList[i + 8];
        }
        levelSetting.limit = System.BitConverter.ToInt32(tempBytes, 0);

        for (int i = 0; i < 4; i++) {
            tempBytes[i] = byteList[i + 12];
        }
        levelSetting.score1Star = System.BitConverter.ToInt32(tempBytes, 0);

        for (int i = 0; i < 4; i++) {
            tempBytes[i] = byteList[i + 16];
        }
        levelSetting.score2Star = System.BitConverter.ToInt32(tempBytes, 0);

        for (int i = 0; i < 4; i++) {
            tempBytes[i] = byteList[i + 20];
        }
        levelSetting.score3Star = System.BitConverter.ToInt32(tempBytes, 0);

        return levelSetting;
    }
}
