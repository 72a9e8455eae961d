/*
 * Stubs global string storage: reads return true with an empty string and ignore the default, and
 * writes store nothing.
 */
using UnityEngine;

// saves funcs.
public class SaveManager
{
    public SaveManager()
    {
    }

    public bool readGlobalString(string name, out string dest, string defaultValue)
    {
        dest = string.Empty;
        return true;
    }

    public bool writeGlobalString(string name, string value)
    {
        return true;
    }


}
