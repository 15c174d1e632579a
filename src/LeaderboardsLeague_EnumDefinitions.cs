/*
 * Two enums: a reward type with one member, and a match mode.
 */
using Zenject;

// enum definitions
public enum LeaderboardsLeagueRewardType { SingleSpin }

public enum LeagueTierPositionSetMatchMode { Exactly, StartAt }
