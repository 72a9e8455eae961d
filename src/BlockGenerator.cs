/*
 * Picks new tiles by weighted chance: each constructor expands the level's rates into a byte table
 * where each rate's index appears as many times as its rate, so a uniform draw over the table
 * yields that rate with probability rate over total. genRates keeps its original order and is
 * never shrunk, so table entries stay valid indices into it; removal only strips entries from the
 * tables, and replacement swaps the piece in place. The per-block-type colour lists are built from
 * the same rates and read by RandomColor and HasColor. The regular table leaves out block types
 * named by victory conditions and is built only by the second constructor.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Used to generate the puzzle and power tiles.
/// Used for standard tiles with no RND rules.
/// </summary>
public class BlockGenerator
{
    //the rate data assigned from the specific collection that this BlockGenerator uses
    private byte[] weightTable;
    /// <summary>
    /// Built only by the constructor that takes victory conditions; it holds the same kind of rate
    /// indices as weightTable but omits rates whose block type is a goal.
    /// </summary>
    private byte[] regularWeightTable;
    /// <summary>
    /// Kept whole for the generator's lifetime: table entries index into it, so items are replaced
    /// but never removed.
    /// </summary>
    List<PuzzleRate> genRates = new List<PuzzleRate>();

    //the color types available for each block type generated
    //uses a PuzzleType as an index for the CList<EColorType>
    //like this: CList<EColorType> cList = colorTypes[(int)PuzzleType.Fire];
    public CList<EColorType>[] colorTypes = new CList<EColorType>[25];

    //CONSTRUCTOR  
    public BlockGenerator( List<PuzzleRate> rates )
    {
        // Copied into a separate list, so later edits by ReplaceRate don't change the caller's
        // list.
        genRates.AddRange( rates );

        //get the color types
        CreateColors( rates );

        //buildWeightTable
        int totalRate = 0;
        // Example: rates A=2 and B=3 give a total of 5 and a table {0,0,1,1,1}, so A comes up 2
        // times in 5.
        for( int ratesIndex = 0; ratesIndex < rates.Count; ratesIndex++ )
            totalRate += rates[ ratesIndex ].rate;

        weightTable = new byte[ totalRate ];

        //populate the weightTable
        int weightIndex = 0;
        // The byte loop counter is the rate's index in genRates, and that index is what each table
        // slot stores.
        for( byte i = 0; i < rates.Count; i++ )
        {
            for( int j = 0; j < rates[ (int)i ].rate; j++ )
            {
                weightTable[ weightIndex ] = i;
                weightIndex++;
            }
        }
    }

    public BlockGenerator( List<PuzzleRate> rates, List<VictoryCondition> vic )
    {
        genRates.AddRange( rates );
        CList<EBlockType> victoryTypes = new CList<EBlockType>();

        //get the victory condition types
        CreateColors( rates );

        // Collects each goal block type once; several conditions on the same type add nothing
        // more.
        for( int victoryIndex = 0; victoryIndex < vic.Count; victoryIndex++ )
            if( !victoryTypes.Contains( vic[ victoryIndex ].piece.blockType ) )
                victoryTypes.Add( vic[ victoryIndex ].piece.blockType );

        //buildWeightTable
        int totalRate = 0;
        int totalRegularRate = 0;
        for( int ratesIndex = 0; ratesIndex < rates.Count; ratesIndex++ )
        {
            totalRate += rates[ ratesIndex ].rate;
            // Every rate counts toward the full table, but only rates whose block type is not a
            // goal count toward the regular table; for rates X=4 and Y=1 where Y's block type is a
            // goal, the totals are 5 and 4.
            if( !victoryTypes.Contains( rates[ ratesIndex ].piece.blockType ) )
                totalRegularRate += rates[ ratesIndex ].rate;
        }

        weightTable = new byte[ totalRate ];
        regularWeightTable = new byte[ totalRegularRate ];

        //populate the weightTable
        int weightIndex = 0;
        int regularWeightIndex = 0;
        for( byte i = 0; i < rates.Count; i++ )
        {
            for( int j = 0; j < rates[ (int)i ].rate; j++ )
            {
                // Each slot goes into the full table, and also into the regular table when its
                // block type is not a goal, so both tables keep the same index order.
                if( !victoryTypes.Contains( rates[ (int)i ].piece.blockType ) )
                {
                    regularWeightTable[ regularWeightIndex ] = i;
                    regularWeightIndex++;
                }
                
                weightTable[ weightIndex ] = i;
                weightIndex++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the list of available colors for sources that use this blockGenerator.
    /// </summary>
    public void RebuildColors()
    {
        // Lists are emptied, not set to null, so a block type whose list existed before still has
        // a list here, refilled only if genRates still holds a positive rate for it.
        for( int i = 0; i < 25; i++ )
        {
            if( colorTypes[ i ] != null )
                colorTypes[ i ].Clear();
        }

        // Rebuilds from genRates, so colours of pieces swapped in by ReplaceRate only show up
        // after this call.
        CreateColors( genRates );
    }

    /// <summary>
    /// Create Color Lists
    /// Given a list of differently-colored puzzle tiles,
    /// have i ready and available to hand the colors back out to the callers
    /// </summary>
    /// <param name="rates">List<PuzzleRate> A collection to determine what sort of list the color types is going to be</param>
    public void CreateColors( List<PuzzleRate> rates )
    {
        //loop through the list of allTiles
        for( int i = 0; i < rates.Count; i++ )
        {
            //if the index is null, create the Clist
            if( colorTypes[ (int)( rates[ i ].piece.blockType ) ] == null )
                colorTypes[ (int)( rates[ i ].piece.blockType ) ] = new CList<EColorType>();

            //check to see if this data's color type already exists as an index for this data's block type
            //add it if it does not
            if( !colorTypes[ (int)rates[ i ].piece.blockType ].Contains( rates[ i ].piece.colorType ) )
            {
                // A zero-rate entry still creates its block type's list but adds no colour, since
                // such a tile is never drawn; colours are only appended, so calling this again
                // without clearing keeps the old ones.
                if( rates[ i ].rate > 0 )
                    colorTypes[ (int)rates[ i ].piece.blockType ].Add( rates[ i ].piece.colorType );
            }
        }
    }

    /// <summary>
    /// Generate the next puzzle piece.
    /// </summary>
    public PuzzlePiece Generate()
    {
        //get the next random tile from the weight list
        //get a random index between 0 and the length of the weighting list
        //use that to access the weighting list and determine the type tile to generate next
        PuzzleRate rate = genRates[ weightTable[ Random.Range( 0, weightTable.GetLength( 0 ) ) ] ];
        // A drawn Hammer is still returned this time, but every Hammer rate is then stripped from
        // both tables, so no further Hammer is drawn from either table.
        if( rate.piece.blockType == EBlockType.Hammer )
            RemoveRate( EBlockType.Hammer );

        //return the puzzle piece
        return rate.piece;
    }

    /// <summary>
    /// Generate the next regular puzzle piece.
    /// </summary>
    public PuzzlePiece GenerateRegular()
    {
        //get the next random tile from the weight list
        //get a random index between 0 and the length of the weighting list
        //use that to access the weighting list and determine the type tile to generate next
        PuzzleRate rate = genRates[ regularWeightTable[ Random.Range( 0, regularWeightTable.GetLength( 0 ) ) ] ];
        // Same one-shot rule as Generate: a Hammer drawn here also removes Hammers from the full
        // table.
        if( rate.piece.blockType == EBlockType.Hammer )
            RemoveRate( EBlockType.Hammer );

        //return the puzzle piece
        return rate.piece;
    }

    /// <summary>
        /// Generates a random EColorType from the available types for 
        /// the given PuzzleType.
        /// </summary>
        /// <returns>EColorType.None if the given PuzzleType does not exist in this RND set</returns>
        /// <param name="blockType">The PuzzleType to base the returned EColorType on.</param>
        public EColorType RandomColor( EBlockType blockType )
        {
            //if the index is null or empty, return None
            if( colorTypes[ (int)blockType ] == null || colorTypes[ (int)blockType ].Count == 0 )
                return EColorType.None;

            // Random.Range with int bounds excludes the upper bound, so each listed colour has an
            // equal chance.
            return colorTypes[ (int)blockType ][ Random.Range( 0, colorTypes[ (int)blockType ].Count ) ];
        }

        /// <summary>
        /// Removes all indices of item from array.
        /// </summary>
        public void ListRemoveAll<T>( List<T> list, T item )
        {
            // A null list is left alone; otherwise each List.Remove drops the first match and
            // returns true, so the empty-bodied loop repeats until no copy is left.
            if( (object)list == null )
                return;

            while( list.Remove( item ) );
        }

        /// <summary>
        /// Removes all indices of item from array.
        /// </summary>
        public byte[] ByteArrayRemoveAll( byte[] array, byte item )
        {
            // Passing null through lets the RemoveRate overloads run on a generator that never
            // built regularWeightTable.
            if( array == null )
                return null;

            // Two passes: count matches to size the result exactly, then copy the rest in order;
            // {0,0,1,1,1} without 0 gives {1,1,1}.
            int counter = 0;
            for( int i = 0; i < array.GetLength( 0 ); i++ )
                if( array[ i ] == item )
                    counter++;

            byte[] newArray = new byte[ array.GetLength( 0 ) - counter ];
            int newIndex = 0;

            for( int i = 0; i < array.GetLength( 0 ); i++ )
                if( array[ i ] != item )
                {
                    newArray[ newIndex ] = array[ i ];
                    newIndex++;
                }

            return newArray;
        }

        /// <summary>
        /// Removes the rate from this BlockGenerator instance. The effect is that the block represented
        /// by the rate will no longer be generated at any point afterward.
        /// </summary>
        /// <param name="rate">The PuzzleRate that's corresponding block will no longer be generated</param>
        public void RemoveRate( PuzzleRate rate )
        {
            // Uses the rate's first position in genRates as the byte to strip from the tables;
            // genRates itself is left intact, so other indices keep pointing at the right rates.
            if( genRates.Contains( rate ) )
            {
                weightTable = ByteArrayRemoveAll( weightTable, (byte)genRates.IndexOf( rate ) );
                regularWeightTable = ByteArrayRemoveAll( regularWeightTable, (byte)genRates.IndexOf( rate ) );
            }
        }

        /// <summary>
        /// Removes any rates which are the same block as the given type. The effect is that the block represented
        /// by the rate will no longer be generated at any point afterward.
        /// </summary>
        /// <param name="removeType">The corresponding block will no longer be generated</param>
        public void RemoveRate( EBlockType removeType )
        {
            // Checks every rate, since several rates, such as different colours, can share one
            // block type.
            for( byte i = 0; i < genRates.Count; i++ )
            {
                PuzzleRate rate = genRates[ i ];
                if( rate.piece.blockType == removeType )
                {
                    weightTable = ByteArrayRemoveAll( weightTable, i );
                    regularWeightTable = ByteArrayRemoveAll( regularWeightTable, i );
                }
            }
        }

        /// <summary>
        /// Removes any rates which are the same block as the given types. The effect is that the block represented
        /// by the rate will no longer be generated at any point afterward.
        /// </summary>
        /// <param name="removeTypes">The corresponding block will no longer be generated</param>
        public void RemoveRate( CList<EBlockType> removeTypes )
        {
            // Like the single-type overload, but any rate whose block type is in removeTypes loses
            // all its table slots.
            for( byte i = 0; i < genRates.Count; i++ )
            {
                PuzzleRate rate = genRates[ i ];
                if( removeTypes.Contains( rate.piece.blockType ) )
                {
                    weightTable = ByteArrayRemoveAll( weightTable, i );
                    regularWeightTable = ByteArrayRemoveAll( regularWeightTable, i );
                }
            }
        }

        /// <summary>
        /// Replaces the rate from this BlockGenerator instance. The effect is that the block represented
        /// by the rate will no longer be generated at any point afterward.
        /// </summary>
        /// <param name="find">The PuzzleRate that will be removed.</param>
        /// <param name="replace">The PuzzleRate that replace what is being removed.</param>
        public void ReplaceRate( PuzzlePiece find, PuzzlePiece replace )
        {
            // Only the first entry whose piece equals find by == is replaced; min, max and rate
            // carry over, and the tables need no change because they store the index, not the
            // piece.
            for( byte i = 0; i < genRates.Count; i++ )
            {
                if( genRates[ i ].piece == find )
                {
                    genRates[ i ] = new PuzzleRate(replace, genRates[ i ].min, genRates[ i ].max, genRates[ i ].rate );
					return;
                }
            }
        }

        /// <summary>
        /// Determines if the given PuzzleType has the given EColorType.
        /// </summary>
        /// <returns><c>true</c> if the PuzzleType has the given EColorType; otherwise, <c>false</c>.</returns>
        /// <param name="cType">C type.</param>
        /// <param name="bType">B type.</param>
        public bool HasColor( EColorType cType, EBlockType bType = EBlockType.RegularTile )
        {
            // A block type that never appeared in the rates has no list and reports false rather
            // than throwing.
            if( colorTypes[ (int)bType ] == null )
                return false;

            return colorTypes[ (int)bType ].Contains( cType );
        }
    }
