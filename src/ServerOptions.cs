using System;

#if !UNITY_WP8   // WP8 ignores unused code
#endif

#if !UNITY_WP8   // WP8 ignores unused code
using System.Text;
#endif
using UnityEngine;

// Server Options
// This handles all the setting and getting of server options that are either suppplied by environment or come from server.
//
public class ServerOptions
{
    const int saltLength = 14;
    const string alphaNumeric = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
    const int alphaNumericSize = 62;

    public delegate bool MangleFunction(ref byte[] dest, uint destSize, byte[] src, uint srcSize);

    string baseUrl;
    string updaterUrl;
    byte[] randomData;
    uint randomDataSize;
    long socialPollingInterval;
    MangleFunction mangleFunction;

    UrlConnection versionCheckConnection;
    VersionCheckStatus versionCheckStatus;

    public ServerOptions(string baseUrl, byte[] randomData, uint randomDataSize, long socialPollingInterval, MangleFunction mangleFunction = null)
    {
        this.baseUrl = baseUrl;

        if (mangleFunction == null)
        {
            this.mangleFunction = defaultMangleFunction;
        }
        else
        {
            this.mangleFunction = mangleFunction;
        }

        this.randomDataSize = randomDataSize;
        this.randomData = new byte[randomDataSize];

        System.Buffer.BlockCopy(randomData, 0, this.randomData, 0, (int)randomDataSize);

        this.socialPollingInterval = socialPollingInterval;
        this.versionCheckStatus = VersionCheckStatus.VersionCheckStatus_Idle;
    }

    public bool foundNewerVersion()
    {
        return this.versionCheckStatus == VersionCheckStatus.VersionCheckStatus_NewVersionFound;
    }

    public bool defaultMangleFunction(ref byte[] dest, uint destSize, byte[] src, uint srcSize)
    {
        int minSize = Math.Min((int)destSize, (int)srcSize);

        Buffer.BlockCopy(src, 0, dest, 0, minSize);

        for (int i = 0; i < minSize; i += 1)
        {
            dest[i] = (byte)(dest[i] ^ dest[(i + 1) % minSize]);
        }

        return (minSize > 0);
    }


    // Server based
    public string getBaseUrl()
    {
        return this.baseUrl;
    }


    // Client based
    public string getSaltString(uint index, uint saltLength)
    {
        if (randomDataSize == 0)
        {
            return string.Empty;
        }

        ushort firstRandom = (ushort)((randomData[(index * 2) % randomDataSize] << 8) + randomData[(index * 2 + 1) % randomDataSize]);

        string s = string.Empty;

        for (int i = 0; i < saltLength; i++)
        {
            s += alphaNumeric[randomData[(firstRandom + i) % randomDataSize] % alphaNumericSize];
        }

        return s;
    }

    //
    //
    public void getSaltBytes(uint index, ref byte[] dest, uint destSize)
    {
        if (randomDataSize == 0)
        {
            return;
        }

        byte[] saltKey = new byte[destSize];

        ushort firstRandom = (ushort)((randomData[(index * 2) % randomDataSize] << 8) + randomData[(index * 2 + 1) % randomDataSize]);

        for (int i = 0; i < destSize; i++)
        {
            saltKey[i] = randomData[(firstRandom + i) % randomDataSize];
        }

        mangleFunction(ref dest, destSize, saltKey, destSize);
    }

    public string getInteractionSalt()
    {
        return getSaltString(0, saltLength);
    }

    public string getInteractionQuerySalt()
    {
        return getSaltString(1, saltLength);
    }

    public string getGamestateSalt()
    {
        return getSaltString(2, saltLength);
    }



    public void getSaveSalt(ref byte[] dest, uint destSize)
    {
        getSaltBytes(6, ref dest, destSize);
    }

    public void getSaveKey(ref byte[] dest, uint destSize)
    {
        getSaltBytes(5, ref dest, destSize);
    }

    public void getGlobalSaveSalt(ref byte[] dest, uint destSize)
    {
        getSaltBytes(4, ref dest, destSize);
    }

    public void getGlobalSaveKey(ref byte[] dest, uint destSize)
    {
        getSaltBytes(3, ref dest, destSize);
    }

    // Social Polling 

    public long getSocialPollingInterval()
    {
        return this.socialPollingInterval;
    }

    public static void CheckForAppUpdatesSuccess(object pUserData, byte[] pData, UrlConnection u)
    {
        ServerOptions opts = (ServerOptions)pUserData;

        opts.versionCheckStatus = VersionCheckStatus.VersionCheckStatus_Idle;

        //Search in the data that returns from the update url for the word "version".
        if (pData != null && pData.Length > 0)
        {
            string nextVersionUsefulData = System.Text.Encoding.Default.GetString(pData);
            int versionIndex = nextVersionUsefulData.IndexOf("\"version\":\"");

            if (versionIndex != -1)
            {
                // Skip over "version":"
                versionIndex += 11;

                string nextVersion = string.Empty;

                while (versionIndex < nextVersionUsefulData.Length && nextVersionUsefulData[versionIndex] != 0 && nextVersionUsefulData[versionIndex] != '"')
                {
                    nextVersion += nextVersionUsefulData[versionIndex];

                    versionIndex += 1;
                }

                int thisVersion = SystemShell.GetAppVersionIntValue();
                string thisVersionStr = nextVersion.Replace(".", string.Empty);
                int iNewVersion = int.Parse(thisVersionStr);

                if (thisVersion < iNewVersion)
                {
                    opts.versionCheckStatus = VersionCheckStatus.VersionCheckStatus_NewVersionFound;
                }
            }
        }

        opts.versionCheckConnection = null;
    }

    //
    //
    //
    public static void CheckForAppUpdatesFail(object pUserData, UrlConnection u)
    {
        ServerOptions opts = (ServerOptions)pUserData;
        opts.versionCheckConnection = null;
    }

    public void beginCheckForAppUpdates()
    {
        if (this.versionCheckStatus != VersionCheckStatus.VersionCheckStatus_Idle)
        {
            return;
        }

        string appId = SystemShell.GetAppId();
        if (appId == null)
        {
            return;
        }

        this.versionCheckConnection = new UrlConnection();
        string updaterUrl = "http://itunes.apple.com/lookup?id=" + appId;
        const int secondsTimeout = 20;

        if (this.versionCheckConnection.NewRequest(updaterUrl, CheckForAppUpdatesSuccess, CheckForAppUpdatesFail, this, secondsTimeout))
        {
            this.versionCheckStatus = VersionCheckStatus.VersionCheckStatus_Started;
        }
        else
        {
            CheckForAppUpdatesFail(this, null);
        }
    }
}
