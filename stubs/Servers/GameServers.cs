/*
 * Stand-in for the game's servers (server time, analytics manifest, social, gifts, save sync).
 * WWW hands every http(s) request here; nothing reaches the network.
 */
using System.Collections.Generic;

public static class GameServers
{
    /// <summary>Answers one request. Returns false with an error when no stand-in serves the URL.</summary>
    public static bool Handle(string url, byte[] postData, Dictionary<string, string> headers, out byte[] reply, out string error)
    {
        reply = null;
        error = "Couldn't resolve host";
        return false;
    }
}
