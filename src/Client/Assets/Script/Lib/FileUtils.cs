/*
 * Deletes a directory if it exists and waits in 100 ms steps until it is gone; any exception is
 * logged and ends the attempt without rethrowing.
 */
using System.IO;
using System.Threading;

using UnityEngine;

/// <summary>変に例外がおきない、ファイル操作の plus alphas。</summary>
public static class FileUtils {
	public static void DeleteDirForSure(string dirPath, bool recursive) {
		if(!Directory.Exists(dirPath)) {
			return;
		}
		while(true) {
			try {
				Directory.Delete(dirPath, recursive);
			} catch(System.Exception e) {
				UnityEngine.Debug.LogException(e);
				return;
			}
			if(!Directory.Exists(dirPath)) {
				return;
			}
			Thread.Sleep(100);
		}
	}
}
