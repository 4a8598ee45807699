/*
 * Pairs a version string with a list of ChallengeData entries, keeping the caller's list
 * reference.
 */
using System.Collections.Generic;
using UnityEngine;

class QuestDataContainer
{
	public string version;
	public List<ChallengeData> challenges;

	public QuestDataContainer(string version, List<ChallengeData> challenges)
	{
		this.version = version;
		this.challenges = challenges;
	}
}
