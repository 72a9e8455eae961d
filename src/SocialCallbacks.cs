/// <summary>
/// Callback signatures for social services. Each passes back the caller's pUserData, and most also
/// report the SocialServiceType plus a success flag or event type.
/// </summary>
public delegate void GotFriendCallback(object pUserData, SocialFriend socialFriend);

public delegate void ImageUploadCallback(object pUserData, SocialServiceType socialServiceType, bool success);

public delegate void LoginEventHandler(object pUserData, SocialServiceType socialServiceType, LoginEventType eventType);

public delegate void PostMessageCallback(object pUserData, SocialServiceType socialServiceType, bool success);
