/*
 * Abstract contract for a social-network backend. Each subclass reports its type and is ticked
 * with the frame time. It also handles login and logout, profile name and image, friend refresh,
 * posting and image upload. Results go back through the handler or callback passed in, together
 * with an opaque user-data object.
 */
using System;
using UnityEngine;

public abstract class SocialService
{
    /// <summary>
    /// Shared static order of service numbers; nothing in this class reads it.
    /// </summary>
    public static int[] socialServicePriority = { 2, 0, 3, 1 };

    protected SocialService()
    {

    }

    public abstract SocialServiceType getType();
    public abstract void tick(long frameTime);

    public abstract void login();
    public abstract void logout();

    public abstract bool isLoggedIn();

    public abstract void setLoginEventHandler(LoginEventHandler loginEventHandler, object pUserData);

    public abstract String getFirstName();
    public abstract String getLastName();

    public abstract Texture2D getUserImage();
    public abstract Texture2D getUserImage(String userID);

    public abstract String getUserImageUrl();

    public abstract String getUserId();

    public abstract void updateFriends(GotFriendCallback gotFriendCallback, object pUserData);

    public abstract bool postMessage(String message, PostMessageCallback postMessageCallback = null, object pUserData = null);

    public abstract bool uploadImage(byte[] imageData, uint imageDataLength, String caption, ImageUploadCallback imageUploadCallback = null, object pUserData = null);

    /// <summary>
    /// Protected flags for subclasses; the base class neither sets nor reads them.
    /// </summary>
    protected bool wantsPostMessage = false;
    protected bool wantsUploadImage = false;
    protected bool wantsUpdateFriends = false;
}
