/*
 * Provides named debug stopwatches that do nothing unless the static VERBOSE flag is on.
 * StartWatch creates or replaces the watch for a name, PrintWatch logs its elapsed time as
 * hours:minutes:seconds.milliseconds, and StopWatch prints and then stops it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public static class StopWatchHelper {
	public static bool VERBOSE = false;
	static Dictionary<string, Stopwatch> stopwatchesDict = new Dictionary<string, Stopwatch>();

	public static void StartWatch(string name) {
		if (VERBOSE) {
			var w = new Stopwatch();
			w.Start();
			stopwatchesDict[name] = w;
			Cat.Debug.Log("Start watch " + name);
		}
	}

	public static void PrintWatch(string name) {
        if (VERBOSE) {
			// With VERBOSE on, printing or stopping a name that was never started throws from the
			// dictionary lookup.
			var et = stopwatchesDict[name].Elapsed;
			var eTime = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", et.Hours, et.Minutes, et.Seconds, et.Milliseconds);
			Cat.Debug.LogWarning("RunTime " + name + ": " + eTime);
        }
    }
	public static void StopWatch(string name) {
		if (VERBOSE) {
			PrintWatch(name);
			stopwatchesDict[name].Stop();
		}
	}
}
