/*
 * Keeps a game's social layer in step with a game server over HTTP. It holds the registered social
 * services, a merged friend list and a queue of incoming friend interactions, and does its
 * periodic work from Update. Each frame Update ticks the services and counts down the polling
 * timer that fetches new interactions. It also starts one metadata batch and one profile-image
 * download when their queues have work, and updates every open connection. Friends arrive through
 * gotFriendCallback, are queued for metadata and images, and are re-checked by
 * detectSecondaryFriends whenever metadata, login state or user hiding changes. One-off requests
 * (gifts, uploads, gamestate fetches) each add a ConnectionCallback entry so their shared handlers
 * can map a UrlConnection back to the caller's delegate and user data, and most kinds allow only
 * one request in flight, guarded by a busy flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;




public class SocialManager
{
	/// <summary>
	/// Every user-facing delegate takes the caller's own user data as its first argument; the
	/// handlers below invoke a delegate only when that user data is non-null, so passing null
	/// suppresses the callback.
	/// </summary>
	public delegate void RetrieveSocialInteractionsCallback(System.Object pUserData, SocialInteraction socialInteraction);
	public delegate void InteractWithFriendCallback(System.Object pUserData, SocialFriend[] socialFriends, bool success);
	public delegate void InteractAndUploadCallback(System.Object pUserData, SocialFriend[] socialFriends, bool success);
	public delegate void MetaDataCallback(System.Object pUserData);
	public delegate void LoginEventCallback(System.Object pUserData, SocialServiceType socialServiceType, LoginEventType eventType);
	public delegate void UploadGamestateCallback(System.Object pUserData, bool success);
	/// <summary>
	/// pDataOffset and numBytes mark where the raw gamestate starts inside pData once any leading
	/// interaction block has been skipped.
	/// </summary>
	public delegate void RetrieveGamestateForFriendCallback(System.Object pUserData, SocialFriend socialFriend, List<SocialInteraction> socialInteractions, byte[] pData, int pDataOffset, int numBytes);
	public delegate void RetrieveGamestateForUserIdCallback(System.Object pUserData, string userId, byte[] pData, int numBytes);
	public delegate void RetrieveRandomGamestateCallback(System.Object pUserData, byte[] pData, int numBytes);

	/// <summary>
	/// Ties one per-request UrlConnection to the caller's delegate and user data while that request
	/// is alive. callback is stored as an object and cast back to the matching delegate type in the
	/// handler for that request kind.
	/// </summary>
	public class ConnectionCallback
	{
		public UrlConnection urlConnection;
		public System.Object callback;		
		public System.Object userData;
		/// <summary>
		/// Holds the friend array passed in, so the completion delegate can hand the same friends
		/// back to the caller.
		/// </summary>
		public SocialFriend[] socialFriends;
		public int intData;
	}


	/// <summary>
	/// Caps how many user ids go into one metadata request; the rest stay queued for later batches.
	/// </summary>
	private const int maxMetaDataRequests = 50;
	private const string hiddenFriendsKey = "SocialManagerHiddenFriends";
	private const string lastSocialInteractionKey = "SocialManagerLastInteraction";

	/// <summary>
	/// Countdown in milliseconds to the next interaction poll; starting at zero makes the first
	/// Update poll at once.
	/// </summary>
	private long socialPollingTimer;

	/// <summary>
	/// Per-request entries looked up by findCallbackForUrlConnection; Update drops each one once
	/// its connection reports no pending request.
	/// </summary>
	protected List<ConnectionCallback> connectionCallbacks;

	/// <summary>
	/// These three connections are reused for the queued or polled work, unlike one-off requests,
	/// which get a fresh UrlConnection each.
	/// </summary>
	private UrlConnection metaDataUrlConnection;
	private UrlConnection userImageUrlConnection;
	private UrlConnection retrieveSocialInteractionsUrlConnection;

	protected ServerOptions serverOptions;
	protected SaveManager saveManager;
	protected List<SocialService> socialServices;
	protected List<SocialFriend> socialFriends;
	/// <summary>
	/// Friends waiting for metadata; checkMetaDataQueue drains it up to maxMetaDataRequests at a
	/// time.
	/// </summary>
	protected List<SocialFriend> metaDataQueue;
	/// <summary>
	/// Friends waiting for their profile image; checkUserImageQueue downloads them one at a time in
	/// queue order.
	/// </summary>
	protected List<SocialFriend> userImageQueue;
	/// <summary>
	/// Interactions fetched from the server but not yet handed out by popSocialInteraction, in
	/// arrival order.
	/// </summary>
	protected List<SocialInteraction> socialInteractionQueue;
	/// <summary>
	/// User ids the player chose to hide, compared by string equality with SocialFriend.getUserId.
	/// </summary>
	protected List<string> hiddenFriends;
	/// <summary>
	/// Id of the last interaction popped; it is sent to the server as the resume point and as the
	/// gt parameter of uploads.
	/// </summary>
	protected string lastAppliedSocialInteractionId = string.Empty;

	protected int dataVersion;
	protected int metaDataVersion;

	/// <summary>
	/// True while a metadata batch is in flight; blocks the next batch until gotMetaDataCallback or
	/// its failure handler clears it.
	/// </summary>
	private bool retrievingMetaData;
	private MetaDataCallback metaDataUserCallback;
	private System.Object pMetaDataUserData;

	private bool retrievingUserImage;
	/// <summary>
	/// The friend whose image is downloading; the picture callbacks write to it and then clear it,
	/// so only one image loads at a time.
	/// </summary>
	private SocialFriend retrievingUserImageUser;

	protected bool interactingAndUploading;

	/// <summary>
	/// Public so callers can see a poll is in flight; popSocialInteraction returns null while it is
	/// true.
	/// </summary>
	public bool retrievingSocialInteractions;
    private RetrieveSocialInteractionsCallback retrievingSocialInteractionsUserCallback;
	private System.Object pRetrievingSocialInteractionsUserData;

	private bool uploadingGamestate;

	private bool retrievingGamestateForFriend;
	private SocialFriend retrieveGamestateForFriendUser;

	private bool retrievingGamestateForUserId;
	private string retrieveGamestateForUserIdUserId;

	private bool retrievingRandomGamestate;

	private LoginEventCallback loginEventUserCallback;
	private System.Object pLoginEventUserData;



	/// <summary>
	/// Sets up empty state, server options and the three reused connections, then registers a
	/// SocialFacebook service through addSocialService, which hooks its login events to
	/// loginEventHandler.
	/// </summary>
	public SocialManager(string baseUrl, byte[] randomData)
	{				
		this.connectionCallbacks = new List<ConnectionCallback>();
		this.socialPollingTimer = 0L;
		this.saveManager = new SaveManager();

		serverOptions = new ServerOptions(baseUrl, randomData, 100u, 30000L, null);

		this.metaDataUrlConnection = new UrlConnection();
		this.userImageUrlConnection = new UrlConnection();
		this.retrieveSocialInteractionsUrlConnection = new UrlConnection();

		this.socialServices = new List<SocialService>();
		this.socialFriends = new List<SocialFriend>();
		this.metaDataQueue = new List<SocialFriend>();
		this.userImageQueue = new List<SocialFriend>();
		this.socialInteractionQueue = new List<SocialInteraction>();
		this.hiddenFriends = new List<string>();
		this.lastAppliedSocialInteractionId = string.Empty;

		this.metaDataUserCallback = null;
		this.pMetaDataUserData = null;

		this.retrievingMetaData = false;
		this.retrievingUserImage = false;
		this.interactingAndUploading = false;
		this.retrievingSocialInteractions = false;
		this.uploadingGamestate = false;
		this.retrievingGamestateForFriend = false;
		this.retrievingGamestateForUserId = false;
		this.retrievingRandomGamestate = false;
		
		this.retrievingUserImageUser = null;

		this.loginEventUserCallback = null;
		this.pLoginEventUserData = null;

		this.dataVersion = 1;
		this.metaDataVersion = 1;
		// The hidden list stays as loaded here; setFriendHidden adds to it and saves it.
		this.loadHiddenFriendList();

		this.addSocialService(new SocialFacebook());
	}	


	/// <summary>
	/// Runs one frame of work. Services tick first, then polling and the two queues may start
	/// requests, and finally every connection is updated. This order means a request started this
	/// frame gets its first Update in the same call.
	/// </summary>
	public virtual void Update()
	{
		// Converts Unity's frame time from seconds to whole milliseconds, for example 0.0167 s
		// becomes 16 ms.
		long frameTime = (long)(Time.deltaTime * 1000.0f);

		for (int i = 0; i < this.socialServices.Count; i++)
		{
			this.socialServices[i].tick(frameTime);
		}

		this.tickSocialPolling(frameTime);
		this.checkMetaDataQueue();
		this.checkUserImageQueue();
		this.tickCheatDetection();

		// An entry is removed on the first frame its connection has no pending request. After
		// that, findCallbackForUrlConnection can no longer find it, and i is stepped back so the
		// element that shifts into slot i is not skipped.
		for (int i = 0; i < this.connectionCallbacks.Count; i++)
		{
			this.connectionCallbacks[i].urlConnection.Update();
	
			if (this.connectionCallbacks[i].urlConnection.requestPending == false)
			{
				this.connectionCallbacks.RemoveAt(i);
				i--;
			}			
		}
		
		this.metaDataUrlConnection.Update();
		this.userImageUrlConnection.Update();
		this.retrieveSocialInteractionsUrlConnection.Update();
	}


	/// <summary>
	/// Linear search by reference; returns null when the connection has no entry, which every
	/// handler checks before using the result.
	/// </summary>
	protected ConnectionCallback findCallbackForUrlConnection(UrlConnection u)
	{
		for (int i = 0; i < this.connectionCallbacks.Count; i++)
		{
			if (this.connectionCallbacks[i].urlConnection == u)
				return this.connectionCallbacks[i];
		}

		return null;
	}


	/// <summary>
	/// Used as the delegate for the polling request, with the manager passed as user data. It
	/// appends each fetched interaction to the queue unless an equal one, judged by
	/// SocialInteraction.matches, is already there, so repeated polls that return overlapping
	/// results do not double-queue.
	/// </summary>
	public static void gotSocialInteraction(System.Object pUserData, SocialInteraction socialInteraction)
	{
		SocialManager me = (SocialManager)pUserData;

		SocialInteraction duplicateSocialInteraction = null;

		for (int i = 0; i < me.socialInteractionQueue.Count; i++)
		{
			if (me.socialInteractionQueue[i].matches(socialInteraction))
			{
				duplicateSocialInteraction = me.socialInteractionQueue[i];
				break;
			}
		}

		if (duplicateSocialInteraction == null)
		{	
			me.socialInteractionQueue.Add(socialInteraction);
		}
	}

	/// <summary>
	/// Subtracts the frame time. Once the countdown reaches zero or below, it reloads it from the
	/// server options and starts a poll. If a poll is still in flight, retrieveSocialInteractions
	/// returns false and this interval is skipped.
	/// </summary>
	private void tickSocialPolling(long frameTime)
	{
		this.socialPollingTimer -= frameTime;

		if (this.socialPollingTimer <= 0)
		{
			this.socialPollingTimer = this.serverOptions.getSocialPollingInterval();
			this.retrieveSocialInteractions(gotSocialInteraction, this);
		}

	}

	/// <summary>
	/// Sends at most one metadata request at a time. Friends are removed from the queue as they are
	/// written into the query, so a failed request does not requeue them; refreshAllMetaData can
	/// queue them again.
	/// </summary>
	private void checkMetaDataQueue()
	{
		if (this.metaDataQueue.Count == 0 || this.retrievingMetaData)
			return;



		// With 120 queued friends this takes 50 now, leaving 70 for later frames after the
		// response arrives, then 50, then 20.
		int maxFriends = Math.Min(this.metaDataQueue.Count, SocialManager.maxMetaDataRequests);

        string metaDataQuery = string.Empty;
        metaDataQuery += serverOptions.getBaseUrl();
        metaDataQuery += "/getmetadata.php?v=";
        metaDataQuery += this.metaDataVersion.ToString();

		int i;
		for (i = 0; i < maxFriends; i++)
		{
			// Builds parameters u0, u1 and so on, always reading index 0 because each friend is
			// removed right after. Three friends give "?v=1&u0=A&u1=B&u2=C".
			metaDataQuery += "&u" + i.ToString() + "=" + this.metaDataQueue[0].getUserId();
			this.metaDataQueue.RemoveAt(0);
		}

		string url = metaDataQuery;

		// The busy flag takes NewRequest's return value, so if the request cannot start the queue
		// is free to try again next frame.
		this.retrievingMetaData = this.metaDataUrlConnection.NewRequest(url, gotMetaDataCallback, gotMetaDataFailedCallback, this, 20.0f);
	}



	/// <summary>
	/// Queues every known friend that is not already waiting, so calling it twice does not
	/// duplicate entries.
	/// </summary>
	public void refreshAllMetaData()
	{
		for (int i = 0; i < this.socialFriends.Count; i++)
		{
			if (!this.metaDataQueue.Contains(this.socialFriends[i]))
				this.metaDataQueue.Add(this.socialFriends[i]);
		}
	}



	/// <summary>
	/// The callback fires after each successful metadata batch, and only when userData is non-null.
	/// </summary>
	public void setMetaDataUserCallback(MetaDataCallback callback, System.Object userData)
	{
		this.metaDataUserCallback = callback;
		this.pMetaDataUserData = userData;
	}



	/// <summary>
	/// Takes the front friend, remembers it as the target of the download and starts the request.
	/// The picture callbacks later use retrievingUserImageUser to know whose image arrived.
	/// </summary>
	private void checkUserImageQueue()
	{
		if (this.userImageQueue.Count == 0 || this.retrievingUserImage)
			return;



		this.retrievingUserImageUser = this.userImageQueue[0];			
		this.userImageQueue.RemoveAt(0);

		this.retrievingUserImage = this.userImageUrlConnection.NewRequest(this.retrievingUserImageUser.getUserImageUrl(), gotUserPictureCallback, gotUserPictureFailedCallback, this, 20.0f);
	}


	private void tickCheatDetection()
	{
	}

	private void OnApplicationPause(bool pauseStatus)
	{

	}


	/// <summary>
	/// Replaces any service of the same type, hooks its login events to loginEventHandler with this
	/// manager as user data, and appends it. Because of the replacement, service indices can shift.
	/// </summary>
	public SocialService addSocialService(SocialService socialService)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialService.getType())
				this.socialServices.RemoveAt(i);
		}
		
		socialService.setLoginEventHandler(this.loginEventHandler, this);		
		this.socialServices.Add(socialService);
		return socialService;
	}

	/// <summary>
	/// Returns null for an index past the end; the index order is the one used for the id1, id2 and
	/// id3 query parameters.
	/// </summary>
	public SocialService getSocialService(int socialServiceIndex)
	{
		if (this.socialServices.Count <= socialServiceIndex)
			return null;

		return this.socialServices[socialServiceIndex];
	}


	public SocialService getSocialServiceWithType(SocialServiceType socialServiceType)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType)
				return this.socialServices[i];
		}
		
		return null;
	}



	/// <summary>
	/// Only the first service of the given type is asked to log in; nothing happens if none is
	/// registered.
	/// </summary>
	public void login(SocialServiceType socialServiceType)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType)
			{
				this.socialServices[i].login();
				break;
			}
		}
	}



	public void logout(SocialServiceType socialServiceType)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType)
			{
				this.socialServices[i].logout();
				break;
			}
		}
	}




	public bool isLoggedIn(SocialServiceType socialServiceType)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType)
			{
				return this.socialServices[i].isLoggedIn();
			}
		}

		return false;
	}



	/// <summary>
	/// True if at least one registered service reports it is logged in; uploadGamestate uses this
	/// as its precondition.
	/// </summary>
	public bool isLoggedIn()
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].isLoggedIn())
				return true;
		}

		return false;
	}

	/// <summary>
	/// The callback is forwarded every login and logout event after the manager has updated its own
	/// state, and only when pUserData is non-null.
	/// </summary>
	public void setLoginEventCallback(LoginEventCallback loginEventUserCallback, System.Object pUserData)
	{
		this.loginEventUserCallback = loginEventUserCallback;
		this.pLoginEventUserData = pUserData;
	}


	/// <summary>
	/// On logout, the service's visible friends are flagged hidden because the service is logged
	/// out. Secondary detection is then rerun, since detectSecondaryFriend ignores friends hidden
	/// this way, so a duplicate on another service can reappear.
	/// </summary>
	private void loginEventHandler(System.Object pUserData, SocialServiceType socialServiceType, LoginEventType loginEventType)
	{
		SocialManager me = (SocialManager)pUserData;

		if (loginEventType == LoginEventType.LoginEventType_Logout)
		{					
			for (int i = 0; i < me.socialFriends.Count; i++)
			{
				SocialFriend friend = me.socialFriends[i];

				if (friend.getFriendType() == socialServiceType && friend.isHidden() == false)
					friend.setHiddenDueToServiceLoggedOut(true);
			}	

			me.detectSecondaryFriends();
		}
		else if (loginEventType == LoginEventType.LoginEventType_Login)
		{		
			for (int i = 0; i < me.socialServices.Count; i++)
			{
				if (me.socialServices[i].getType() == socialServiceType)
				{
					SocialFriend socialFriend  = new SocialFriend(string.Empty, string.Empty, me.socialServices[i].getUserId(), string.Empty, string.Empty, me.socialServices[i].getUserImageUrl(), SocialServiceType.SocialServiceType_Facebook);

					updateFriendUserImage(socialFriend);

					me.socialServices[i].updateFriends(gotFriendCallback, me);
				}
			}
		}

		if (me.loginEventUserCallback != null && me.pLoginEventUserData != null)
			me.loginEventUserCallback(me.pLoginEventUserData, socialServiceType, loginEventType);

	}




	/// <summary>
	/// Asks each logged-in service to report its friends again; results merge into the existing
	/// list through gotFriendCallback.
	/// </summary>
	public void updateFriends()
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].isLoggedIn())
				this.socialServices[i].updateFriends(gotFriendCallback, this);
		}
	}


	/// <summary>
	/// Queues every friend not hidden because the app is not installed, without checking whether
	/// one is already queued or downloading.
	/// </summary>
	public void updateFriendUserImages()
	{
		for (int i = 0; i < this.socialFriends.Count; i++)
		{
			if (this.socialFriends[i].isHiddenDueToAppNotInstalled() == false)
				this.userImageQueue.Add(this.socialFriends[i]);
		}	
	}


	/// <summary>
	/// Queues a friend only if it is not already queued, not the one downloading now and not hidden
	/// because the app is not installed.
	/// </summary>
	public void updateFriendUserImage(SocialFriend socialFriend)
	{
		if (this.userImageQueue.IndexOf(socialFriend) == -1 && socialFriend != this.retrievingUserImageUser && socialFriend.isHiddenDueToAppNotInstalled() == false)
		{
			this.userImageQueue.Add(socialFriend);
		}
	}


	/// <summary>
	/// Drops the loaded texture and cancels a queued download for this friend; a download already
	/// in progress still completes and sets the image again.
	/// </summary>
	public void unloadFriendUserImage(SocialFriend socialFriend)
	{
		socialFriend.setUserImage(null);

		if (this.userImageQueue.IndexOf(socialFriend) != -1)
		{
			this.userImageQueue.Remove(socialFriend);
		}
	}


	/// <summary>
	/// Matches by user id against the saved hidden list, so the hidden state survives a friend
	/// object being re-created.
	/// </summary>
	private bool isFriendHiddenByUser(SocialFriend socialFriend)
	{
		for (int i = 0; i < this.hiddenFriends.Count; i++)
		{
			if (this.hiddenFriends[i].Equals(socialFriend.getUserId()))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Merges one friend reported by a service. A new friend is appended, while a known duplicate
	/// takes the new name, image URL and metadata. In both cases the stored object is the one
	/// updated and queued afterwards.
	/// </summary>
	private void gotFriendCallback(System.Object pUserData, SocialFriend socialFriend)
	{
		SocialManager me = (SocialManager)pUserData;

		SocialFriend duplicateSocialFriend = null;
		
		for (int i = 0; i < me.socialFriends.Count; i++)
		{
			if (me.socialFriends[i].isDuplicateOf(socialFriend))
			{
				duplicateSocialFriend = me.socialFriends[i];
				break;
			}
		}
		
		if (duplicateSocialFriend == null)
		{
			me.socialFriends.Add(socialFriend);
			duplicateSocialFriend = socialFriend; 
		}
		else
		{
			duplicateSocialFriend.setFirstName(socialFriend.getFirstName());
			duplicateSocialFriend.setLastName(socialFriend.getLastName());
			duplicateSocialFriend.setUserImageUrl(socialFriend.getUserImageUrl());
			duplicateSocialFriend.setMetaData(socialFriend.getMetaData());
		}
		
		// Looks up the friend's service to decide whether it is hidden because that service is
		// logged out.
		SocialService service = me.getSocialServiceWithType(duplicateSocialFriend.getFriendType());
		
		duplicateSocialFriend.setHiddenByUser(me.isFriendHiddenByUser(duplicateSocialFriend));
		duplicateSocialFriend.setHiddenDueToServiceLoggedOut(service.isLoggedIn() == false);
		// Every friend starts hidden for missing metadata until a metadata response clears the
		// flag in gotMetaDataCallback.
		duplicateSocialFriend.setHiddenDueToMissingMetadata(true);
		
		
		// Queued without checking for duplicates, so a friend reported twice before its batch goes
		// out appears twice in the request.
		me.metaDataQueue.Add(duplicateSocialFriend);

		if (duplicateSocialFriend.isHiddenDueToAppNotInstalled() == false)
			me.userImageQueue.Add(duplicateSocialFriend);		
	}



	/// <summary>
	/// Posts through the first service of the given type that is logged in; returns false if there
	/// is none, otherwise whatever the service returns.
	/// </summary>
	public bool postMessage(SocialServiceType socialServiceType, string message, PostMessageCallback postMessageUserCallback, System.Object pUserData)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType && this.socialServices[i].isLoggedIn() == true)
			{
				return this.socialServices[i].postMessage(message, postMessageUserCallback, pUserData);
			}
		}

		return false;
	}


	/// <summary>
	/// Same selection rule as postMessage: the first logged-in service of that type receives the
	/// upload, and false means none was found.
	/// </summary>
	public bool uploadImage(SocialServiceType socialServiceType, byte[] imageData, uint imageDataLength, string caption, ImageUploadCallback imageUploadUserCallback, System.Object pUserData)
	{
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			if (this.socialServices[i].getType() == socialServiceType && this.socialServices[i].isLoggedIn() == true)
			{
				return this.socialServices[i].uploadImage(imageData, imageDataLength, caption, imageUploadUserCallback, pUserData);
			}
		}
		
		return false;
	}



	public int getFriendCount()
	{
		return socialFriends.Count;
	}



	/// <summary>
	/// Returns null for an index at or past the end of the list.
	/// </summary>
	public SocialFriend getFriend(int friendIndex)
	{
		if (friendIndex >= this.socialFriends.Count)
			return null;

		return this.socialFriends[friendIndex];
	}


	/// <summary>
	/// Ordinal string match on user id; the first match wins, so duplicates across services resolve
	/// to the earliest added.
	/// </summary>
	public SocialFriend getFriendWithId(string userId)
	{
		for (int i = 0; i < this.socialFriends.Count; i++)
		{
			if (this.socialFriends[i].getUserId().Equals(userId))
				return this.socialFriends[i];
		}

		return null;
	}




	/// <summary>
	/// Sets the friend's user-hidden flag and keeps the saved id list in step. The list is saved
	/// only when it actually changes, for example hiding an already hidden friend writes nothing.
	/// Secondary detection is then rerun.
	/// </summary>
	private void setFriendHidden(SocialFriend socialFriend, bool hidden)
	{
		int hiddenFriendsIndex = -1;

		for (int i = 0; i < this.hiddenFriends.Count; i++)
		{
			if (socialFriend.getUserId().Equals(this.hiddenFriends[i]))
			{
				hiddenFriendsIndex = i;
			}
		}

		socialFriend.setHiddenByUser(hidden);

		if (hidden == true)
		{
			if (hiddenFriendsIndex == -1)
			{
				this.hiddenFriends.Add(socialFriend.getUserId());
				this.saveHiddenFriendList();
			}
		}
		else
		{
			if (hiddenFriendsIndex != -1)
			{
				this.hiddenFriends.RemoveAt(hiddenFriendsIndex);
				this.saveHiddenFriendList();
			}
		}	

		this.detectSecondaryFriends();
	}



	/// <summary>
	/// Handles a metadata batch response. The busy flag is cleared first, so the next batch can
	/// start even if parsing returns early. The body holds one user per line, as the user id, a
	/// colon, then that user's metadata.
	/// </summary>
	private void gotMetaDataCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		me.retrievingMetaData = false;

		string stringResponse;
		
		try
		{
			// Default is the platform's default text encoding; a decode failure drops the whole
			// batch without notifying the metadata callback.
			stringResponse = System.Text.Encoding.Default.GetString(pData);
		}
		catch (System.Exception e)
		{					
			return;
		}

		if (stringResponse.Equals("BAD_VERSION"))
			return;

		string[] metaDataResponseSplit = stringResponse.Split('\n');

		foreach (string metaDataUserResponse in metaDataResponseSplit)
		{
			string[] metaDataUserSplit = metaDataUserResponse.Split(':');
	
			// For the line "42:a:b", field 0 "42" is the user id and the loop below rebuilds "a:b"
			// as the metadata.
			string userIdResponse = metaDataUserSplit[0];
			
			string metaDataResponse = string.Empty;
			
			// Because of the possibility of having ':' in the meta data, we need to re-add them.		
			for (int i = 1; i < metaDataUserSplit.Length; i++)
			{
				if (i != 1)
					metaDataResponse += ":";
				metaDataResponse += metaDataUserSplit[i];
			}
			
			// Ids the manager does not know are ignored; known friends get their metadata and
			// become eligible for display and secondary detection.
			SocialFriend socialFriend = me.getFriendWithId(metaDataUserSplit[0]);
			
			if (socialFriend != null)
			{
				socialFriend.setMetaData(metaDataResponse);
				socialFriend.setHiddenDueToMissingMetadata(false);
			}
		}
        
		// Rerun because friends that just got metadata can now pair up with their duplicates on
		// other services.
		me.detectSecondaryFriends();

		if (me.metaDataUserCallback != null && me.pMetaDataUserData != null)
			me.metaDataUserCallback(me.pMetaDataUserData);
	}


	/// <summary>
	/// Only clears the busy flag; friends in the failed batch were already removed from the queue
	/// and are not retried here.
	/// </summary>
	private void gotMetaDataFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		me.retrievingMetaData = false;
	}



	/// <summary>
	/// Saves the downloaded bytes as "&lt;userId&gt;.jpg" under the persistent data folder, then
	/// decodes them into a texture for the friend. Clearing the target and flag at the end lets
	/// checkUserImageQueue start the next download.
	/// </summary>
	private void gotUserPictureCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;

		string filename = me.retrievingUserImageUser.getUserId();
		filename += ".jpg";
		
		// If the user id would place the file outside the persistent data folder, the path is null
		// and only the file write is skipped; the texture is still set.
		string imagePath = getPathInsideFolder(Application.persistentDataPath, filename);
		if (imagePath != null)
			File.WriteAllBytes(imagePath, pData);
			
		// LoadImage resizes the texture to the decoded image, so the initial 0 by 0 size does not
		// matter.
		Texture2D texture = new Texture2D(0, 0);
		texture.LoadImage(pData);
		me.retrievingUserImageUser.setUserImage(texture);

		me.retrievingUserImageUser = null;
		me.retrievingUserImage = false;
	}


	/// <summary>
	/// Resolves filename under baseFolder and returns null if the result leaves it. With base
	/// "/data", "x.jpg" gives "/data/x.jpg", while "../x.jpg" gives "/x.jpg", which fails the
	/// prefix check. The trailing separator added to basePath keeps "/data2/x.jpg" from counting as
	/// inside "/data".
	/// </summary>
	private static string getPathInsideFolder(string baseFolder, string filename)
	{
		string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(Path.Combine(basePath, filename));

		if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
			return null;

		return fullPath;
	}


	/// <summary>
	/// On failure the friend is not requeued; the next queued friend starts on the following frame.
	/// </summary>
	private void gotUserPictureFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		me.retrievingUserImageUser = null;
		me.retrievingUserImage = false;
	}





	/// <summary>
	/// Sends an interaction from the player to one or more friends of the same service, taken from
	/// the first friend's type. Returns false for a null or empty array, or when that service is
	/// missing or logged out. Unlike the upload calls, this has no busy flag, so several can be in
	/// flight.
	/// </summary>
	public bool interactWithFriend(SocialFriend[] socialFriends, int interactionType, string interactionData, InteractWithFriendCallback interactWithFriendUserCallback, System.Object pUserData)
	{
		if (socialFriends == null)
			return false;

		if (socialFriends.Length == 0)
			return false;

		SocialService socialService = getSocialServiceWithType(socialFriends[0].getFriendType());
		
		if (socialService == null || socialService.isLoggedIn() == false)
			return false;

		// The entry is registered before the request starts so the response handlers can find it
		// by connection.
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.socialFriends = socialFriends;
		connectionCallback.callback = interactWithFriendUserCallback;
		connectionCallback.userData = pUserData;


		connectionCallbacks.Add(connectionCallback);


		
		// Builds the payload as
		// interactionData:type:userId:firstName:lastName:serviceType:appVersion.
		// retrieveSocialInteractionsCallback rebuilds this exact string on the receiving side to
		// check the hash.
		string interactDataString = string.Empty;		
		interactDataString += interactionData;
		interactDataString += ":";
		interactDataString += interactionType.ToString();
		interactDataString += ":";
		interactDataString += socialService.getUserId();
		interactDataString += ":";
		interactDataString += socialService.getFirstName();
		interactDataString += ":";
		interactDataString += socialService.getLastName();
		interactDataString += ":";
		interactDataString += ((int)socialService.getType()).ToString();
		interactDataString += ":";
		interactDataString += SystemShell.GetAppVersion();

		string data = interactDataString;		

		string interactionSalt = serverOptions.getInteractionSalt();
		string h0 = interactionSalt + data;

		// h1 is the MD5 of the interaction salt followed by the payload; it travels after the
		// payload and is checked when the interaction is received.
		string h1 = Md5Util.Md5(h0);

        // Two friends give "v=1&userid=A,B&data=<payload>:<h1>:"; the trailing colon is part of
        // what gets checksummed.
        string query = string.Empty;
        query += "v=";
        query += "1";
        query += "&userid=";
        for (int i = 0; i < socialFriends.Length; i++)
        {
            if (i > 0)
                query += ",";
            query += socialFriends[i].getUserId();
        }
		query += "&data=";
		query += data;
		query += ":";
		query += h1;
		query += ":";




		// The whole query is checksummed again with a second salt and appended as the h parameter.
		string interactionQuerySalt = serverOptions.getInteractionQuerySalt();
		string query2 = interactionQuerySalt + query;

		string checksum = Md5Util.Md5(query2);


        string url = string.Empty;
        url += serverOptions.getBaseUrl();
        url += "/givegift.php?";
        url += query;
		url += "&h=";
		url += checksum;

		Debug.Log ("Interact With Friend: \n" + url);

		// The return value only says whether the request started; the outcome arrives through
		// interactWithFriendCallback or interactWithFriendFailedCallback.
		bool result = connectionCallback.urlConnection.NewRequest(url, interactWithFriendCallback, interactWithFriendFailedCallback, this, 20.0f);
		
		return result;
	}


	/// <summary>
	/// Reports success only for the bodies "SUCCESS" and " SUCCESS" (with a leading space).
	/// "BAD_VERSION", any other body or a decode error report false with the same friend array.
	/// </summary>
	private void interactWithFriendCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;

		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			InteractWithFriendCallback userCallback = (InteractWithFriendCallback)connectionCallback.callback;

			string stringResponse;

			// Sometimes, we get a http 200 code back but don't really get any data.  Guard against this.
			
			try
			{
				stringResponse = System.Text.Encoding.Default.GetString(pData);
			}
			catch (System.Exception e)
			{		
				Debug.Log ("Interact with Friend Callback: Response String Exception");
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);			
				return;
			}
			
			if (stringResponse.Equals("SUCCESS"))
			{
				Debug.Log ("Interact with Friend Callback: SUCCESS");
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, true);
				return;
			}
			else if (stringResponse.Equals(" SUCCESS"))
			{
				Debug.Log ("Interact with Friend Callback: SUCCESS with a space?");
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, true);
				return;
			}
			else if (stringResponse.Equals("BAD_VERSION"))
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
				return;
			}

			Debug.Log ("Interact with Friend Callback: (" + stringResponse + ")");
			
			userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
		}
		else
		{
			Debug.Log ("Interact with Friend Callback: No connection");

		}
	}


	/// <summary>
	/// Network failure reports false to the caller's delegate when the entry is still registered
	/// and has user data.
	/// </summary>
	private void interactWithFriendFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			InteractWithFriendCallback userCallback = (InteractWithFriendCallback)connectionCallback.callback;
			userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
		}
	}


	/// <summary>
	/// Sends an interaction like interactWithFriend and, in the same request, uploads the player's
	/// gamestate as POST data. Only one may be in flight, guarded by interactingAndUploading. The
	/// first friend's service must exist and be logged in.
	/// </summary>
	public bool interactAndUpload(SocialFriend[] socialFriends, int interactionType, string interactionData, byte[] pData, int numBytes, string metaData, InteractAndUploadCallback interactAndUploadUserCallback, System.Object pUserData)
	{
		if (interactingAndUploading == true)
			return false;
		
		if (socialFriends[0] == null)
			return false;
		
		SocialService socialService = getSocialServiceWithType(socialFriends[0].getFriendType());
		
		if (socialService == null || socialService.isLoggedIn() == false)
			return false;
		
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.socialFriends = socialFriends;
		connectionCallback.callback = interactAndUploadUserCallback;
		connectionCallback.userData = pUserData;
		
		this.connectionCallbacks.Add(connectionCallback);
		
		string interactDataString = string.Empty;		
		interactDataString += interactionData;
		interactDataString += ":";
		interactDataString += interactionType.ToString();
		interactDataString += ":";
		interactDataString += socialService.getUserId();
		interactDataString += ":";
		interactDataString += socialService.getFirstName();
		interactDataString += ":";
		interactDataString += socialService.getLastName();
		interactDataString += ":";
		interactDataString += ((int)socialService.getType()).ToString();
		interactDataString += ":";
		interactDataString += SystemShell.GetAppVersion();

		string data = interactDataString;
		
		string interactionSalt = serverOptions.getInteractionSalt();
		string h0 = interactionSalt + data;
		
		string h1 = Md5Util.Md5(h0);

        string query = string.Empty;
        query += "v=";
        query += "1";
        query += "&userid=";
        for (int i = 0; i < socialFriends.Length; i++)
        {
            if (i > 0)
                query += ",";
            query += socialFriends[i].getUserId();
        }
		query += "&data=";
		query += data;
		query += ":";
		query += h1;
		query += ":";
		// After the signed interaction data, the query carries the metadata version, the last
		// applied interaction id, the caller's metadata and an id parameter per logged-in service.
		query += "&md_v=";
		query += this.metaDataVersion.ToString();
		query += "&gt=";
		query += this.lastAppliedSocialInteractionId;
		query += "&mdata=";
		query += metaData;
		
		// Parameters are numbered by list position plus one and written only for logged-in
		// services. With services at index 0 and 1 where only 1 is logged in, only "&id2="
		// appears.
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			socialService = getSocialService(i);
			
			if (socialService != null && socialService.isLoggedIn())
			{
				query += "&id" + (i + 1).ToString() + "=";
				query += socialService.getUserId();
			}
		}
		
		// The MD5 of the first numBytes bytes of pData lets the server check the posted body; it
		// is part of the checksummed query.
		string fileHash = Md5Util.Md5(pData, 0, numBytes);

		query += "&fh=";
		query += fileHash;

		string interactionQuerySalt = serverOptions.getInteractionQuerySalt();
		string query2 = interactionQuerySalt + query;
		
		string checksum = Md5Util.Md5(query2);
		
        string url = string.Empty;
        url += serverOptions.getBaseUrl();
        url += "/savegivestate.php?";
        url += query;
		url += "&h=";
		url += checksum;		
		
		Debug.Log ("Interact and Upload: \n" + url);

		// The busy flag takes the start result, so a request that fails to start leaves the
		// manager free for the next try.
		this.interactingAndUploading = connectionCallback.urlConnection.NewRequestWithPostData(url, interactAndUploadCallback, interactAndUploadFailedCallback, this, pData);
		
		return this.interactingAndUploading;
	}


	/// <summary>
	/// "SUCCESS" and " SUCCESS" report true. "SAVE_FAILED", "GIFT_FAILED", any other body and
	/// decode errors all report false. The busy flag is cleared on every path, including when no
	/// entry is found.
	/// </summary>
	private void interactAndUploadCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			InteractAndUploadCallback userCallback = (InteractAndUploadCallback)connectionCallback.callback;
			
			string stringResponse;
			
			// Sometimes, we get a http 200 code back but don't really get any data.  Guard against this.
			
			try
			{
				stringResponse = System.Text.Encoding.Default.GetString(pData);
			}
			catch (System.Exception e)
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
				me.interactingAndUploading = false;
				return;
			}
			
			if (stringResponse.Equals("SUCCESS"))
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, true);
			}
			else if (stringResponse.Equals(" SUCCESS"))
			{
				Debug.Log ("interactAndUploadCallback: SUCCESS with a space returned from server?");
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, true);
			}
			else if (stringResponse.Equals("SAVE_FAILED"))
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
			}
			else if (stringResponse.Equals("GIFT_FAILED"))
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
			}
			else
			{
				userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
			}
		}
		
		me.interactingAndUploading = false;
	}
	
	
	/// <summary>
	/// Reports false if the entry is still registered, and clears the busy flag either way.
	/// </summary>
	private void interactAndUploadFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			InteractAndUploadCallback userCallback = (InteractAndUploadCallback)connectionCallback.callback;
			userCallback(connectionCallback.userData, connectionCallback.socialFriends, false);
		}
		
		me.interactingAndUploading = false;
	}
	
	
	
	private int getSocialInteractionCount()
	{
		return this.socialInteractionQueue.Count;
	}
	
	
	
	
	/// <summary>
	/// Hands out the oldest queued interaction and records its id as the resume point. It returns
	/// null while a poll is in flight, so the queue is not consumed while it may still be growing.
	/// </summary>
	public SocialInteraction popSocialInteraction()
	{
		if (this.socialInteractionQueue.Count == 0)
			return null;

		if (this.retrievingSocialInteractions)
			return null;

		SocialInteraction socialInteraction = this.socialInteractionQueue[0];
		this.socialInteractionQueue.RemoveAt(0);
		
		this.lastAppliedSocialInteractionId = socialInteraction.getInteractionId();
		
		return socialInteraction;
	}
	
	
	/// <summary>
	/// Restores the resume point from saved game data; call it before the first poll, or polling
	/// starts without an l parameter.
	/// </summary>
	public void loadSocialInteractionPosition()
	{
		lastAppliedSocialInteractionId = GameData.Instance.GetSocialData().GetLastSocialInteractionKey();
	}
	
	
	/// <summary>
	/// Writes the resume point into game data; always returns true.
	/// </summary>
	public bool saveSocialInteractionPosition()
	{
		GameData.Instance.GetSocialData().SetLastSocialInteractionKey(lastAppliedSocialInteractionId);
		return true;
	}
	
	
	/// <summary>
	/// Parses a poll response into interactions and passes each valid one to the delegate stored by
	/// retrieveSocialInteractions. An empty body, one starting with '&lt;', a decode error, or one
	/// of the status words ends the poll with nothing delivered.
	/// </summary>
	private void retrieveSocialInteractionsCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		if ((pData.Length == 0) || (pData[0] == '<'))
		{
			me.retrievingSocialInteractions = false;
			return;
		}
		
		string response;
		
		try
		{
			response = System.Text.Encoding.Default.GetString(pData);
		}
		catch (System.Exception e)
		{
			me.retrievingSocialInteractions = false;
			return;
		}
		
		
		if (response.Equals("BAD_VERSION"))
		{
			me.retrievingSocialInteractions = false;
			return;
		}
		
		if (response.Equals("NO_DATA"))
		{
			me.retrievingSocialInteractions = false;
			return;
		}
		
		if (response.Equals("NOT_FOUND"))
		{
			me.retrievingSocialInteractions = false;
			return;
		}

		if (response.Equals("NO_DATA3"))
		{
			me.retrievingSocialInteractions = false;
			return;
		}
		
		
		// The body alternates lines: an interaction id line, then its data line. A trailing id
		// with no data line is dropped by the bounds check below.
		string[] socialInteractionResponseSplit = response.Split('\n');
		
		for (int i = 0; i < socialInteractionResponseSplit.Length; i+=2)
		{
			if (i+1 >= socialInteractionResponseSplit.Length)
				break;
			
			string hash = socialInteractionResponseSplit[i];
			string data = socialInteractionResponseSplit[i+1];
			
			
			// Fields are read from the end, so interactionData may itself contain colons. With
			// exactly 10 fields: 0 is the data, 1 the type, 2 the user id, 3 and 4 the names, 5
			// the service type, 6 the app version, 7 the hash, 8 the timestamp, and 9 is not read.
			string[] dataSplit = data.Split(':');
			
			if (dataSplit.Length < 10)
				continue;
			
			
			long timestamp;
			if (!long.TryParse(dataSplit[dataSplit.Length-2], out timestamp))
				continue;
			string interactionId = hash;
			string h = dataSplit[dataSplit.Length-3];
			
			
			
			string appVersion = dataSplit[dataSplit.Length-4];
			int socialServiceType;
			if (!int.TryParse(dataSplit[dataSplit.Length-5], out socialServiceType))
				continue;
			string lastName = dataSplit[dataSplit.Length-6];
			string firstName = dataSplit[dataSplit.Length-7];
			string userId = dataSplit[dataSplit.Length-8];
			int interactionType;
			if (!int.TryParse(dataSplit[dataSplit.Length-9], out interactionType))
				continue;
			
			
			// Rejoins every field before the type with colons, rebuilding interactionData as it
			// was sent.
			string d1 = string.Empty;
			for (int j = 0; j < dataSplit.Length-9; j++)
			{	
				if (j != 0)
					d1 += ":";
				d1 += dataSplit[j];
			}
			
			string interactionData = d1;
			
			// Rebuilds the signed payload in the same order as interactWithFriend, so the salted
			// MD5 below matches the sender's h1 only if no field was altered.
			d1 += ":";
			d1 += interactionType.ToString();
			d1 += ":";
			d1 += userId;
			d1 += ":";
			d1 += firstName;
			d1 += ":";
			d1 += lastName;
			d1 += ":";
			d1 += ((int)socialServiceType).ToString();
			d1 += ":";
			d1 += appVersion;
			
			string rawData = d1;
			
			
			string interactionSalt = me.serverOptions.getInteractionSalt();
			string hashData = interactionSalt + rawData;
			string hash2 = Md5Util.Md5(hashData);	
			
			
			
			// Entries whose hash does not match are skipped silently, as are entries with fewer
			// than 10 fields or unparsable numbers.
			if (hash2.Equals(h) == false)
				continue;
			
			
			
			SocialServiceType socialServiceTypeEnum = (SocialServiceType)socialServiceType;
			
			// A sender who is not yet a known friend is added, hidden until metadata arrives, so
			// the interaction can still refer to a SocialFriend object.
			SocialFriend socialFriend = me.getFriendWithId(userId);
			
			if (socialFriend == null)
			{
				socialFriend = new SocialFriend(firstName, lastName, userId, string.Empty, string.Empty, string.Empty, socialServiceTypeEnum);
				socialFriend.setHiddenDueToMissingMetadata(true);
				me.socialFriends.Add(socialFriend);
			}
			
			SocialInteraction socialInteraction = new SocialInteraction(interactionId, socialFriend, interactionType, interactionData, appVersion, timestamp);
			
			if (me.retrievingSocialInteractionsUserCallback != null && me.pRetrievingSocialInteractionsUserData != null)
				me.retrievingSocialInteractionsUserCallback(me.pRetrievingSocialInteractionsUserData, socialInteraction);
		}


		// The delegate and its user data are cleared before the flag, so a new poll registers
		// fresh ones.
		me.retrievingSocialInteractionsUserCallback = null;
		me.pRetrievingSocialInteractionsUserData = null;		
		me.retrievingSocialInteractions = false;
	}
	
	
	private void retrieveSocialInteractionsFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		me.retrievingSocialInteractionsUserCallback = null;
		me.pRetrievingSocialInteractionsUserData = null;		
		me.retrievingSocialInteractions = false;
	}
	
	
	/// <summary>
	/// Starts a poll unless one is running, remembering the delegate for the response handler. The
	/// query always has id1 to id3; a slot is empty when no service exists at that index or it is
	/// not logged in.
	/// </summary>
	private bool retrieveSocialInteractions(RetrieveSocialInteractionsCallback retrieveSocialInteractionsUserCallback, System.Object pUserData)
	{
		if (this.retrievingSocialInteractions == true)
			return false;
		
		
		retrievingSocialInteractionsUserCallback = retrieveSocialInteractionsUserCallback;
		pRetrievingSocialInteractionsUserData = pUserData;
		
		
        string query = string.Empty;
        query += serverOptions.getBaseUrl();
        query += "/getgifts.php?";
        query += "v=";
		query += "1";
		query += "&cs=";
		query += SystemShell.getCustomerServiceID();

		for (int i = 0; i < 3; i++)
		{
			if (i < socialServices.Count)
			{
				query += "&id" + (i+1).ToString() + "=";
				
				SocialService socialService = getSocialService(i);
				if (socialService != null && socialService.isLoggedIn())
					query += socialService.getUserId();
				else
					Debug.Log ("Social Service (" + (i+1) + ") does not exist or is not logged in");
			}
			else
			{
				query += "&id" + (i+1).ToString() + "=";
			}
		}
		
		
		// The resume point is the newest queued interaction if any, so the server is asked only
		// for later ones; otherwise it is the last popped id. With neither, l is left out.
		if (this.socialInteractionQueue.Count > 0)
		{
			SocialInteraction lastSocialInteraction = this.socialInteractionQueue[this.socialInteractionQueue.Count-1];
			query += "&l=";
			query += lastSocialInteraction.getInteractionId();
		}
		else if (!this.lastAppliedSocialInteractionId.Equals(string.Empty))
		{
			query += "&l=";
			query += this.lastAppliedSocialInteractionId;
		}
		
		string url = query;
		
		Debug.Log ("Retrieve Social Interactions: \n" + url);

		retrievingSocialInteractions = this.retrieveSocialInteractionsUrlConnection.NewRequest(url, retrieveSocialInteractionsCallback, retrieveSocialInteractionsFailedCallback, this, 20.0f);
		return retrievingSocialInteractions;
	}


	/// <summary>
	/// Reports true only for the exact body "SUCCESS"; everything else, including a leading space
	/// or a decode error, reports false. The busy flag is cleared on every path.
	/// </summary>
	private void uploadGamestateCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;

		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			UploadGamestateCallback userCallback = (UploadGamestateCallback)connectionCallback.callback;
			
			string stringResponse;
			
			// Sometimes, we get a http 200 code back but don't really get any data.  Guard against this.
			
			try
			{
				stringResponse = System.Text.Encoding.Default.GetString(pData);
			}
			catch (System.Exception e)
			{
				userCallback(connectionCallback.userData, false);
				me.uploadingGamestate = false;
				return;
			}
			
			if (stringResponse.Equals("SUCCESS"))
			{
				userCallback(connectionCallback.userData, true);
			}
			else 
			{
				userCallback(connectionCallback.userData, false);
			}
		}
		
		me.uploadingGamestate = false;
	}


	private void uploadGamestateFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			UploadGamestateCallback userCallback = (UploadGamestateCallback)connectionCallback.callback;
			userCallback(connectionCallback.userData, false);
		}
		
		me.uploadingGamestate = false;
	}


	/// <summary>
	/// Posts the gamestate bytes with the caller's metadata, requiring at least one logged-in
	/// service and no upload already in flight.
	/// </summary>
	public bool uploadGamestate(byte[] pData, int numBytes, string metaData, UploadGamestateCallback uploadGamestateUserCallback, System.Object pUserData)
	{
		if (this.uploadingGamestate == true)
			return false;
		
		if (!isLoggedIn())
			return false;
		
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.callback = uploadGamestateUserCallback;
		connectionCallback.userData = pUserData;
		
		this.connectionCallbacks.Add(connectionCallback);
		
	
        // Starts with the data version rather than the fixed "1" of the interaction calls, and
        // carries no signed interaction payload.
        string query = string.Empty;
        query += "v=";
        query += this.dataVersion.ToString();
        query += "&md_v=";
		query += this.metaDataVersion.ToString();
		query += "&gt=";
		query += this.lastAppliedSocialInteractionId;
		query += "&mdata=";
		query += metaData;

		
		SocialService socialService;
		
		for (int i = 0; i < this.socialServices.Count; i++)
		{
			socialService = getSocialService(i);
			
			if (socialService != null && socialService.isLoggedIn())
			{
				query += "&id" + (i + 1).ToString() + "=";
				query += socialService.getUserId();
			}
		}	
		
		string fileHash = Md5Util.Md5(pData, 0, numBytes);
		
		query += "&fh=";
		query += fileHash;



		string queryData = query;

		string interactionQuerySalt = serverOptions.getInteractionQuerySalt();
		// The checksum here is the MD5 of salt, query and file hash joined. The file hash also
		// appears inside the query, so it is covered twice, unlike interactAndUpload.
		string query2 = interactionQuerySalt + queryData + fileHash;
		
		string checksum = Md5Util.Md5(query2);
		
        string url = string.Empty;
        url += serverOptions.getBaseUrl();
        url += "/savegamestate.php?";
        url += query;
		url += "&h=";
		url += checksum;	
		
		Debug.Log ("Upload Gamestate: \n" + url);

		this.uploadingGamestate = connectionCallback.urlConnection.NewRequestWithPostData(url, uploadGamestateCallback, uploadGamestateFailedCallback, this, pData);
		
		return this.uploadingGamestate;
	}

	
	/// <summary>
	/// Splits a downloaded gamestate into an optional interaction block and the raw game data.
	/// gamestateDataStart tells the caller where the game data begins, and null is returned when
	/// there is no valid block.
	/// </summary>
	public List<SocialInteraction> getSocialInteractionsFromGamestateData(byte[] pData, int numBytes, out int gamestateDataStart)
	{	
		// The buffer needs more than 8 bytes and must begin with the ASCII bytes 'g','i','f','t'.
		// Otherwise the whole buffer counts as game data and the start is 0. Bytes 4 to 7 are not
		// examined.
		if (numBytes <= 8 || pData[0] != 'g' || pData[1] != 'i' || pData[2] != 'f' || pData[3] != 't')
		{
			gamestateDataStart = 0;
			return null;
		}
		
		int offset = 8;

		// Reads bytes 8 to 11 as a little-endian 32-bit length. Bytes 10 00 00 00 give 16.
		int metaOffset = (pData[offset] & 0xFF) | ((pData[offset+1] & 0xFF) << 8) | ((pData[offset+2] & 0xFF) << 16) | ((pData[offset+3] & 0xFF) << 24);

		// A length of zero or below, or one over numBytes - 8, means no usable block, and game
		// data is taken to start at byte 8.
		if (metaOffset <= 0 || metaOffset > numBytes-8)
		{
			gamestateDataStart = offset;
			return null;
		}

		offset += 4;
		// With a length of 16, the interaction text spans bytes 12 to 27 and game data starts at
		// 28.
		gamestateDataStart = offset + metaOffset;
		
		
		string fileMetaDataString;
		
		try
		{
			fileMetaDataString = System.Text.Encoding.Default.GetString(pData, offset, metaOffset);
		}
		catch (System.Exception e)
		{
			// On a decode error, gamestateDataStart has already been set past the block, so the
			// caller still gets the game data offset.
			return null;
		}
		
		
		
		List<SocialInteraction> socialInteractions = new List<SocialInteraction>();
		// Each line is one serialized interaction checked with the interaction salt; lines that
		// SocialInteraction.deserialize rejects are skipped, so the list can be empty.
		string[] iSplit = fileMetaDataString.Split('\n');
		
		string interactionSalt = serverOptions.getInteractionSalt();
		
		
		for (int i = 0; i < iSplit.Length; i++)
		{
			SocialInteraction socialInteraction = SocialInteraction.deserialize(iSplit[i], interactionSalt);
			
			if (socialInteraction != null)
				socialInteractions.Add(socialInteraction);
		}
		
		return socialInteractions;
	}

	
	/// <summary>
	/// Passes the downloaded buffer to the caller with the interactions parsed from its header. For
	/// a 100-byte body with a 16-byte block, the offset is 28 and the length 72. Without a header,
	/// the offset is 0 and the interactions are null.
	/// </summary>
	private void retrieveGamestateForFriendCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;

		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null && me.retrieveGamestateForFriendUser != null)
		{
			RetrieveGamestateForFriendCallback userCallback = (RetrieveGamestateForFriendCallback)connectionCallback.callback;

			int gamestateDataStart = 0;
			List<SocialInteraction> socialInteractions = me.getSocialInteractionsFromGamestateData(pData, pData.Length, out gamestateDataStart);

			userCallback(connectionCallback.userData, me.retrieveGamestateForFriendUser, socialInteractions, pData, gamestateDataStart, pData.Length - gamestateDataStart);
		}


		me.retrievingGamestateForFriend = false;
	}



	/// <summary>
	/// Reports the friend with null data and zero length so the caller can tell failure from an
	/// empty gamestate.
	/// </summary>
	private void retrieveGamestateForFriendFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null && me.retrieveGamestateForFriendUser != null)
		{
			RetrieveGamestateForFriendCallback userCallback = (RetrieveGamestateForFriendCallback)connectionCallback.callback;
			userCallback(connectionCallback.userData, me.retrieveGamestateForFriendUser, null, null, 0, 0);
		}
		
		me.retrievingGamestateForFriend = false;
	}

	/// <summary>
	/// Fetches a friend's gamestate, one at a time, and only when the friend's service exists and
	/// is logged in. The friend is remembered in a field because the response delegate receives
	/// only the connection.
	/// </summary>
	public bool retrieveGamestateForFriend(SocialFriend socialFriend, RetrieveGamestateForFriendCallback retrieveGamestateForFriendUserCallback, System.Object pUserData)
	{
		if (this.retrievingGamestateForFriend == true)
			return false;
		
		SocialService socialService = getSocialServiceWithType(socialFriend.getFriendType());
		
		if (socialService == null || socialService.isLoggedIn() == false)
			return false;
		
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.callback = retrieveGamestateForFriendUserCallback;
		connectionCallback.userData = pUserData;
		
		this.connectionCallbacks.Add(connectionCallback);

		this.retrieveGamestateForFriendUser = socialFriend;

        string query = string.Empty;
        query += serverOptions.getBaseUrl();
        query += "/getsng.php?";
        query += "v=";
        query += this.dataVersion.ToString();
        query += "&gv=";
		query += "1";
		query += "&u=";
		query += socialFriend.getUserId();

		
		string url = query;
		
		Debug.Log ("Retrieve Gamestate for Friend: \n" + url);

		this.retrievingGamestateForFriend = connectionCallback.urlConnection.NewRequest(url, retrieveGamestateForFriendCallback, retrieveGamestateForFriendFailedCallback, this, 20.0f);
		return this.retrievingGamestateForFriend;
	}

	/// <summary>
	/// Returns the whole body as gamestate for the requested user id, with no header parsing, then
	/// clears the stored id and the busy flag.
	/// </summary>
	private void retrieveGamestateForUserIdCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;


		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		RetrieveGamestateForUserIdCallback userCallback = (RetrieveGamestateForUserIdCallback)connectionCallback.callback;
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			userCallback(connectionCallback.userData, me.retrieveGamestateForUserIdUserId, pData, pData.Length);
		}

		me.retrieveGamestateForUserIdUserId = string.Empty;
		me.retrievingGamestateForUserId = false;
	}

	
	
	/// <summary>
	/// Reports the user id with null data and zero length, then resets the same state as the
	/// success handler.
	/// </summary>
	private void retrieveGamestateForUserIdFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;

		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		RetrieveGamestateForUserIdCallback userCallback = (RetrieveGamestateForUserIdCallback)connectionCallback.callback;
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			userCallback(connectionCallback.userData, me.retrieveGamestateForUserIdUserId, null, 0);
		}

		me.retrieveGamestateForUserIdUserId = string.Empty;
		me.retrievingGamestateForUserId = false;
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Needs no login; returns false when a fetch is running or userId is null. The id is sent as
	/// id1 and kept for the response handlers.
	/// </summary>
	public bool retrieveGamestateForUserId(string userId, RetrieveGamestateForUserIdCallback retrieveGamestateForUserIdUserCallback, System.Object pUserData)
	{
		if (this.retrievingGamestateForUserId == true)
			return false;

		if (userId == null)
			return false;
		
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.callback = retrieveGamestateForUserIdUserCallback;
		connectionCallback.userData = pUserData;
		
		this.connectionCallbacks.Add(connectionCallback);
		
		this.retrieveGamestateForUserIdUserId = userId;
		
        string query = string.Empty;
        query += serverOptions.getBaseUrl();
        query += "/getgamestate.php?";
        query += "v=";
        query += this.dataVersion.ToString();
        query += "&id1=";
		query += userId;
		

		
		string url = query;
		
		Debug.Log("Retrieve Gamestate for UserID: \n" + url);

		this.retrievingGamestateForUserId = connectionCallback.urlConnection.NewRequest(url, retrieveGamestateForUserIdCallback, retrieveGamestateForUserIdFailedCallback, this, 20.0f);
		return this.retrievingGamestateForUserId;
	}

	
	/// <summary>
	/// Hands the whole body to the caller as the random gamestate and clears the busy flag.
	/// </summary>
	private void retrieveRandomGamestateCallback(System.Object pUserData, byte[] pData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		RetrieveRandomGamestateCallback userCallback = (RetrieveRandomGamestateCallback)connectionCallback.callback;
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			userCallback(connectionCallback.userData, pData, pData.Length);
		}
		
		me.retrievingRandomGamestate = false;
	}


	/// <summary>
	/// Reports null data and zero length, then clears the busy flag.
	/// </summary>
	private void retrieveRandomGamestateFailedCallback(System.Object pUserData, UrlConnection u)
	{
		SocialManager me = (SocialManager)pUserData;
		
		ConnectionCallback connectionCallback = me.findCallbackForUrlConnection(u);
		RetrieveRandomGamestateCallback userCallback = (RetrieveRandomGamestateCallback)connectionCallback.callback;
		
		if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
		{
			userCallback(connectionCallback.userData, null, 0);
		}
		
		me.retrievingRandomGamestate = false;
	}



	/// <summary>
	/// Needs no login and sends only the data version; one request at a time.
	/// </summary>
	public bool retrieveRandomGamestate(RetrieveRandomGamestateCallback retrieveRandomGamestateUserCallback, System.Object pUserData)
	{
		if (this.retrievingRandomGamestate == true)
			return false;
		
		
		ConnectionCallback connectionCallback = new ConnectionCallback();
		connectionCallback.urlConnection = new UrlConnection();
		connectionCallback.callback = retrieveRandomGamestateUserCallback;
		connectionCallback.userData = pUserData;
		
		this.connectionCallbacks.Add(connectionCallback);
		
        string query = string.Empty;
        query += serverOptions.getBaseUrl();
        query += "/getrandomgamestate.php?";
        query += "v=";
        query += this.dataVersion.ToString();


		
		string url = query;
		
		Debug.Log("Retrieve Random Gamestate: \n" + url);

		this.retrievingRandomGamestate = connectionCallback.urlConnection.NewRequest(url, retrieveRandomGamestateCallback, retrieveRandomGamestateFailedCallback, this, 20.0f);
		return this.retrievingRandomGamestate;
	}



	private void loadHiddenFriendList()
	{
	}



	/// <summary>
	/// Joins the hidden ids with newlines and no trailing newline, so ["a","b"] is saved as "a\nb"
	/// and an empty list as an empty string.
	/// </summary>
	private void saveHiddenFriendList()
	{
		string hiddenFriendsString = string.Empty;

		for (int i = 0; i < this.hiddenFriends.Count; i++)
		{
			hiddenFriendsString += this.hiddenFriends[i];

			if (i < this.hiddenFriends.Count-1)
			 	hiddenFriendsString += "\n";			
		}

		this.saveManager.writeGlobalString(SocialManager.hiddenFriendsKey, hiddenFriendsString);
	}




	/// <summary>
	/// Returns which of two friends is the secondary copy, or null if they are not a pair. A pair
	/// needs the same non-empty unique id, and neither friend may be hidden for missing metadata or
	/// a logged-out service. The friend whose service type has the lower priority value is
	/// secondary; on equal values, the second friend is.
	/// </summary>
	private SocialFriend detectSecondaryFriend(SocialFriend socialFriend1, SocialFriend socialFriend2)
	{

		if (socialFriend1.getUniqueId().Equals(string.Empty) == true 
		    || socialFriend1.getUniqueId().Equals(socialFriend2.getUniqueId()) == false
		    || socialFriend1.isHiddenDueToMissingMetadata() == true || socialFriend1.isHiddenDueToServiceLoggedOut() == true
		    || socialFriend2.isHiddenDueToMissingMetadata() == true || socialFriend2.isHiddenDueToServiceLoggedOut() == true)
		{
			return null;
		}
		
		
		if (SocialService.socialServicePriority[(int)socialFriend1.getFriendType()] < SocialService.socialServicePriority[(int)socialFriend2.getFriendType()])
			return socialFriend1;

		return socialFriend2;
	}



	/// <summary>
	/// Clears every secondary flag, then compares each pair of friends once. This costs n(n-1)/2
	/// checks, so 100 friends give 4950. A friend can be marked by any pair it loses.
	/// </summary>
	private void detectSecondaryFriends()
	{
		for (int i = 0; i < this.socialFriends.Count; i++)
		{
			this.socialFriends[i].setHiddenAsSecondary(false);
		}

		for (int i = 0; i < this.socialFriends.Count; i++)
		{
			for (int j = i+1; j < this.socialFriends.Count; j++)
			{
				SocialFriend secondaryFriend = this.detectSecondaryFriend(this.socialFriends[i], this.socialFriends[j]);
				
				if (secondaryFriend != null)
					secondaryFriend.setHiddenAsSecondary(true);			
			}
		}
	}


	/// <summary>
	/// True while images are queued or one is downloading, so a caller can wait until the image
	/// queue is fully drained.
	/// </summary>
	public bool IsRetrievingImages()
	{
		return this.userImageQueue.Count > 0 || this.retrievingUserImage;
	}

}
