using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Times sections of the app (a quest, a creation). A plain class, not a MonoBehaviour, since its
/// Start takes a section and would clash with Unity's Start message.
/// </summary>
public class AppTimer {
	private static AppTimer instance = null;

	/// <summary>
	/// Created on first use.
	/// </summary>
	public static AppTimer Instance {
		get {
			if (instance == null) {
				instance = new AppTimer ();
			}
			return instance;
		}
	}

	/// <summary>
	/// Time.realtimeSinceStartup when each section was last started.
	/// </summary>
	private readonly Dictionary<TimerSection, float> startTimes = new Dictionary<TimerSection, float> ();

	private AppTimer() {
	}

	/// <summary>
	/// Starts (or restarts) timing the section from now.
	/// </summary>
	public void Start(TimerSection section) {
		startTimes [section] = Time.realtimeSinceStartup;
	}
}
