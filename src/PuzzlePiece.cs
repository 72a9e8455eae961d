/*
 * Holds one grid piece as a block type, a number and a colour. It supplies value equality, plus
 * the fixed three-byte form and the JSON form that the level structures embed.
 */
using UnityEngine;

public struct PuzzlePiece
{
    public EBlockType blockType;
    public int number;
    public EColorType colorType;

    public PuzzlePiece(EBlockType block, int num, EColorType color = EColorType.None)
    {
        blockType = block;
        number = num;
        colorType = color;
    }

    /// <summary>
    /// Every level encoder and decoder relies on this size, and GetBytes writes exactly this many
    /// bytes.
    /// </summary>
    public static readonly int ByteSize = 3;

    public override bool Equals(System.Object obj)
    {
        if (obj == null || GetType() != obj.GetType())
            return false;

        // Delegates to the == operator, so Equals and == always agree field by field.
        return (PuzzlePiece)obj == this;
    }

    public override int GetHashCode()
    {
        // Multiplies each field plus one, so equal pieces always get equal hashes. For example,
        // block 2, number 3, colour 1 gives 3*4*2 = 24, while different pieces can share a hash.
        return ((int)blockType + 1) * (number + 1) * ((int)colorType + 1);
    }

    public static PuzzlePiece BlankPiece()
    {
        return new PuzzlePiece(EBlockType.None, 0, EColorType.None);
    }

    public void Clear()
    {
        blockType = EBlockType.None;
        number = 0;
        colorType = EColorType.None;
    }

    public byte[] GetBytes()
    {
        byte[] bytes = new byte[ByteSize];
        bytes[0] = (byte)blockType;
        // number wraps modulo 256 in the byte form, so values above 255 do not round-trip.
        bytes[1] = (byte)number;
        bytes[2] = (byte)colorType;

        return bytes;
    }

    public JSONObject GetJSON()
    {
        JSONObject pieceObj = new JSONObject(JSONObject.Type.OBJECT);

        pieceObj.AddField("blockType", blockType.ToString());
        pieceObj.AddField("number", number);
        pieceObj.AddField("colorType", colorType.ToString());

        return pieceObj;
    }

    public static PuzzlePiece ToPuzzlePiece(JSONObject obj)
    {
        PuzzlePiece newPiece = new PuzzlePiece();

        // A missing field falls back to None or 0, and a string that is not a member name makes
        // Enum.Parse throw.
        newPiece.blockType = (EBlockType)System.Enum.Parse(typeof(EBlockType), obj.GetFieldString("blockType", "None"));
        newPiece.number = (int)obj.GetFieldNumber("number", 0);
        newPiece.colorType = (EColorType)System.Enum.Parse(typeof(EColorType), obj.GetFieldString("colorType", "None"));

        return newPiece;
    }

    public static PuzzlePiece ToPuzzlePiece(byte[] byteList)
    {
        PuzzlePiece newPiece = new PuzzlePiece();

        // Short arrays are accepted, and any field without a matching byte keeps its default
        // value.
        if (byteList.GetLength(0) > 0)
            newPiece.blockType = (EBlockType)byteList[0];
        if (byteList.GetLength(0) > 1)
            newPiece.number = (int)byteList[1];
        if (byteList.GetLength(0) > 2)
            newPiece.colorType = (EColorType)byteList[2];

        return newPiece;
    }
   
    public static bool operator ==(PuzzlePiece x, PuzzlePiece y)
    {
        return x.blockType == y.blockType && x.number == y.number && x.colorType == y.colorType;
    }

    public static bool operator !=(PuzzlePiece x, PuzzlePiece y)
    {
        return !(x.blockType == y.blockType && x.number == y.number && x.colorType == y.colorType);
    }
}
