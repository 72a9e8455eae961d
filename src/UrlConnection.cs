/*
 * Runs one Unity WWW request at a time and turns its completion into a callback. A caller starts a
 * GET, a form POST or a raw-body POST, then must call Update every frame, since this is not a
 * MonoBehaviour. Update polls the request and invokes one of the two callbacks with the stored
 * user data, or the error callback on timeout. It then clears requestPending so a new request may
 * start.
 */
using UnityEngine;
using System.Text;

public class UrlConnection
{
    /// <summary>
    /// True from a successful start until Update delivers a result or a timeout, or StopRequest
    /// aborts; while true, every NewRequest variant refuses and returns false.
    /// </summary>
    public bool requestPending;
    private float timeOut;

    public UrlConnection()
    {
        requestPending = false;
    }

    private UrlRequestCallback requestCallback;
    private UrlErrorCallback errorCallback;
    private object pUserData;

    public delegate void UrlRequestCallback( object o, byte[] pData, UrlConnection u );
    public delegate void UrlErrorCallback( object o, UrlConnection u );

    public bool NewRequest( string url, UrlRequestCallback requestCallback, UrlErrorCallback errorCallback, object pUserData, float timeoutSeconds = 20f)
    {
        if( requestPending )
            return false;

        this.requestCallback = requestCallback;
        this.errorCallback = errorCallback;
        this.pUserData = pUserData;
        connection = new WWW( url );
        requestPending = true;
        // The countdown starts here; a timeout of zero or less turns it off, since Update only
        // counts down while timeOut is positive.
        timeOut = timeoutSeconds;

        return true;
    }

    /// <summary>
    /// Returns false and changes nothing when there is no request or it has already finished; after
    /// an abort, no callback fires for that request.
    /// </summary>
    public bool StopRequest()
    {
        if( connection != null && !connection.isDone )
        {
            connection.Dispose();
            connection = null;
            requestPending = false;
            return true;
        }
        return false;
    }

    public bool NewRequestWithPostData( string url, UrlRequestCallback requestCallback, UrlErrorCallback errorCallback, object pUserData, byte[] pPostData )
    {
        if( requestPending )
            return false;

        Debug.Log("Request URL: " + url);

        this.requestCallback = requestCallback;
        this.errorCallback = errorCallback;
        this.pUserData = pUserData;

        WWWForm pwf = new WWWForm();
        pwf.AddBinaryData("fnam", pPostData, "temp.bin", "form-data" );
        connection = new WWW( url, pwf );
        requestPending = true;
        timeOut = 20f;

        return true;
    }


    public bool NewRequestWithPostDataString( string url, UrlRequestCallback requestCallback, UrlErrorCallback errorCallback, object pUserData, string pPostData )
    {
        if( requestPending )
            return false;

        Debug.Log("Request URL: " + url);
        Debug.Log("Post Data: " + pPostData);


        this.requestCallback = requestCallback;
        this.errorCallback = errorCallback;
        this.pUserData = pUserData;

        // Each char becomes its two raw UTF-16 bytes in memory order, so "ab" posts a 4-byte body.
        byte []bytes = new byte[pPostData.Length * 2];
        
        System.Buffer.BlockCopy(pPostData.ToCharArray(), 0, bytes, 0, bytes.Length);
        
        connection = new WWW( url, bytes);
        requestPending = true;
        timeOut = 20f;
        
        return true;
    }
    public void Update()
    {
        if( requestPending )
        {
            if( connection.isDone )
            {
                if( connection.error != null )
                {
                    // requestPending is still true while callbacks run, so a NewRequest made from
                    // inside a callback returns false.
                    errorCallback(pUserData, this);
                }
                else
                { 	
                    // An exception thrown by the success callback is caught and reported through
                    // the error callback instead.
                    try 
                    {
                        string result = Encoding.Default.GetString(connection.bytes);
                        requestCallback(pUserData, connection.bytes, this);
                    }
                    catch (System.Exception) 
                    {
                        errorCallback(pUserData, this);
                    }
                }
                requestPending = false;
            }
        }
        if( requestPending && timeOut > 0.0f )
        {
            timeOut -= Time.deltaTime;
            if( timeOut <= 0.0f )
            {
                Debug.LogWarning("UrlConnection Timeout!");
                errorCallback(pUserData, this);
                requestPending = false;
            }
        }
    }

    private WWW connection;

    public static string EscapeWithPercents( string requestString )
    {
        return WWW.EscapeURL(requestString);
    }

    public static string EscapeWithPercentsFull( string dataString )
    {
        return WWW.EscapeURL(dataString);
    }
}
