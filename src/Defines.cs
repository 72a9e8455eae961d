/*
 * Defines the value types that make up a stored level and converts each to and from two formats: a
 * compact byte array and a JSONObject tree. Larger types build their output from smaller ones.
 * GameLevel, PuzzleRate and VictoryCondition embed the fixed-size bytes or JSON of PuzzlePiece,
 * and GridInfo embeds the variable-length output of GridProperties for each cell. Byte decoders
 * take sizes from the caller rather than from the bytes, so the caller must pass back the same
 * piece size and grid dimensions that were used to encode. Grids are written row by row, with y
 * outer and x inner, in both formats.
 */
using UnityEngine;

/// <summary>
/// Marking the class serializable lets Unity store and show the nested sprite array as a field of
/// another object.
/// </summary>
[System.Serializable]
public class SpriteArray
{
    public Sprite[] sprites;
}

/// <summary>
/// Holds the set of cell types for one grid cell. Its byte form has no header and uses one byte per
/// entry, so the length must come from outside; GridInfo writes it.
/// </summary>
public struct GridProperties
{
    public CList<EGridType> gTypes;

    /// <summary>
    /// Counts one byte per entry and treats a null list as empty, so GridInfo can size its buffer
    /// even for cells that were never filled.
    /// </summary>
    public int ByteSize
    {
        get
        {
            if (gTypes == null)
                return 0;

            return gTypes.Count;
        }
    }
    public byte[] GetBytes()
    {        
        if (gTypes == null)
            return new byte[0];
        byte[] bytes = new byte[gTypes.Count];
        // Sorting first makes the output independent of the order in which types were added, so
        // the same set always produces the same bytes.
        gTypes.Sort();
        for (int i = 0; i < gTypes.Count; i++)
            bytes[i] = (byte)gTypes[i];

        return bytes;
    }
    public JSONObject GetJSON()
    {
        JSONObject obj = new JSONObject(JSONObject.Type.ARRAY);
        if (gTypes == null)
            return obj;
        gTypes.Sort();
        for (int i = 0; i < gTypes.Count; i++)
        {
            JSONObject obj2 = new JSONObject(JSONObject.Type.STRING);
            // Member names are stored rather than numbers, so the JSON stays readable by name.
            obj2.str = gTypes[i].ToString();

            obj.Add(obj2);
        }

        return obj;
    }

    public static GridProperties ToGridProperties(JSONObject obj)
    {
        GridProperties newProperties = new GridProperties();
        newProperties.gTypes = new CList<EGridType>();

        for (int i = 0; i < obj.list.Count; i++)
        {
            // Enum.Parse throws on any string that is not a member name of EGridType. The list is
            // kept in file order and is not sorted again here.
            newProperties.gTypes.Add((EGridType)System.Enum.Parse(typeof(EGridType), ((JSONObject)obj.list[i]).str));
        }

        return newProperties;
    }

    public static GridProperties ToGridProperties(byte[] byteList)
    {
        GridProperties newProperties = new GridProperties();
        newProperties.gTypes = new CList<EGridType>();

        // Every byte becomes one entry, so an empty array gives an empty but non-null list.
        for (int i = 0; i < byteList.GetLength(0); i++)
        {
            newProperties.gTypes.Add((EGridType)byteList[i]);
        }

        return newProperties;
    }
}

public struct PuzzleRate
{
    public PuzzlePiece piece;
    public int min;
    public int max;
    public int rate;

    public PuzzleRate(PuzzlePiece newPiece, int newMin, int newMax, int newRate)
    {
        piece = newPiece;
        min = newMin;
        max = newMax;
        rate = newRate;
    }

    public static int ByteSize
    {
        get
        {
            // Three single bytes follow the piece, so with the current piece size this is 3 + 3 =
            // 6.
            return PuzzlePiece.ByteSize + 3;
        }
    }
    public byte[] GetBytes()
    {
        byte[] pieceBytes = piece.GetBytes();
        byte[] bytes = new byte[pieceBytes.GetLength(0) + 3];
        for (int i = 0; i < pieceBytes.GetLength(0); i++)
        {
            bytes[i] = pieceBytes[i];
        }

        // After the piece, the bytes come in the order rate, min, max, which differs from the
        // field order; the decoder below reads the same order. Each value wraps modulo 256, so a
        // rate of 300 is stored as 44.
        bytes[pieceBytes.GetLength(0)] = (byte)rate;
        bytes[pieceBytes.GetLength(0) + 1] = (byte)min;
        bytes[pieceBytes.GetLength(0) + 2] = (byte)max;

        return bytes;
    }
    public JSONObject GetJSON()
    {
        JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);

