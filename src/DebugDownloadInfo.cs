using UnityEngine;
using Zenject;
using BRIBERO;
using System.Collections.Generic;

/// <summary>
/// Draws basic download info over the screen. To add, simply add the prefab to any Zenject context
/// </summary>
public class DebugDownloadInfo : MonoBehaviour
{
    [Inject]
    private GameUpdater m_gameUpdater;

    void OnGUI()
    {
        // Draws nothing until the updater has download info, and shows each stage with received
        // and total bytes for each file.
        if (m_gameUpdater.DownloadInfo != null)
        {
            GUILayout.BeginVertical();
            foreach (KeyValuePair<string, StageInformation> stage in m_gameUpdater.DownloadInfo.Stages)
            {
                GUILayout.Label("Stage: " + stage.Key);

                foreach (KeyValuePair<string, FileInformation> file in stage.Value.Files)
                {
                    GUILayout.Label("  File: " + file.Key + " - " + file.Value.BytesReceived + " / " + file.Value.BytesTotal);
                }
            }
            GUILayout.EndVertical();
        }
    }
}
