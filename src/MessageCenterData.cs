/*
 * Keeps the in-game inbox of social messages. AddMessage turns an incoming SocialInteraction into
 * a MessageCenterMessage by parsing its comma-separated data, drops duplicates through
 * shouldDiscardMessage, and appends the rest. Save and Load round-trip the list through JSON with
 * short keys. removeMessage deletes a message together with its pending Facebook app request and
 * pushes the new count to GameData. Callers read messages by position through getMessageCount and
 * getMessage.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageCenterData {

	/// <summary>
	/// Stored as its integer value under "t", so inserting or reordering members would change what
	/// saved messages load as.
	/// </summary>
	public enum MessageCenterMessageType {
		RequestLife = 0,
		GiveLife,
		RequestItem,
		GiveItem,
		SpawnItem,
		ReturnItem,
		GiveBooster,
		GiveCurrency,
		GiveClothing,
		None
	}

	/// <summary>
	/// One flat record serves every type. Fields that a type does not use keep the defaults set in
	/// AddMessage, such as -1 or 1.
	/// </summary>
	public class MessageCenterMessage {
		public MessageCenterMessageType type;
		public string senderName;
		public string senderId;
		/// <summary>
		/// When this is empty, removeMessage skips the app-request deletion.
		/// </summary>
		public string facebookAppRequestId;
		public int age;
		public int episodeIndex;
		public int hammerQuantity;
		public bool hammerCSGift;
		public int boosterType;
		public int boosterQuantity;
		public int lifeQuantity;
		public int currencyType;
		public int currencyQuantity;
		public int clothingType;
		public MessageCenterMessage(MessageCenterMessageType type, string senderName, string senderId, string facebookAppRequestId, int age, int episodeIndex, int hammerQuantity, bool hammerCSGift, int boosterType, int boosterQuantity, int lifeQuantity, int currencyType, int currencyQuantity, int clothingType) {
			this.type = type;
			this.senderName = senderName;
			this.senderId = senderId;
			this.facebookAppRequestId = facebookAppRequestId;
			this.age = age;
			this.episodeIndex = episodeIndex;
			this.hammerQuantity = hammerQuantity;
			this.hammerCSGift = hammerCSGift;
			this.boosterType = boosterType;
			this.boosterQuantity = boosterQuantity;
			this.lifeQuantity = lifeQuantity;
			this.currencyType = currencyType;
			this.currencyQuantity = currencyQuantity;
			this.clothingType = clothingType;
		}
	}

	private List<MessageCenterMessage> messages = new List<MessageCenterMessage>();

	public MessageCenterData() {
	}

	/// <summary>
	/// Every field is written for every message, whatever its type, so Load can read them all back
	/// unconditionally.
	/// </summary>
	public JSONObject Save() {
		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject messagesArray = new JSONObject(JSONObject.Type.ARRAY);
		for (int i = 0; i < messages.Count; i++)
		{
			JSONObject message = new JSONObject(JSONObject.Type.OBJECT);
			message.AddField("t", (int)messages[i].type);
			message.AddField("n", messages[i].senderName);
			message.AddField("i", messages[i].senderId);
			message.AddField("fi", messages[i].facebookAppRequestId);
			message.AddField("a", messages[i].age);
			message.AddField("e", messages[i].episodeIndex);
			message.AddField("h", messages[i].hammerQuantity);
			message.AddField("hcs", messages[i].hammerCSGift);
			message.AddField("bt", messages[i].boosterType);
			message.AddField("bq", messages[i].boosterQuantity);
			message.AddField("lq", messages[i].lifeQuantity);
			message.AddField("ct", messages[i].currencyType);
			message.AddField("cq", messages[i].currencyQuantity);
			message.AddField("cl", messages[i].clothingType);
			messagesArray.Add(message);
		}
		node.AddField("m", messagesArray);
		return node;
	}

	/// <summary>
	/// Loaded messages are appended to the current list instead of replacing it, and they bypass
	/// the duplicate checks in shouldDiscardMessage.
	/// </summary>
	public void Load(JSONObject node) {
		if(node != null) {
			JSONObject messagesArray = node.GetField("m");
			if(messagesArray != null) {
				
				for(int i=0; i<messagesArray.list.Count; i++) {
					JSONObject message = messagesArray[i];
					MessageCenterMessageType type = (MessageCenterMessageType)(int)message.GetFieldNumber("t");
					string senderName = message.GetFieldString("n");
					string senderId = message.GetFieldString("i");
					string facebookAppRequestId = message.GetFieldString("fi");
					// A missing id becomes empty, so removeMessage, which compares against
					// string.Empty, never tries to delete a null request.
					if(facebookAppRequestId == null) {
						facebookAppRequestId = string.Empty;
					}
					int age = (int)message.GetFieldNumber("a");
					int episodeIndex = (int)message.GetFieldNumber("e");
					int hammerQuantity = (int)message.GetFieldNumber("h");
					bool hammerCSGift = message.GetFieldBool("hcs");
					int boosterType = (int)message.GetFieldNumber("bt");
					int boosterQuantity = (int)message.GetFieldNumber("bq");
					int lifeQuantity = (int)message.GetFieldNumber("lq");
					int currencyType = (int)message.GetFieldNumber("ct");
					int currencyQuantity = (int)message.GetFieldNumber("cq");
					int clothingType = (int)message.GetFieldNumber("cl");
					
					messages.Add(new MessageCenterMessage(type, senderName, senderId, facebookAppRequestId, age, episodeIndex, hammerQuantity, hammerCSGift, boosterType, boosterQuantity, lifeQuantity, currencyType, currencyQuantity, clothingType));
				}
			}
		}
	}

	/// <summary>
	/// Returns true to drop the message. Only the three request and gift types handled below are
	/// ever dropped; everything else is kept.
	/// </summary>
	private bool shouldDiscardMessage(MessageCenterMessage message) {

		switch((int)message.type) {
		// Life requests are unique per sender alone, so a second one from the same senderId is
		// dropped whatever its other fields hold.
		case (int)MessageCenterMessageType.RequestLife:
			//Don't add multiple requests from the same senderId
			for(int i=0; i<messages.Count; i++) {
				if(messages[i].type == MessageCenterMessageType.RequestLife) {
					if(messages[i].senderId == message.senderId) {
						Debug.Log("Already have a life request from this senderId (" + message.senderId + "): Discard!");
						return true;
					}
				}
			}

			Debug.Log("New life request from this senderId (" + message.senderId + "): Keep!");
			return false;
		// Item requests are unique per sender and episode, so one sender can have a request
		// waiting for each of several episodes.
		case (int)MessageCenterMessageType.RequestItem:
			//Don't add multiple requests from the same senderId
			for(int i=0; i<messages.Count; i++) {
				if(messages[i].type == MessageCenterMessageType.RequestItem) {
					if(messages[i].senderId == message.senderId && 
					   messages[i].episodeIndex == message.episodeIndex) {
						Debug.Log("Already have an item request senderId (" + message.senderId + "): Discard!");
						return true;
					}
				}
			}

			Debug.Log("New item request from this senderId (" + message.senderId + "): Keep!");
			return false;
		case (int)MessageCenterMessageType.GiveItem:
			//Don't add new gifts from the same senderId if you have already received one today
			SocialFriend sf = GameData.Instance.GetSocialManager().getFriendWithId(message.senderId);
			// The social-data limit is checked only when the sender is found as a friend. An
			// unknown sender goes straight to the duplicate scan below.
			if(sf != null && !GameData.Instance.GetSocialData().CanReceiveItemFromFriend(sf, message.episodeIndex)) {
				Debug.Log("Already received an item gift from this senderId (" + message.senderId + ") for this episode (" +message.episodeIndex+ "): Discard!");
				return true;
			}

			//Don't add multiple gifts from the same senderId
			for(int i=0; i<messages.Count; i++) {
				if(messages[i].type == MessageCenterMessageType.GiveItem) {
					if(messages[i].senderId == message.senderId &&
					   messages[i].episodeIndex == message.episodeIndex) {
						Debug.Log("Have an item gift message from this senderId (" + message.senderId + ") for this episode (" + message.episodeIndex + "): Discard!");
						return true;
					}
				}
			}

			Debug.Log("Received a new item gift from this senderId (" + message.senderId + ") for this episode (" + message.episodeIndex + "): Discard!");
			
			return false;
		default:
			return false;
		}
	}

	public bool AddMessage(SocialInteraction socialInteraction) {
		MessageCenterMessageType type = MessageCenterMessageType.None;
		int interactionType = socialInteraction.getInteractionType();
		// The sender comes from the friend attached to the interaction, with the name built as
		// first and last name joined by one space.
		string senderName = socialInteraction.getSocialFriend().getFirstName() + " " + socialInteraction.getSocialFriend().getLastName();
		string senderId = socialInteraction.getSocialFriend().getUserId();
		string interactionData = socialInteraction.getInteractionData();
		int age = (int)socialInteraction.getAge();

		// Example: data "abc,3,5" splits into three parts. Split always yields at least one part,
		// so index 0 is always present.
		string[] interactionDataSplit = interactionData.Split(new char[] { ',' });

		// These will be used in all cases
		string userId = string.Empty;
		int episodeIndex = -1;
		// These defaults apply when a type does not supply a value: one hammer, one life, and -1
		// for indexes and typed quantities.
		int quantity = 1;
		bool hammerCSGift = false;
		int boosterType = -1;
		int boosterQuantity = -1;
		int lifeQuantity = 1;
		int currencyType = -1;
		int currencyQuantity = -1;
		int clothingType = -1;

		string interactionTypeString = interactionType.ToString();
		if( System.Enum.IsDefined( typeof(LorvalorSocialManager.LorvalorInteractionTypes), interactionType) )
		{
			interactionTypeString = ((LorvalorSocialManager.LorvalorInteractionTypes)interactionType).ToString();
		}
		// Analytics is recorded before any parsing, so messages that are rejected or discarded
		// below are still counted.
		GameAnalytics.GetInstance().RecordSocialMessageReceived( socialInteraction.getSocialFriend().getFriendType().ToString(), interactionTypeString );

		switch (interactionType) {
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.RequestItem):
			type = MessageCenterMessageType.RequestItem;
			// The first field is kept in userId, which is passed as the facebookAppRequestId of
			// the new message, so it is the value removeMessage later deletes.
			userId = interactionDataSplit[0];
			if(!tryGetInt(interactionDataSplit, 1, out episodeIndex))
				return false;
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.GiveItem):
			{
				type = MessageCenterMessageType.GiveItem;
				userId = interactionDataSplit[0];
				if(!tryGetInt(interactionDataSplit, 1, out episodeIndex))
					return false;
				
				// A third field turns the gift into a hammer gift: "abc,3,5" gives episodeIndex 3,
				// quantity 5 and hammerCSGift true. Without it, quantity stays 1 and the flag
				// stays false.
				if(interactionDataSplit.Length > 2) {
					if(!tryGetInt(interactionDataSplit, 2, out quantity))
						return false;
					hammerCSGift = true;
				}
				break;
			}
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.SpawnItem):
			type = MessageCenterMessageType.SpawnItem;
			userId = interactionDataSplit[0];
			if(!tryGetInt(interactionDataSplit, 1, out episodeIndex))
				return false;
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.ReturnItem):
			type = MessageCenterMessageType.ReturnItem;
			if(!tryGetInt(interactionDataSplit, 0, out episodeIndex))
				return false;
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.GiveLife):
			// A life gift ("requestId,quantity", as giftLifeToFriend sends it) is a GiveLife message.
			type = MessageCenterMessageType.GiveLife;
			userId = interactionDataSplit[0];

			// An optional second field sets lifeQuantity, otherwise one life is used. A field that
			// is present but not numeric rejects the message.
			if(interactionDataSplit.Length > 1) {
				if(!tryGetInt(interactionDataSplit, 1, out lifeQuantity))
					return false;
			}
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.RequestLife):
			type = MessageCenterMessageType.RequestLife;
			userId = interactionDataSplit[0];
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.GiveBooster):
			type = MessageCenterMessageType.GiveBooster;
			if(!tryGetInt(interactionDataSplit, 0, out boosterType) ||
			   !tryGetInt(interactionDataSplit, 1, out boosterQuantity))
				return false;
			// The booster number arrives 1-based: "2,4" becomes boosterType 1 with quantity 4. A
			// value of 0, or one past the end of GameData.Instance.Boosters, is rejected.
			boosterType = boosterType - 1; // 1 indexed
			if(boosterType < 0 || boosterType >= GameData.Instance.Boosters.Length)
				return false;
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.GiveCurrency):
			type = MessageCenterMessageType.GiveCurrency;
			if(!tryGetInt(interactionDataSplit, 0, out currencyType) ||
			   !tryGetInt(interactionDataSplit, 1, out currencyQuantity))
				return false;
			// Only currency types 0 and 1 are accepted.
			if(currencyType < 0 || currencyType >= 2)
				return false;
			break;
		case (int)(LorvalorSocialManager.LorvalorInteractionTypes.GiveClothing):
			type = MessageCenterMessageType.GiveClothing;
			if(!tryGetInt(interactionDataSplit, 0, out clothingType))
				return false;
			break;
		default:
			// Unrecognised interaction types are not rejected. They produce a None message, which
			// shouldDiscardMessage keeps.
			break;
		}
		
		MessageCenterMessage message = new MessageCenterMessage(type, senderName, senderId, userId, age, episodeIndex, quantity, hammerCSGift, boosterType, boosterQuantity, lifeQuantity, currencyType, currencyQuantity, clothingType);
		
		if(!shouldDiscardMessage(message)) {
			messages.Add(message);
			return true;
		} else {
			Debug.Log("Discarding Message");
			return false;
		}
	}

	/// <summary>
	/// Returns false instead of throwing when the index is out of range or the text is not an
	/// integer, and value is then 0.
	/// </summary>
	private static bool tryGetInt(string[] parts, int index, out int value) {
		value = 0;
		return index >= 0 && index < parts.Length && int.TryParse(parts[index], out value);
	}

	public int getMessageCount() {
		return messages.Count;
	}

	public MessageCenterMessage getMessage(int index) {
		// Out-of-range indexes return null instead of throwing.
		if(index <= -1 || index >= messages.Count)
			return null;

		return messages[index];
	}

	public void removeMessage(int index) {
		if(index > -1 && index < messages.Count) {
			MessageCenterMessage message = messages[index];
			// The Facebook service is looked up and cast before the id check, so this runs for
			// every valid index.
			SocialFacebook service = (SocialFacebook)GameData.Instance.GetSocialManager().getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
			if(message.facebookAppRequestId != string.Empty) {
				service.deleteAppRequest(message.facebookAppRequestId);
			}
			messages.RemoveAt(index);
		}

        // Runs even when the index was out of range and nothing was removed, so the stored count
        // is refreshed on every call.
        GameData.Instance.SetMessageCenterNumMessages(messages.Count);
	}

}
