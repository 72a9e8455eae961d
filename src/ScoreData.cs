/*
 * Inspector-editable point values for tiles and items, one public int per kind, kept on a
 * component so that other scripts can read them from a scene object.
 */
using UnityEngine;

public class ScoreData : MonoBehaviour {
	public int baseTileValue = 10;
	public int powerTileCasualtyValue = 250;
	public int MudPool = 250;
	
	public int Vine = 30;
	public int BlockofIce = 30;
	public int CreepingRoot = 30;
	public int CursedRoots = 30;
	
	public int Flowers = 100;
	public int Mushrooms = 100;
	public int PileofLeaves = 100;
	public int QuakeTile = 2500;
	public int Hourglass = 10;
	public int Item = 2500;
	public int Firework = 500;
	public int PowerTileGen = 500;
	public int LorvalorItem = 2500;
	
	public int CropTile=100;
}
