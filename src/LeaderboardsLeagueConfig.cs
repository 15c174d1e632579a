/*
 * Editor-only tool that writes the league configuration set from the inspector to a JavaScript
 * file through an inspector button.
 */
using System.IO;
using FullInspector;
using UnityEngine;

public class LeaderboardsLeagueConfig : BaseBehavior
{
    public LeagueConfigurationSet leaguesSet;

    [InspectorOrder(0)]
    [InspectorButton]
    public void SaveToJson()
    {
        string outPutJSON = JsonUtility.ToJson(leaguesSet, true);
        // Wraps the pretty-printed JSON as a CommonJS module assignment.
        outPutJSON = "const proto = module.exports = " + outPutJSON + ";";
        // This path is relative to the process's working directory, and an existing file is
        // overwritten.
        TextWriter tw = new StreamWriter("Assets/WebPlayerTemplates/Json/leaguesconfig.js");
        tw.Write(outPutJSON);
        tw.Close();
    }
} 
