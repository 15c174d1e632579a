/*
 * Backs a trainer conversation's UI. Inspector events are chosen by energy checks for a
 * single-move training or a full rehearsal, and the I2 methods are localisation callbacks that
 * append costs, wait times, icons and star progress to the builder they are given. Costs and times
 * come from the server info and the player profile; while server info is missing, those callbacks
 * append "[?]".
 */
using System.Collections.Generic;
using BRIBERO;
using I2.Loc;
using SeldeVik;
using UI.Sources;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TrainerConversationScript : MonoBehaviour
{
    // Inspector:

    // Training
    public I2Tags m_i2Tags;
    /// <summary>
    /// Training outcome events; BranchDependingOnEnergyForDance invokes exactly one of these per
    /// call.
    /// </summary>
    public UnityEvent m_enoughEnergy;
    public AdvertRenderer m_adRenderer;
    public UnityEvent m_adAvailable;
    public UnityEvent m_notEnoughEnergy;

    // Rehearsal
    public UnityEvent m_enoughEnergyRehearsal;
    public AdvertRenderer m_adRendererRehearsal;
    public UnityEvent m_adAvailableRehearsal;
    public UnityEvent m_notEnoughEnergyRehearsal;

    // Common
    public UnityEvent m_commonClose;
    public UnityEvent m_commonGoToTraining;
    public UnityEvent m_commonGoToRehearsal;
    
    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;
    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;
    [Inject]
    PlayerProfile m_playerProfile;
    [Inject]
    AnalyticsHelper m_analyticsHelper;

    /// <summary>
    /// Maps each core-loop objective type to the inline image tag that ObjectiveString places after
    /// its count.
    /// </summary>
    Dictionary<GameManager.CoreLoopObjectiveType, string> m_objectiveStrings = new Dictionary<GameManager.CoreLoopObjectiveType, string>()
	{
      { GameManager.CoreLoopObjectiveType.Tile1, "<TILE1 IMAGE>" },
      { GameManager.CoreLoopObjectiveType.Tile2, "<TILE2 IMAGE>" },
      { GameManager.CoreLoopObjectiveType.Tile3, "<TILE4 IMAGE>" },
      { GameManager.CoreLoopObjectiveType.Tile4, "<TILE5 IMAGE>" },
      { GameManager.CoreLoopObjectiveType.Tile5, "<TILE6 IMAGE>" },
      { GameManager.CoreLoopObjectiveType.Tile6, "<TILE7 IMAGE>" }
	};
    
    /// <summary>
    /// Three-way branch: enough energy starts the dance and raises m_enoughEnergy; otherwise a
    /// ready advert raises m_adAvailable; otherwise m_notEnoughEnergy fires.
    /// </summary>
    public void BranchDependingOnEnergyForDance()
    {
        bool can = m_playerProfile.CanDoDancing(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
        if (can == true)
        {
            BratazoHelper.StartingDance(m_playerProfile);
            m_enoughEnergy.Invoke();
        }
        else if (m_adRenderer.CheckIsReady() == true)
        {
            m_adAvailable.Invoke();
        }
        else
        {
            m_notEnoughEnergy.Invoke();
        }
    }

    /// <summary>
    /// Same branching for a full rehearsal, using the rehearsal events and advert renderer; here
    /// the success event is invoked before the rehearsal is started.
    /// </summary>
    public void BranchDependingOnEnergyForRehearsal()
    {
        bool can = m_playerProfile.CanDoDancing(GameManager.CoreLoopTypeEnum.FullDanceTraining);
        if (can == true)
        {
            m_enoughEnergyRehearsal.Invoke();
            BratazoHelper.StartingRehearsal(m_playerProfile);
        }
        else if (m_adRendererRehearsal.CheckIsReady() == true)
        {
            m_adAvailableRehearsal.Invoke();
        }
        else
        {
            m_notEnoughEnergyRehearsal.Invoke();
        }
    }

    // Common:
    public void InvokeCommonCloseActions()
    {
        m_commonClose.Invoke();
    }

    public void InvokeCommonGoToTrainingActions()
    {
        m_commonGoToTraining.Invoke();
    }

    public void InvokeCommonGoToRehearsalActions()
    {
        m_commonGoToRehearsal.Invoke();
    }

    // I2Localization delegates:
    public void I2TrainingEnergyCost(string variable, System.Text.StringBuilder builder)
    {
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }
		
        // The float cost is truncated, not rounded, so 2.9 shows as "2".
        float cost = m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost;
        string costString = (((int)cost).ToString());
        builder.Append(costString);
    }

    public void I2TrainingEnergyOrBlank(string variable, System.Text.StringBuilder builder)
    {
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }

        float cost = m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost;
        // A zero cost appends nothing, so the energy-use line disappears from the text.
        if (cost == 0)
        {
            return;
        }

        // The phrase is translated through DynamicLocalize with this object's I2 tags.
        const string key = "Test Energy Use";
        string translatedString = DynamicLocalize.Translate(key, m_i2Tags);
        builder.Append(translatedString);
    }

    public void I2TrainingEnergyTime(string variable, System.Text.StringBuilder builder)
    {
        // Like the cost helpers this shows "[?]" until ServerInfo is loaded.
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }

        var time = m_playerProfile.GetTimeTillEnergy(m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost);
        string translatedString = string.Empty;
        // Under a minute the text shows seconds only, e.g. "42s" or "7s"; from a minute up it
        // reads e.g. "3m 05s". At under a second, nothing is appended and EnergyPassTheLimit is
        // raised instead, on every call while that holds.
        if (time.Minutes < 1)
        {
            if (time.Seconds < 10)
            {
                if (time.Seconds < 1)
                {
                    Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.EnergyPassTheLimit);
                }
                else
                {
                    translatedString = time.Seconds.ToString("D1") + "s";
                }
            }
            else
            {
                translatedString = time.Seconds.ToString("D2") + "s";
            }
        }
        else
        {
            translatedString = time.Minutes.ToString() + "m " + time.Seconds.ToString("D2") + "s";
        }
        builder.Append(translatedString);
    }

    public void I2RehearsalEnergyCost(string variable, System.Text.StringBuilder builder)
    {
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }

        float cost = m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost;
        string costString = (((int)cost).ToString());
        builder.Append(costString);
    }

    public void I2RehearsalEnergyOrBlank(string variable, System.Text.StringBuilder builder)
    {
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }

        // Same blank-on-zero rule as the training version, using the rehearsal cost and phrase.
        float cost = m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost;
        if (cost == 0)
        {
            return;
        }

        const string key = "Rehearsal Energy Use";
        string translatedString = DynamicLocalize.Translate(key, m_i2Tags);
        builder.Append(translatedString);
    }
	
    public void I2RehearsalEnergyTime(string variable, System.Text.StringBuilder builder)
    {
        if (m_galvodorApiGeneral.ServerInfo == null)
        {
            builder.Append("[?]");
            return;
        }

        // Formatting matches I2TrainingEnergyTime, but the wait is for the rehearsal energy cost.
        var time = m_playerProfile.GetTimeTillEnergy(m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost);
        string translatedString = string.Empty;
        if (time.Minutes < 1)
        {
            if (time.Seconds < 10)
            {
                if (time.Seconds < 1)
                {
                    Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.EnergyPassTheLimit);
                }
                else
                {
                    translatedString = time.Seconds.ToString("D1") + "s";
                }
            }
            else
            {
                translatedString = time.Seconds.ToString("D2") + "s";
            }
        }
        else
        {
            translatedString = time.Minutes.ToString() + "m " + time.Seconds.ToString("D2") + "s";
        }
        builder.Append(translatedString);
    }

    /// <summary>
    /// Acts only while a TextWithIcon is filling its dynamic text; the variable name is passed on
    /// as the icon to insert, and otherwise nothing is appended.
    /// </summary>
    public void I2SubstituteIcon(string variable, System.Text.StringBuilder builder)
    {
        if (TextWithIcon.m_currentlyPopulatingDynamicText != null)
        {
            var text = (TextWithIcon.m_currentlyPopulatingDynamicText as TextWithIcon);
            if (text != null)
            {
                text.I2Image(variable, builder);
            }
        }
    }

    /// <summary>
    /// Builds a newline followed by "count   icon   " for each objective, e.g. counts 3 and 5 for
    /// Tile1 and Tile2 give "\n3   &lt;TILE1 IMAGE&gt;   5   &lt;TILE2 IMAGE&gt;   ". An objective
    /// type missing from m_objectiveStrings makes the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    string ObjectiveString(List<GameManager.CoreLoopObjective> objectives, List<DanceScript.MoveType> moves)
    {
        string objective = "\n";
        for (int i = 0; i < objectives.Count; ++i)
        {
            string icon = m_objectiveStrings[objectives[i].m_objectiveType];
            objective += objectives[i].m_count + "   " + icon + "   ";
        }

        return objective;
    }

    /// <summary>
    /// Both goal callbacks run a fixed key through DynamicLocalize.ReplaceVariables with this
    /// object's tags and append the result.
    /// </summary>
    public void I2TrainingLevelGoals(string variable, System.Text.StringBuilder builder)
    {
        var key = "[NEW GOAL STRING NOT YET IMPLEMENTED]";

        var text = DynamicLocalize.ReplaceVariables(key, m_i2Tags);
        builder.Append(text);
    }

    public void I2RehearsalLevelGoals(string variable, System.Text.StringBuilder builder)
    {
        var key = "[NEW GOAL STRING NOT YET IMPLEMENTED]";

        var text = DynamicLocalize.ReplaceVariables(key, m_i2Tags);
        builder.Append(text);
    }

    /// <summary>
    /// Shows the player's stars against the count the game manager requires for rehearsal, e.g. 7
    /// of 12 gives "7 / 12  &lt;STAR IMAGE&gt;" before variables are replaced.
    /// </summary>
    public void I2RehearsalOpenProgress(string variable, System.Text.StringBuilder builder)
    {
        int stars = m_playerProfile.Stars;
        int requireStars = BRIBERO.Singleton<GameManager>.Instance.CoreLoopStarsRequiredForRehearsal;

        var key = stars + " / " + requireStars + "  <STAR IMAGE>";

        var text = DynamicLocalize.ReplaceVariables(key, m_i2Tags);
        builder.Append(text);
    }
};
