/**
 * ResourceManager manages the loading of game objects and resources
 * in the App.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceManager {
	private static List<string> searchPaths = new List<string>();

	public static void AddSearchPath(string path) {
		if (!searchPaths.Contains(path)) {
			searchPaths.Add(path);
		}
	}
	
	public static Stream LoadBinaryStream(string filename) {
		// Check for local file system first because dynamic data always goes here
        try {
            FileStream fileStream = File.OpenRead(Application.persistentDataPath + "/" + filename);
            if (fileStream != null) {
                return fileStream;
            }
        } catch (Exception) {}

		// Now check bundle and then all search paths
		Stream resultStream;
		int doNotCheckMoreThanOnce=-1;
		while(true){
			if(doNotCheckMoreThanOnce>0)
				filename = filename.Substring(0 , doNotCheckMoreThanOnce);
			
	        if ((resultStream = loadBinaryStreamFromResources(filename)) != null) {
	            return resultStream;
	        }
	
	        foreach (string searchPathObject in searchPaths) {
	            if ((resultStream = loadBinaryStreamFromResources(searchPathObject + "/" + filename)) != null) {
	                return resultStream;
	            }
	        }

			//iOS changes capitalisation of files on compilation unless there are periods in the name.
			//aiiobb will be conv to aiiobb but aii.obb will be unaffected.
			//So that things work on iOS and Android (use obb files on android to get streaming assets for hi res objects)
			//we have to split the filename at its final dot and try that without the file suffix, as suffix0
			//is automatically removed by iOS.
			//This doesnt affect other use of filenames in the app because that second try returns null and
			//exits.
			int lastDotIndex = filename.LastIndexOf('.');
			doNotCheckMoreThanOnce = lastDotIndex;
			
			if(lastDotIndex <= 0) break;
		}
		
        return null;
	}

    private static Stream loadBinaryStreamFromResources(string filename) {
        try {
            TextAsset bindata= Resources.Load(filename) as TextAsset;
            if (bindata) {
                return new MemoryStream(bindata.bytes);
            }
        } catch (Exception) {}
        return null;
    }
}
