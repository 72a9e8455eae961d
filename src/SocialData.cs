/*
 * Keeps per-friend limits on social actions: gifting a life or an item once per UTC calendar day,
 * and receiving an item once per episode, plus a stored interaction key, all convertible to and
 * from JSON. Each limit has its own list of friend-id/number pairs. The Can methods only read a
 * list, while the Gift and Receive methods apply the same rule and, on success, write the new
 * value back so the next check fails. Day limits use the device clock, shifted by the server
 * offset whenever the analytics service reports a successful server-time fetch. Save writes every
 * list under short keys that Load reads back, replacing what is held.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The container for data relating to friend interactions.
/// </summary>
public class SocialData
{
	/// <summary>
	/// Fields are initialized where declared, so a new instance starts with empty lists and an
	/// empty key.
	/// </summary>
	public SocialData()
	{

	}

	//////////////////////////////////////////////////////////////////////////////////////////////
	// LAST SOCIAL INTERACTION

	public string GetLastSocialInteractionKey()
	{
		return lastSocialInteractionKey;
	}

	/// <summary>
	/// Stored as given, including null; only Load turns a null read into an empty string.
	/// </summary>
	public void SetLastSocialInteractionKey( string lastSocialInteractionKey )
	{
		this.lastSocialInteractionKey = lastSocialInteractionKey;
	}

	//////////////////////////////////////////////////////////////////////////////////////////////
	// GIFT LIFE TO FRIEND

	/// <summary>
	/// Returns true if the player can gift a friend a life. False if gifting is on cooldown.
	/// </summary>
	public bool CanGiftLifeToFriend( SocialFriend socialFriend )
	{
		// Stored times are whole seconds since the Unix epoch in UTC, so they are turned back into
		// dates from this base.
		DateTime epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );												// epoch
		
		// A null friend is refused before any lookup.
		if (socialFriend == null) 
		{
			return false;
		}
		
		string socialFriendId = socialFriend.getUserId();
		
		// Only the first entry with a matching id is checked; the Gift methods update entries in
		// place, so normally each friend has one entry.
		for ( int i = 0; i < lifeTimestamps.Count; i++ )
		{
			if ( lifeTimestamps[i].friendId.Equals( socialFriendId ) )
			{
				DateTime friendDT = epoch.AddSeconds( lifeTimestamps[i].timestamp );										// timestamp of most recent gifting
				DateTime deviceDT = DateTime.UtcNow;																		// timestamp of device
				// The device clock is shifted only once server time has been fetched successfully;
				// otherwise the raw UTC device time is used.
				if ( GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success )
				{
					deviceDT = deviceDT.AddSeconds( -GameAnalytics.GetInstance().GetDeviceTimeOffsetFromServer() );			// adjust device timestamp if needed
				}
				deviceDT = deviceDT.Date;
				
				// The limit is per UTC calendar day, not a 24-hour window: after a gift at 23:50,
				// a check at 00:05 the next day, fifteen minutes later, returns true.
				if ( friendDT.Date >= deviceDT )
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		// A friend with no entry has never been gifted a life and is allowed.
		return true;
	}

	/// <summary>
	/// Returns true if the friend can be gifted a life. Sets a cooldown on that friend against gifting lives.
	/// </summary>
	public bool GiftLifeToFriend( SocialFriend socialFriend )
	{
		// Repeats the check made in CanGiftLifeToFriend and, when it passes, records the gift time
		// in the same step.
		DateTime epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );												// epoch
		
		DateTime deviceDT = DateTime.UtcNow;																				// timestamp of device
		if ( GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success )
		{
			deviceDT = deviceDT.AddSeconds( -GameAnalytics.GetInstance().GetDeviceTimeOffsetFromServer() );					// adjust device timestamp if needed
		}
		// Seconds since the epoch of the adjusted time; this is both the value stored and the
		// basis of the date compared below.
		TimeSpan ts = deviceDT - epoch;																						// time span since epoch
		
		double deviceTimestamp = ts.TotalSeconds;																			// current timestamp
		
		string socialFriendId = socialFriend.getUserId();
		
		for ( int i = 0; i < lifeTimestamps.Count; i++ )
		{
			if ( lifeTimestamps[i].friendId.Equals( socialFriendId ) )
			{
				DateTime friendDT = epoch.AddSeconds( lifeTimestamps[i].timestamp );										// timestamp of most recent gifting
				
				// A stored time dated today or later refuses the gift and leaves the entry
				// unchanged.
				if ( friendDT.Date >= deviceDT.Date )
				{
					return false;
				}
				else
				{
					// The cast drops fractional seconds; only the date of the stored value is ever
					// compared.
					lifeTimestamps[i].timestamp = (int)deviceTimestamp;															// update last gift timestamp to current timestamp
					return true;
				}
			}
		}
		
		// The first gift to this friend adds a new entry, keeping one entry per friend.
		lifeTimestamps.Add( new FriendGiftTimestamp( socialFriendId, (int)deviceTimestamp ));
		return true;
	}
	
	//////////////////////////////////////////////////////////////////////////////////////////////
	// GIFT ITEM TO FRIEND

	public bool CanGiftItemToFriend( SocialFriend socialFriend )
	{
		// Same rule as for lives, but kept in itemTimestamps, so a life and an item gifted to one
		// friend on the same day are counted separately.
		DateTime epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );											// epoch
		
		if (socialFriend == null) 
		{
			return false;
		}
		
		string socialFriendId = socialFriend.getUserId();
		
		for ( int i = 0; i < itemTimestamps.Count; i++ )
		{
			if ( itemTimestamps[i].friendId.Equals( socialFriendId ) )
			{
				DateTime friendDT = epoch.AddSeconds( itemTimestamps[i].timestamp );										// timestamp of most recent gifting
				DateTime deviceDT = DateTime.UtcNow;																		// timestamp of device
				if ( GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success )
				{
					deviceDT = deviceDT.AddSeconds( -GameAnalytics.GetInstance().GetDeviceTimeOffsetFromServer() );			// adjust device timestamp if needed
				}
				deviceDT = deviceDT.Date;
				
				if ( friendDT.Date >= deviceDT )
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns true if the friend can be gifted an item. Sets a cooldown on that friend against gifting items.
	/// </summary>
	public bool GiftItemToFriend( SocialFriend socialFriend )
	{
		// Mirrors GiftLifeToFriend over itemTimestamps: checks the calendar-day limit and records
		// the current adjusted time on success.
		DateTime epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );											// epoch
		
		DateTime deviceDT = DateTime.UtcNow;																			// timestamp of device
		if ( GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success )
		{
			deviceDT = deviceDT.AddSeconds( -GameAnalytics.GetInstance().GetDeviceTimeOffsetFromServer() );				// adjust device timestamp if needed
		}
		TimeSpan ts = deviceDT - epoch;																					// time span since epoch
		
		double deviceTimestamp = ts.TotalSeconds;																		// current timestamp
		
		string socialFriendId = socialFriend.getUserId();
		
		for ( int i = 0; i < itemTimestamps.Count; i++ )
		{
			if ( itemTimestamps[i].friendId.Equals( socialFriendId ) )
			{
				DateTime friendDT = epoch.AddSeconds( itemTimestamps[i].timestamp );											// timestamp of most recent gifting
				
				if ( friendDT.Date >= deviceDT.Date )
				{
					return false;
				}
				else
				{
					itemTimestamps[i].timestamp = (int)deviceTimestamp;															// update last gift timestamp to current timestamp
					return true;
				}
			}
		}
		
		itemTimestamps.Add( new FriendGiftTimestamp( socialFriendId, (int)deviceTimestamp ));
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////////
	// RECEIVE ITEM FROM FRIEND

	public bool CanReceiveItemFromFriend( SocialFriend socialFriend, int episodeIndex )
	{
		if (socialFriend == null) 
		{
			return false;
		}
		
		string socialFriendId = socialFriend.getUserId();
		
		// In this list the timestamp field holds an episode index rather than a time.
		for ( int i = 0; i < receiveItemEpisodes.Count; i++ )
		{
			if ( receiveItemEpisodes[i].friendId.Equals( socialFriendId ) )
			{
				int lastEpisodeIndex = receiveItemEpisodes[i].timestamp;
				// Allowed only when the requested episode is strictly later than the last recorded
				// one: with 3 stored, episode 3 is refused and episode 4 is allowed.
				if ( lastEpisodeIndex >= episodeIndex )
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns true if the player can receive an item from the friend. Sets a requirement against receiving items from that friend.
	/// </summary>
	public bool ReceiveItemFromFriend( SocialFriend socialFriend, int episodeIndex )
	{
		// Same check as CanReceiveItemFromFriend, then stores the new episode index so that
		// requests for that episode or earlier ones are refused.
		if (socialFriend == null) 
		{
			return false;
		}
		
		string socialFriendId = socialFriend.getUserId();
		
		for ( int i = 0; i < receiveItemEpisodes.Count; i++ )
		{
			if ( receiveItemEpisodes[i].friendId.Equals( socialFriendId ) )
			{
				int lastEpisodeIndex = receiveItemEpisodes[i].timestamp;
				if ( lastEpisodeIndex >= episodeIndex )
				{
					return false;
				}
				else
				{
					receiveItemEpisodes[i].timestamp = episodeIndex;
					return true;
				}
			}
		}
		
		// With no entry yet, any episode is accepted and becomes the friend's first record.
		receiveItemEpisodes.Add( new FriendGiftTimestamp( socialFriendId, episodeIndex ));
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////////
	// SAVE / LOAD
	
	/// <summary>
	/// Called when the player has to be saved.
	/// </summary>
	public JSONObject Save()
	{
		// Key names must match those read in Load: "ik" for the key; "lt", "it" and "ie" for the
		// three lists; each entry has "i" for the friend id and "t" for its number.
		JSONObject userObject = new JSONObject( JSONObject.Type.OBJECT );
		userObject.AddField( "ik", lastSocialInteractionKey );
		
		JSONObject lifeTimestampsArray = new JSONObject( JSONObject.Type.ARRAY );
		// Entries are written in list order and Load appends them in the same order, so the
		// first-match lookups behave the same after a reload.
		for ( int i = 0; i < lifeTimestamps.Count; i++ )
		{
			JSONObject lifeTimestampsObject = new JSONObject( JSONObject.Type.OBJECT );
			lifeTimestampsObject.AddField( "i", lifeTimestamps[i].friendId );
			lifeTimestampsObject.AddField( "t", lifeTimestamps[i].timestamp );
			lifeTimestampsArray.Add( lifeTimestampsObject );
		}
		userObject.AddField( "lt", lifeTimestampsArray );

		JSONObject itemTimestampsArray = new JSONObject( JSONObject.Type.ARRAY );
		for ( int i = 0; i < itemTimestamps.Count; i++ )
		{
			JSONObject itemTimestampsObject = new JSONObject( JSONObject.Type.OBJECT );
			itemTimestampsObject.AddField( "i", itemTimestamps[i].friendId );
			itemTimestampsObject.AddField( "t", itemTimestamps[i].timestamp );
			itemTimestampsArray.Add( itemTimestampsObject );
		}
		userObject.AddField( "it", itemTimestampsArray );
		
		JSONObject receiveItemEpisodesArray = new JSONObject( JSONObject.Type.ARRAY );
		for ( int i = 0; i < receiveItemEpisodes.Count; i++ )
		{
			JSONObject receiveItemEpisodesObject = new JSONObject( JSONObject.Type.OBJECT );
			receiveItemEpisodesObject.AddField( "i", receiveItemEpisodes[i].friendId );
			receiveItemEpisodesObject.AddField( "t", receiveItemEpisodes[i].timestamp );
			receiveItemEpisodesArray.Add( receiveItemEpisodesObject );
		}
		userObject.AddField( "ie", receiveItemEpisodesArray );
		
		return userObject;
	}
	
	/// <summary>
	/// Called when the player has to be loaded.
	/// </summary>
	public void Load( JSONObject node )
	{
		// A null node leaves every list and the key as they were; only a non-null node replaces
		// the state.
		if ( node != null )
		{
			// clear data
			lifeTimestamps.Clear();
			itemTimestamps.Clear();
			receiveItemEpisodes.Clear();
			
			// get data
			lastSocialInteractionKey = node.GetFieldString( "ik", string.Empty );
			if (lastSocialInteractionKey == null)
			{
				lastSocialInteractionKey = string.Empty;
			}

			// load life timestamps
			JSONObject lifeTimestampsNode = node.GetField( "lt" );
			// A missing array leaves its list empty, which the checks treat as every friend
			// allowed.
			if ( lifeTimestampsNode != null )
			{
				for ( int i = 0; i < lifeTimestampsNode.list.Count; i++ )
				{
					JSONObject lifeTimestampNode = lifeTimestampsNode[i];

					string friendId = lifeTimestampNode.GetFieldString( "i", string.Empty );
					// A missing "t" reads as 0, the 1970 epoch date, so such an entry never blocks
					// a gift today.
					int timestamp = (int)lifeTimestampNode.GetFieldNumber( "t", 0d );

					lifeTimestamps.Add( new FriendGiftTimestamp( friendId, timestamp ));
				}
			}
			
			// load item timestamps
			JSONObject itemTimestampsNode = node.GetField( "it" );
			if ( itemTimestampsNode != null )
			{
				for ( int i = 0; i < itemTimestampsNode.list.Count; i++ )
				{
					JSONObject itemTimestampNode = itemTimestampsNode[i];
					
					string friendId = itemTimestampNode.GetFieldString( "i", string.Empty );
					int timestamp = (int)itemTimestampNode.GetFieldNumber( "t", 0d );
					
					itemTimestamps.Add( new FriendGiftTimestamp( friendId, timestamp ));
				}
			}
			
			// load episode number
			JSONObject receiveItemEpisodesNode = node.GetField( "ie" );
			if ( receiveItemEpisodesNode != null )
			{
				for ( int i = 0; i < receiveItemEpisodesNode.list.Count; i++ )
				{
					JSONObject receiveItemEpisodeNode = receiveItemEpisodesNode[i];
					
					string friendId = receiveItemEpisodeNode.GetFieldString( "i", string.Empty );
					// A missing value gives 0, which refuses only episode indices of 0 or below.
					int episodeIndex = (int)receiveItemEpisodeNode.GetFieldNumber( "t", 0d );
					
					receiveItemEpisodes.Add( new FriendGiftTimestamp( friendId, episodeIndex ));
				}
			}
		}
	}
	
	/// <summary>
	/// Metadata representing gift timestamps to friend(s).
	/// </summary>
	private class FriendGiftTimestamp
	{
		/// <summary>
		/// Compared with string Equals against getUserId, so ids must match exactly, case included.
		/// </summary>
		public string	friendId;
		/// <summary>
		/// Seconds since the epoch for the two gift lists, or an episode index for
		/// receiveItemEpisodes.
		/// </summary>
		public int		timestamp;
		
		public FriendGiftTimestamp( string friendId, int timestamp )
		{
			this.friendId = friendId;
			this.timestamp = timestamp;
		}
	}
	
	//////////////////////////////////////////////////////////////////////////////////////////////
	// DATA
	
	private List<FriendGiftTimestamp> lifeTimestamps = new List<FriendGiftTimestamp>();				// timestamps for friends
	private List<FriendGiftTimestamp> itemTimestamps = new List<FriendGiftTimestamp>();				// timestamps for friends
	private List<FriendGiftTimestamp> receiveItemEpisodes = new List<FriendGiftTimestamp>();		// episode indices for friends
	private string lastSocialInteractionKey = string.Empty;											// the last key specifying a social action interaction
};
