/*
 * Turns serialized advert limit settings into runtime records and decides whether a placement may
 * show an advert. The plain serializable classes hold config strings. Each has a Record
 * counterpart that parses the compare type and looks up counter ids in the static
 * GlobalTimeWindowCounters list, so that list must be filled before any record is built.
 * AdvertLimitRecord.CanPass walks a placement's actions in order. The first action whose
 * conditions all hold moves AvailableFrom, which is saved in PlayerPrefs per placement.
 * IncrementPass then bumps the placement's counters for each advert shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AdvertLimitCondition
{
    public string dataId;
    public string compareType;
    public int value;
}

[Serializable]
public class AdvertLimitConditionRecord
{
    public AdvertTimeWindowCounterRecord Data;
    public AdvertLimitCompareType CompareType;
    public int Value;

    public AdvertLimitConditionRecord(AdvertTimeWindowCounterRecord data, AdvertLimitCompareType compareType, int value)
    {
        Data = data;
        CompareType = compareType;
        Value = value;
    }

    /// <summary>
    /// Returns null when compareType is null or does not name an AdvertLimitCompareType member, or
    /// when dataId matches no global counter; AdvertLimitActionRecord drops such nulls.
    /// </summary>
    public static AdvertLimitConditionRecord Create(AdvertLimitCondition condition)
    {
        AdvertLimitCompareType compareType;
        try
        {
            // The parse ignores case, so "LT" and "lt" both give the same compare type.
            compareType = (AdvertLimitCompareType)Enum.Parse(typeof(AdvertLimitCompareType), condition.compareType, true);
        }
        catch
        {
            return null;
        }

        //Find the time window in the global counters list.
        AdvertTimeWindowCounterRecord timeCounter = null;
        var limCounterCount = AdvertLimitRecord.GlobalTimeWindowCounters.Count;
        for (int j = 0; j < limCounterCount; j++)
        {
            if (AdvertLimitRecord.GlobalTimeWindowCounters[j].Id == condition.dataId)
            {
                timeCounter = AdvertLimitRecord.GlobalTimeWindowCounters[j];
                break;
            }
        }
        if (timeCounter != null)
        {
            return new AdvertLimitConditionRecord(timeCounter, compareType, condition.value);
        }
        return null;
    }
}

[Serializable]
public class AdvertLimitAction
{
    public string type;
    public string value;
    public List<AdvertLimitCondition> conditions;
}

public class AdvertLimitActionRecord
{
    public readonly string Type;
    public readonly string Value;
    public readonly List<AdvertLimitConditionRecord> Conditions;

    /// <summary>
    /// Conditions that fail to resolve are dropped without notice; if all of them drop, the action
    /// has an empty list, which CanPass treats as met.
    /// </summary>
    public AdvertLimitActionRecord(AdvertLimitAction limitAction)
    {
        Type = limitAction.type;
        Value = limitAction.value;
        var listLength = limitAction.conditions.Count;
        Conditions = new List<AdvertLimitConditionRecord>(listLength);
        for (int j = 0; j < listLength; j++)
        {
            var limCondRecord = AdvertLimitConditionRecord.Create(limitAction.conditions[j]);
            if (limCondRecord != null)
            {
                Conditions.Add(limCondRecord);
            }
        }
    }
}

[Serializable]
public class AdvertLimit
{
    public string placement;
    public List<string> counters;
    public List<AdvertLimitAction> actions;
}

public class AdvertLimitRecord
{
    /// <summary>
    /// The PlayerPrefs key holds, per placement, the unix-seconds time from which adverts may show
    /// again; the constructor reads it and CanPass writes it.
    /// </summary>
    public static readonly string AVAILABLE_FROM_FORMAT = "AdvertAvailableFrom-{0}";
    /// <summary>
    /// Shared by every record; AdvertManager.Setup fills it from the settings' globalCounters
    /// before building placement records.
    /// </summary>
    public static readonly List<AdvertTimeWindowCounterRecord> GlobalTimeWindowCounters = new List<AdvertTimeWindowCounterRecord>();
    public readonly string Placement;
    public readonly List<AdvertTimeWindowCounterRecord> Counters;
    public readonly List<AdvertLimitActionRecord> Actions;
    /// <summary>
    /// A missing PlayerPrefs key reads as 0 seconds, which gives UnixTimestampZeroDateTime itself.
    /// </summary>
    public DateTime AvailableFrom;

    public AdvertLimitRecord(AdvertLimit limit)
    {
        Placement = limit.placement;

        var limCounters = limit.counters;
        var listLength = limCounters.Count;
        var globalCounterLength = GlobalTimeWindowCounters.Count;
        Counters = new List<AdvertTimeWindowCounterRecord>(listLength);

        // Counters follow the global list's order, not the placement's. An id listed twice is
        // added twice, so IncrementPass bumps it twice. Ids with no global counter are ignored.
        for (int i = 0; i < globalCounterLength; i++)
        {
            var globalCounter = GlobalTimeWindowCounters[i];
            for (int ii = 0; ii < listLength; ii++)
            {
                if (globalCounter.Id == limCounters[ii])
                {
                    Counters.Add(globalCounter);
                }
            }
        }

        AvailableFrom = BRIBERO.Utilities.UnixTimestampZeroDateTime + TimeSpan.FromSeconds(PlayerPrefs.GetInt(string.Format(AVAILABLE_FROM_FORMAT, Placement)));
        var actionLength = limit.actions.Count;
        Actions = new List<AdvertLimitActionRecord>(actionLength);
        for (int j = 0; j < actionLength; j++)
        {
            Actions.Add(new AdvertLimitActionRecord(limit.actions[j]));
        }
    }

    /// <summary>
    /// Returns false while now is before AvailableFrom. Otherwise actions are tried in order, and
    /// the first one whose conditions all hold sets and saves a new AvailableFrom; the result is
    /// whether that time has already come. Example: a timeout action with value "300" and a
    /// condition count ge 3. When the count is 3, AvailableFrom becomes now+300s and the call
    /// returns false. With value "0" it returns true.
    /// </summary>
    public bool CanPass()
    {
        var now = GameManager.GetCurrentTime();
        if (AvailableFrom <= now)
        {
            var actionLength = Actions.Count;
            for (int a = 0; a < actionLength; a++)
            {
                var action = Actions[a];

                int conditionsMet = 0;
                var conditionLength = action.Conditions.Count;
                // Checking stops at the first failed condition, so later conditions are not
                // evaluated and their GetCount side effects do not run.
                for (int i = 0; i < conditionLength; i++)
                {
                    if (CompareCondition(action.Conditions[i]))
                    {
                        conditionsMet++;
                    }
                    else
                    {
                        break;
                    }
                }
                // conditionsMet reaches conditionLength only if every condition held; an empty
                // list passes at once.
                if (conditionsMet >= conditionLength)
                {
                    if (action.Type.Equals(AdvertLimitType.timeout.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        int timeout = 0;
                        // A value that will not parse leaves timeout at 0, so AvailableFrom equals
                        // now and the check below passes.
                        int.TryParse(action.Value, out timeout);

                        AvailableFrom = now + TimeSpan.FromSeconds(timeout);
                    }
                    else if (action.Type.Equals(AdvertLimitType.timeWindowBlock.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // If no global counter has the id named in Value, AvailableFrom stays at
                        // now and the placement passes.
                        AvailableFrom = now;
                        var globalCounterLength = GlobalTimeWindowCounters.Count;
                        for (int i = 0; i < globalCounterLength; i++)
                        {
                            var globalCounter = GlobalTimeWindowCounters[i];
                            if (globalCounter.Id == action.Value)
                            {
                                // EndTime is read as stored; it is only refreshed by a GetCount or
                                // Increment call on that counter after its window ended.
                                AvailableFrom = globalCounter.EndTime;
                                break;
                            }
                        }
                    }
                    // Saved as unix seconds so the block lasts across restarts. Action types that
                    // are neither timeout nor timeWindowBlock still save the unchanged time and
                    // pass.
                    PlayerPrefs.SetInt(string.Format(AVAILABLE_FROM_FORMAT, Placement), AvailableFrom.GetUnixTimestamp());
                    return AvailableFrom <= now;
                }
            }
            // No action triggered, so nothing is saved and the placement passes.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called by AdvertManager.ShowAdvert before the advert is shown, so a pass is counted whatever
    /// the advert's outcome.
    /// </summary>
    public void IncrementPass()
    {
        var listLength = Counters.Count;
        for (int j = 0; j < listLength; j++)
        {
            Counters[j].Increment();
        }
    }

    /// <summary>
    /// The counter's count is on the left and the configured value on the right; for example lt
    /// with Value 3 passes for counts 0, 1 and 2. GetCount may first reset an ended window.
    /// </summary>
    private static bool CompareCondition(AdvertLimitConditionRecord conditionRecord)
    {
        switch (conditionRecord.CompareType)
        {
            case AdvertLimitCompareType.lt:
            {
                    return conditionRecord.Data.GetCount() < conditionRecord.Value;
                }
            case AdvertLimitCompareType.gt:
            {
                    return conditionRecord.Data.GetCount() > conditionRecord.Value;
                }
            case AdvertLimitCompareType.le:
            {
                    return conditionRecord.Data.GetCount() <= conditionRecord.Value;
                }
            case AdvertLimitCompareType.ge:
            {
                    return conditionRecord.Data.GetCount() >= conditionRecord.Value;
                }
            case AdvertLimitCompareType.eq:
            {
                    return conditionRecord.Data.GetCount() == conditionRecord.Value;
                }
            case AdvertLimitCompareType.ne:
            {
                    return conditionRecord.Data.GetCount() != conditionRecord.Value;
                }
            default:
            {
                    return false;
                }
        }
    }
}
