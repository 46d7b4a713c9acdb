/*
 * Holds a quest time box: an identifier, a duration, and reward strings keyed by rank that are
 * parsed into QuestReward when asked for.
 */
using System;
using System.Collections.Generic;

public class TimeBox
{
	public TimeBox (string id, TimeSpan duration, SortedList<int, string> rewards)
	{
		ID = id;
		Duration = duration;
		this.rewards = rewards;
	}

	public string ID { get; private set; }

	public TimeSpan Duration { get; private set; }

	public QuestReward GetReward (int rank)
	{
		return QuestReward.Parse (rewards [rank]);
	}

	SortedList<int, string> rewards;

	/// <summary>
	/// Requires exactly one reward per rank from 1 to MaxPlayerLevel. SortedList keeps its keys
	/// ascending, so checking Keys[i] == i + 1 catches gaps; for example, keys 1, 2, 4 fail at
	/// index 2. Each value is parsed only so that a bad string throws here.
	/// </summary>
	public void ValidateRewards ()
	{
		if (rewards.Count != RankStorage.Instance.MaxPlayerLevel) {
			throw new Exception (string.Format ("Invalid rewards count {0}, expected {1} for {2}", rewards.Count, RankStorage.Instance.MaxPlayerLevel, this));
		}
		for (int i = 0; i < rewards.Count; i++) {
			if (rewards.Keys [i] != i + 1) {
				throw new Exception (string.Format ("Invalid reward index {0}, expected {1} for {2}", rewards.Keys [i], i + 1, this));
			}
			QuestReward.Parse (rewards.Values [i]);
		}
	}

	public override string ToString ()
	{
		return string.Format ("TimeBox id {0}, Duration {1}", ID, Duration);
	}
}
