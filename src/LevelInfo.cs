/*
 * Holds per-level progress as parallel arrays indexed by level number, sized once from LevelList
 * at construction, plus the currently selected level that the parameterless methods act on.
 * SetSelectLevel must be called before those methods, since SelectedIndex starts at -1. Save
 * writes the arrays to JSON and Load restores them entry by entry. Sync merges a second copy by
 * keeping the larger score, stars and state.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelInfo
{
	//	===============================================================

	//	Level State
	public enum LevelState
	{
		/// <summary>
		/// Order matters: Sync compares states with &gt;, so a later member always wins a merge,
		/// and Save stores the numeric value under "lc". Reordering or inserting members would
		/// change both.
		/// </summary>
		Inactive = 0,
		NotAttempted,
		Attempted,
		Complete
	}

	//	===============================================================

	//	If the currently selected level is a challenge
	public bool SelectedLevelIsChallenge;

	//	Names of levels
	List<string> levelNames = new List<string>();

	// Index of selected level
	public int SelectedIndex = -1;

	//	Level Data
	LevelState[] levelState;							//	Level State
	/// <summary>
	/// Every array here has one slot per name in levelNames, and the same index means the same
	/// level in all of them.
	/// </summary>
	int[] levelScores;									//	Level Score
	int[] levelNumOfTimesPlayed;						//	Number of times the level was played
	int[] levelNumOfTimesCompleted;						//	Number of times the level was completed
	int[] levelMaxStarsEarned;							//  The highest number of stars you have earned on this level
    /// <summary>
    /// Not saved or loaded, so it lasts only for this instance.
    /// </summary>
    int mostRecentScore; //Meant to show your most recent score in the level summary screen

    //	===============================================================

    //	Constructor
    public LevelInfo()
	{
		//	Level Names
		for(int i = 0; i < LevelList.getDataCount(); i++)
		{
			// The level count is fixed here, and levels added to LevelList afterwards get no
			// slots.
			levelNames.Add(LevelList.getData( i ).levelName);
		}

		//	Level Data
		levelState = new LevelState[levelNames.Count];
		levelScores = new int[levelNames.Count];
		levelNumOfTimesPlayed = new int[levelNames.Count];
		levelNumOfTimesCompleted = new int[levelNames.Count];
		levelMaxStarsEarned = new int[levelNames.Count];
	}

	//	===============================================================

	//	Get the selected level name
	public string GetSelectedLevelName()
	{
		// Returns null when nothing is selected (-1) or when the index is past the last level.
		if(SelectedIndex >= 0 && levelNames.Count > SelectedIndex)
			return LevelList.getData( SelectedIndex ).levelName;

		return null;
	}

	//	===============================================================

	//	Get the selected level index
	public int GetSelectedLevelIndex()
	{
		return SelectedIndex;
	}

	//	===============================================================

    //Returns true if user is playing a special challenge level
	public bool IsSelectedLevelAChallenge()
	{
		return SelectedLevelIsChallenge;
	}

	//	===============================================================

	//	Set the selected level
	public void SetSelectLevel(int number)
	{
		SelectedIndex = number;

		// The challenge flag is recomputed on every selection, so it is true only while the
		// selected index equals GameData.Instance.CurrentChallengeLevel.
		SelectedLevelIsChallenge = (number == GameData.Instance.CurrentChallengeLevel);
    }

	//	===============================================================

	//	Get if level is complete
	public bool IsLevelComplete(int levelIndex)
	{
		return levelState[levelIndex] == LevelState.Complete;
	}

	//	===============================================================

	//	Gets the level number of the highest level completed
	public int GetHighestLevelComplete()
	{
		// Scans every level and keeps the last complete index, so gaps are ignored. States
		// Complete, Attempted, Complete give 2, and no complete level gives -1.
		int highestLevelComplete = -1;
		for(int i = 0; i < levelState.Length; i++)
		{
			if(IsLevelComplete(i))
				highestLevelComplete = i;
		}
		return highestLevelComplete;
	}

	//	===============================================================

	//	Get the current level state
	public LevelState GetLevelState(int levelIndex)
	{
		return levelState[levelIndex];
	}

	//	===============================================================

	public LevelState GetLevelState()
	{
		// Indexes with SelectedIndex directly, so a level must be selected first.
		return levelState[SelectedIndex];
	}

	//	===============================================================

	//	Set the current level state
	public void SetLevelState(LevelState state)
	{
		levelState[SelectedIndex] = state;
	}

	//	===============================================================

	//	Set the current level state
	public void SetLevelState(int levelIndex, LevelState state)
	{
		levelState[levelIndex] = state;
	}

	//	===============================================================

	//	Set the current level score
	//	 upload: If you can and wish to upload the scores to your online highscores
	public void SetLevelHighscore(int score, bool upload = true)
	{
		// Unlike the overload below, this one does nothing at all when no level is selected.
		if( SelectedIndex < 0 )
			return;

		// Only a better score replaces the stored one: stored 800 and score 650 keeps 800. The
		// upload below still runs either way.
		if(levelScores[SelectedIndex] < score)
			levelScores[SelectedIndex] = score;

		//Upload score
		if( upload )
			GameData.Instance.GetSocialManager().uploadHighScore( SelectedIndex );

	}

	//	===============================================================

	//	Set the current level score
	//	 upload: If you can and wish to upload the scores to your online highscores
	public void SetLevelHighscore(int levelIndex, int score, bool upload = true)
	{
		if(levelScores[levelIndex] < score)
			levelScores[levelIndex] = score;

		//Upload score
		if( upload )
			GameData.Instance.GetSocialManager().uploadHighScore( levelIndex );

	}

	//	===============================================================

	//	Get the current level score
	public int GetLevelHighscore(int levelIndex)
	{
		// A negative index returns -1 instead of doing an array lookup.
		if( levelIndex < 0 )
			return -1;
		
		return levelScores[levelIndex];
	}

	//	===============================================================

	//	Get the current level score
	public int GetLevelHighscore()
	{
		return levelScores[SelectedIndex];
	}

	//	===============================================================

	//	Increment the number of times level was played
	public void IncrementLevelNumOfTimesPlayed()
	{
		levelNumOfTimesPlayed[SelectedIndex]++;
	}

	//	===============================================================

	//	Get the number of times the level was played
	public int GetLevelNumOfTimesPlayed(int levelIndex)
	{
		return levelNumOfTimesPlayed[levelIndex];
	}

	//	===============================================================

	//	Increment the number of times level was completed
	public void IncrementLevelNumOfTimesCompleted()
	{
		levelNumOfTimesCompleted[SelectedIndex]++;
	}

	//	===============================================================

	//	Get the number of times the level was completed
	public int GetLevelNumOfTimesCompleted(int levelIndex)
	{
		return levelNumOfTimesCompleted[levelIndex];
	}

	//	===============================================================

	public void SetLevelNumOfStarsEarned(int starsNum)
	{
	    // Overwrites the stored value, so a lower star count replaces a higher one here. Only Sync
	    // keeps the larger of two values.
	    levelMaxStarsEarned[SelectedIndex] = starsNum;
	}

	//	===============================================================

	public int GetLevelNumOfStarsEarned(int levelIndex)
	{
		return levelMaxStarsEarned[levelIndex];
	}

	//	===============================================================

	public int MostRecentScore
	{
		get { return mostRecentScore; }
		set { mostRecentScore = value; }
	}

	//	===============================================================
	//	Serialization

	//	Save
	public JSONObject Save()
	{
		// Each array is written in level order so Load can match entries by position.
		var node = new JSONObject(JSONObject.Type.OBJECT);

		//	Levels
		var levelsScores = new JSONObject(JSONObject.Type.ARRAY);
		var levelLocks = new JSONObject(JSONObject.Type.ARRAY);
		var levelStars = new JSONObject(JSONObject.Type.ARRAY);
		var levelTimesPlayed = new JSONObject(JSONObject.Type.ARRAY);
		var levelTimesCompleted = new JSONObject(JSONObject.Type.ARRAY);

		for (int i = 0; i < levelScores.Length; i++)
		{
			levelsScores.Add( levelScores[i] );
			levelLocks.Add( (int)levelState[i] );
			levelStars.Add( levelMaxStarsEarned[i] );
			levelTimesPlayed.Add( levelNumOfTimesPlayed[i] );
			levelTimesCompleted.Add( levelNumOfTimesCompleted[i] );
		}

		node.AddField("hs", levelsScores);		//	High Scores
		node.AddField("lc", levelLocks);		//	Level States
		node.AddField("lm", levelStars);		//	Stars Earned
		node.AddField("ltp", levelTimesPlayed);		//	Times Played
		node.AddField("ltc", levelTimesCompleted);		//	Times Completed

		return node;
	}

	//	Load
	public void Load(JSONObject node)
	{
		if (node != null)
		{
			var levelsScores = node.GetField("hs");
			var levelStates = node.GetField("lc");
			var levelStars = node.GetField("lm");
			var levelPlays = node.GetField("ltp");
			var levelCompletes = node.GetField("ltc");

			// Reads by position for as many levels as both the save and the current list hold, so
			// levels added since the save keep their defaults. Extra saved entries are ignored.
			for (int i = 0; i < levelScores.Length && i < levelsScores.list.Count; i++)
			{
				levelScores[i] = (int)levelsScores[i].n;

				// Any exception while reading a state entry leaves that level Inactive. The other
				// fields read in this loop have no such fallback.
				try
				{
					levelState[i] = (LevelState)(int)levelStates[i].n;
				}
				catch (System.Exception)
				{
					levelState[i] = LevelState.Inactive;
				}

				levelMaxStarsEarned[i] = (int)levelStars[i].n;

				levelNumOfTimesPlayed[i] = (int)levelPlays[i].n;
				levelNumOfTimesCompleted[i] = (int)levelCompletes[i].n;
			}
		}
	}

	//	Sync
	public void Sync(JSONObject node)
	{
		if (node != null)
		{
			var levelsScores = node.GetField("hs");
			var levelStates = node.GetField("lc");
			var levelStars = node.GetField("lm");

			// Only scores, states and stars are merged; play and completion counts keep their
			// local values.
			for (int i = 0; i < levelScores.Length && i < levelsScores.list.Count; i++)
			{
				//	Use the HIGHEST score EVER.
				levelScores[i] = Mathf.Max((int)levelsScores[i].n, levelScores[i]);

                //  Mark level are complete
                try
                {
                    LevelState state = (LevelState)(int)levelStates[i].n;

                    // A state only moves forward in enum order, so an incoming Attempted never
                    // downgrades a local Complete. An unreadable entry is skipped by the empty
                    // catch.
                    if (state > levelState[i])
                    {
                        levelState[i] = state;
                    }
                }
                catch (System.Exception) { }

                //	Use the HIGHEST stars earned EVER.
                levelMaxStarsEarned[i] = Mathf.Max((int)levelStars[i].n, levelMaxStarsEarned[i]);
            }
        }
	}
}