        obj.AddField("piece", piece.GetJSON());
        obj.AddField("min", min);
        obj.AddField("max", max);
        obj.AddField("rate", rate);

        return obj;
    }

    public static PuzzleRate ToPuzzleRate(JSONObject obj)
    {
        PuzzleRate newRate = new PuzzleRate();

        newRate.piece = PuzzlePiece.ToPuzzlePiece(obj.GetField("piece"));
        // Any missing field defaults to 0.
        newRate.min = (int)obj.GetFieldNumber("min", 0);
        newRate.max = (int)obj.GetFieldNumber("max", 0);
        newRate.rate = (int)obj.GetFieldNumber("rate", 0);

        return newRate;
    }

    /// <summary>
    /// puzzlePieceByteSize must match the size used when encoding. With 3, the layout is block,
    /// number, colour, rate, min, max.
    /// </summary>
    public static PuzzleRate ToPuzzleRate(byte[] byteList, int puzzlePieceByteSize)
    {
        PuzzleRate newRate = new PuzzleRate();
        byte[] pieceByteList = new byte[puzzlePieceByteSize];
        for (int i=0; i< puzzlePieceByteSize; i++)
        {
            pieceByteList[i] = byteList[i];
        }

        newRate.piece = PuzzlePiece.ToPuzzlePiece(pieceByteList);
        newRate.rate = byteList[puzzlePieceByteSize];
        newRate.min = byteList[puzzlePieceByteSize+1];
        newRate.max = byteList[puzzlePieceByteSize + 2];

        return newRate;
    }
}

public struct VictoryCondition
{
    public PuzzlePiece piece;
    public int numValue;

    public static int ByteSize
    {
        get
        {
            // One byte for numValue follows the piece bytes, and numValue wraps modulo 256 in this
            // form.
            return PuzzlePiece.ByteSize + 1;
        }
    }
    public byte[] GetBytes()
    {
        byte[] pieceBytes = piece.GetBytes();
        byte[] bytes = new byte[pieceBytes.GetLength(0) + 1];
        for (int i=0; i<pieceBytes.GetLength(0); i++)
        {
            bytes[i] = pieceBytes[i];
        }

        bytes[pieceBytes.GetLength(0)] = (byte)numValue;

        return bytes;
    }
    public JSONObject GetJSON()
    {
        JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);

        obj.AddField("piece", piece.GetJSON());
        obj.AddField("numValue", numValue);

        return obj;
    }

    public static VictoryCondition ToVictoryCondition(JSONObject obj)
    {
        VictoryCondition newCondition = new VictoryCondition();

        newCondition.piece = PuzzlePiece.ToPuzzlePiece(obj.GetField("piece"));
        newCondition.numValue = (int)obj.GetFieldNumber("numValue", 0);

        return newCondition;
    }

    /// <summary>
    /// The piece is read from the first puzzlePieceByteSize bytes, and numValue from the single
    /// byte right after them.
    /// </summary>
    public static VictoryCondition ToVictoryCondition(byte[] byteList, int puzzlePieceByteSize)
    {
        VictoryCondition newCondition = new VictoryCondition();
        byte[] pieceByteList = new byte[puzzlePieceByteSize];
        for (int i = 0; i < puzzlePieceByteSize; i++)
        {
            pieceByteList[i] = byteList[i];
        }

        newCondition.piece = PuzzlePiece.ToPuzzlePiece(pieceByteList);
        newCondition.numValue = byteList[puzzlePieceByteSize];

        return newCondition;
    }
}

public struct GameLevel
{
    public PuzzlePiece[,] background;
    public PuzzlePiece[,] middle;
    public PuzzlePiece[,] foreground;

    /// <summary>
    /// Each cell holds three pieces in back, middle, fore order, so a cell is ByteSize*3 = 9 bytes
    /// and cells run row by row. For a grid 4 wide, cell (1,2) starts at (2*4+1)*9 = 81: back at
    /// 81-83, middle at 84-86, fore at 87-89. Dimensions come only from background and are not
    /// written, so middle and foreground must be at least that large, and the reader must be given
    /// the width and height.
    /// </summary>
    public byte[] GetBytes()
    {
        byte[] bytes = new byte[PuzzlePiece.ByteSize * background.GetLength(1) * background.GetLength(0) * 3];
        for (int y = 0; y < background.GetLength(1); y++)
            for (int x = 0; x < background.GetLength(0); x++)
            {
                int index = (y * background.GetLength(0) + x) * PuzzlePiece.ByteSize * 3;
                byte[] backBytes = background[x, y].GetBytes();
                for (int i = 0; i < PuzzlePiece.ByteSize; i++)
                    bytes[index + i] = backBytes[i];

                byte[] midBytes = middle[x, y].GetBytes();
                for (int i = 0; i < PuzzlePiece.ByteSize; i++)
                    bytes[index + i + PuzzlePiece.ByteSize] = midBytes[i];

                byte[] foreBytes = foreground[x, y].GetBytes();
                for (int i = 0; i < PuzzlePiece.ByteSize; i++)
                    bytes[index + i + PuzzlePiece.ByteSize * 2] = foreBytes[i];
            }

        return bytes;
    }

