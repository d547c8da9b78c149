/*
 * Overwrites deviceIDs.txt in the app's persistent data folder with the given text and a line
 * break.
 */
using UnityEngine;
using System.IO;

public static class FileHelper {

	public static void WriteToFile (string data)
    {
        StreamWriter sr = File.CreateText(Application.persistentDataPath + "/deviceIDs.txt");
        sr.WriteLine(data);
        sr.Close();
    }
}
