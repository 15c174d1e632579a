/*
 * Menu display data for leagues. Each tier has an id, a name and an index, plus position sets that
 * pair a position's rewards and tier-up flag with the text, prefix and suffix to show for them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LeagueTierPositionSetTextData
{
    public string Text;
    public string Prefix;
    public string Suffix;
}

public class LeagueTierPositionSetDisplayData
{
    public LeagueTierPositionSetTextData TextData;
    public LeagueTierPosition Data;
}

public class LeagueTierDisplayData
{
    public int Id;
    public string Name;
    public int TierIndex;

    public List<LeagueTierPositionSetDisplayData> PositionSets = new List<LeagueTierPositionSetDisplayData>();
}

public class LeagueDisplayData
{
    public List<LeagueTierDisplayData> Tiers = new List<LeagueTierDisplayData>();
}