    public JSONObject GetJSON()
    {
        JSONObject levelObj = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject grid = new JSONObject(JSONObject.Type.ARRAY);

        // The dimensions are stored so that ToGameLevel can allocate the three arrays before it
        // reads the grid.
        levelObj.AddField("x", background.GetLength(0));
        levelObj.AddField("y", background.GetLength(1));

        for (int y = 0; y < background.GetLength(1); y++)
        {
            JSONObject row = new JSONObject(JSONObject.Type.ARRAY);

            for (int x = 0; x < background.GetLength(0); x++)
            {
                JSONObject column = new JSONObject(JSONObject.Type.OBJECT);

                column.AddField("back", background[x, y].GetJSON());
                column.AddField("middle", middle[x, y].GetJSON());
                column.AddField("fore", foreground[x, y].GetJSON());

                row.Add(column);
            }

            grid.Add(row);
        }

        levelObj.AddField("grid", grid);

        return levelObj;
    }

    public static GameLevel ToGameLevel(JSONObject obj)
    {
        GameLevel gameLevel = new GameLevel();        
        
        // A missing x or y defaults to 0, which gives empty layers. Rows or columns in the grid
        // beyond these sizes would index past the arrays, and cells the grid leaves out keep
        // default-valued pieces.
        int x = (int)obj.GetFieldNumber("x", 0);
        int y = (int)obj.GetFieldNumber("y", 0);

        gameLevel.background = new PuzzlePiece[x, y];
        gameLevel.middle = new PuzzlePiece[x, y];
        gameLevel.foreground = new PuzzlePiece[x, y];

        JSONObject grid = obj.GetField("grid");

        if (grid != null)
        {
            for (int yi = 0; yi < grid.list.Count; yi++)
            {
                JSONObject row = (JSONObject)grid.list[yi];

                for (int xi = 0; xi < row.list.Count; xi++)
                {
                    JSONObject column = (JSONObject)row.list[xi];

                    gameLevel.background[xi, yi] = PuzzlePiece.ToPuzzlePiece(column.GetField("back"));
                    gameLevel.middle[xi, yi] = PuzzlePiece.ToPuzzlePiece(column.GetField("middle"));
                    gameLevel.foreground[xi, yi] = PuzzlePiece.ToPuzzlePiece(column.GetField("fore"));
                }
            }
        }

        return gameLevel;
    }

    /// <summary>
    /// Reads with the same stride as GetBytes, three pieces per cell in row-major order. byteList
    /// must hold at least xSize*ySize*3*puzzlePieceByteSize bytes.
    /// </summary>
    public static GameLevel ToGameLevel(byte[] byteList, int puzzlePieceByteSize, int xSize, int ySize)
    {
        GameLevel gameLevel = new GameLevel();  

        gameLevel.background = new PuzzlePiece[xSize, ySize];
        gameLevel.middle = new PuzzlePiece[xSize, ySize];
        gameLevel.foreground = new PuzzlePiece[xSize, ySize];
        
        for (int yi = 0; yi < ySize; yi++)
        {
            for (int xi = 0; xi < xSize; xi++)
            {
                // One buffer is reused for all three layers. This works because ToPuzzlePiece
                // copies the bytes into fields before the buffer is overwritten.
                byte[] pieceByteList = new byte[puzzlePieceByteSize];
                for (int i=0; i< puzzlePieceByteSize; i++)
                {
                    pieceByteList[i] = byteList[yi * xSize * puzzlePieceByteSize * 3 + xi * puzzlePieceByteSize * 3 + i];
                }
                gameLevel.background[xi, yi] = PuzzlePiece.ToPuzzlePiece(pieceByteList);

                for (int i = 0; i < puzzlePieceByteSize; i++)
                {
                    pieceByteList[i] = byteList[yi * xSize * puzzlePieceByteSize * 3 + xi * puzzlePieceByteSize * 3 + puzzlePieceByteSize + i];
                }
                gameLevel.middle[xi, yi] = PuzzlePiece.ToPuzzlePiece(pieceByteList);

                for (int i = 0; i < puzzlePieceByteSize; i++)
                {
                    pieceByteList[i] = byteList[yi * xSize * puzzlePieceByteSize * 3 + xi * puzzlePieceByteSize * 3 + 2 * puzzlePieceByteSize + i];
                }
                gameLevel.foreground[xi, yi] = PuzzlePiece.ToPuzzlePiece(pieceByteList);
            }
        }

        return gameLevel;
    }
}

