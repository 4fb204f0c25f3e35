/*
 * Reads a text file from StreamingAssets by relative path and blocks until it is loaded.
 */
using System.IO;
using UnityEngine;

public class StreamingAssetsUtils
{
    public static string ReadAllText(string path)
    {
        var assetsPath = Application.streamingAssetsPath;
        // Adds a separating slash when the path has no leading one.
        if (!path.StartsWith("/"))
            assetsPath += "/"; // add 'slash' if needed

        assetsPath += path;

        // On Android the folder sits inside the package, so it is read through WWW and polled
        // until done.
        if (Application.platform == RuntimePlatform.Android)
        {
            var www = new WWW(assetsPath);

            while (!www.isDone)
            {
            }
            return www.text;
        }

        return File.ReadAllText(assetsPath);
    }
}
