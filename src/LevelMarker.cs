/*
 * Holds a map marker's level state, type, number, stars, marker state and challenge flag. Modified
 * is set whenever a setter changes a value, and nothing in this class clears it.
 */
using UnityEngine;
using System;

public class LevelMarker : MonoBehaviour
{
	//Manages the level state of client.
	public enum LevelState{Inactive, Activating, Active, Completed};
	
	
	[NonSerialized]
	public bool Modified;
	
	private LevelState _LState = LevelState.Inactive;
	public LevelState LState
	{
		get
		{
			return _LState;
		}
		set
		{
			// State only moves forward through Inactive, Activating, Active and Completed;
			// assigning an earlier state is ignored.
			if(_LState < value)
			{
				_LState = value;
				Modified = true;
			}
		}
	}
	
	public ELevelType LType; //Specifies a level type
	public  Transform StandingPoint; //Used for stand-alone connectors
	
	private int _LevelNumber = 0;
	private int _StarNumber = 0;
	
	public int LevelNumber{
		get{ return _LevelNumber; }
		set{
			if(_LevelNumber != value)
			{
				_LevelNumber = value;
				Modified = true;
			}
		}
	}
	
	public int StarNumber{
		get{ return _StarNumber; }
		set{
			if(_StarNumber != value)
			{
				_StarNumber = value;
				Modified = true;
			}
		}
	}
	
	private EMarkerState _MState = EMarkerState.Blank;
	public EMarkerState MState
	{
		get
		{
			return _MState;
		}
		set
		{
			if(_MState != value)
			{
				// Born is stored as Active, so assigning Born to a marker that is already Active
				// still sets Modified.
				if(value == EMarkerState.Born)
					_MState = EMarkerState.Active;
				else
					_MState = value;
				
				Modified = true;
			}
		}
	}
	
	
	private bool _Challenge;
	public bool Challenge{
		get{ return _Challenge; }
		set{
			if(_Challenge != value)
			{
				_Challenge = value;
				Modified = true;
			}
		}
	}
	
	[NonSerialized]
	public string FriendID;
	
	void Update ()
	{
	}
}