public struct GridInfo
{
    public GridProperties[,] properties;

    /// <summary>
    /// Cells vary in length, so each is written as a count byte followed by that many type bytes,
    /// and a first pass sums these to size the array. A cell with two types followed by an empty
    /// cell gives 2, a, b, 0.
    /// </summary>
    public byte[] GetBytes()
    {
        int arraySize = 0;
        for (int yi = 0; yi < properties.GetLength(1); yi++)
        {
            for (int xi = 0; xi < properties.GetLength(0); xi++)
            {
                arraySize += 1 + properties[xi,yi].ByteSize;
            }
        }

        byte[] bytes = new byte[arraySize];
        int byteIndex = 0;

        for (int yi = 0; yi < properties.GetLength(1); yi++)
        {
            for (int xi = 0; xi < properties.GetLength(0); xi++)
            {
                // The count takes one byte, so this format holds at most 255 types per cell.
                bytes[byteIndex] = (byte)properties[xi, yi].ByteSize;
                byteIndex++;
                byte[] propBytes = properties[xi, yi].GetBytes();
                for (int i = 0; i < propBytes.GetLength(0); i++)
                {
                    bytes[byteIndex] = propBytes[i];
                    byteIndex++;
                }
            }
        }

        return bytes;
    }

    public JSONObject GetJSON()
    {
        JSONObject levelObj = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject grid = new JSONObject(JSONObject.Type.ARRAY);

        // As in GameLevel, the dimensions are written first so that the reader can allocate the
        // properties array before walking the rows.
        levelObj.AddField("x", properties.GetLength(0));
        levelObj.AddField("y", properties.GetLength(1));

        for (int y = 0; y < properties.GetLength(1); y++)
        {
            JSONObject row = new JSONObject(JSONObject.Type.ARRAY);

            for (int x = 0; x < properties.GetLength(0); x++)
            {
                JSONObject column = new JSONObject(JSONObject.Type.OBJECT);

                column.AddField("prop", properties[x, y].GetJSON());

                row.Add(column);
            }

            grid.Add(row);
        }

        levelObj.AddField("grid", grid);

        return levelObj;
    }

    public static GridInfo ToGridInfo(JSONObject obj)
    {
        GridInfo gameLevel = new GridInfo();

        // A null object yields an empty 0 by 0 grid instead of failing.
        if (obj == null)
        {
            gameLevel.properties = new GridProperties[0,0];
            return gameLevel;
        }

        int x = (int)obj.GetFieldNumber("x", 0);
        int y = (int)obj.GetFieldNumber("y", 0);

        gameLevel.properties = new GridProperties[x, y];

        JSONObject grid = obj.GetField("grid");

        if (grid != null)
        {
            for (int yi = 0; yi < grid.list.Count; yi++)
            {
                JSONObject row = (JSONObject)grid.list[yi];

                for (int xi = 0; xi < row.list.Count; xi++)
                {
                    JSONObject column = (JSONObject)row.list[xi];

                    gameLevel.properties[xi, yi] = GridProperties.ToGridProperties(column.GetField("prop"));
                }
            }
        }

        return gameLevel;
    }

    /// <summary>
    /// The bytes carry no dimensions, so xSize and ySize must match the encoder. Decoding moves
    /// byteIndex forward through the count-prefixed cells in row-major order, so one wrong count
    /// shifts every cell after it.
    /// </summary>
    public static GridInfo ToGridInfo(byte[] byteList, int xSize, int ySize)
    {
        GridInfo gameLevel = new GridInfo();

        gameLevel.properties = new GridProperties[xSize, ySize];

        int byteIndex = 0;
        for (int yi = 0; yi < ySize; yi++)
        {
            for (int xi = 0; xi < xSize; xi++)
            {
                int gridByteSize = byteList[byteIndex];
                byteIndex++;

                byte[] gridByteList = new byte[gridByteSize];

                for (int i = 0; i < gridByteSize; i++)
                {
                    gridByteList[i] = byteList[byteIndex + i];
                }
                
                gameLevel.properties[xi, yi] = GridProperties.ToGridProperties(gridByteList);
                byteIndex += gridByteSize;
            }
        }

        return gameLevel;
    }
}
