/*
 * Shows a blocking canvas when the app's version is older than the minimum returned by a DeltaDNA
 * "MinVersion" engagement. The check starts in Start and again on each resume, waits for the
 * Galvodor API to sync since the last pause, and hides the canvas when the response carries no
 * newer minimum.
 */
using DeltaDNA;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using Zenject;
using UnityEngine;

public class UnsupportedVersionBlocker : MonoBehaviour
{
    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

    [SerializeField]
    private GameObject m_unsupportedVersionCanvas;

    private IEnumerator UnsupportedVersionCheck()
    {
        // Polls once per frame until the profile API reports a sync after the latest pause.
        while (!m_galvodorApiGeneral.SyncedSincePause)
        {
            yield return null;
        }

        Engagement m_engagement = new Engagement("MinVersion");
        DeltaDNA.Singleton<DDNA>.Instance.RequestEngagement(m_engagement, (response) =>
        {
            bool isOutOfDate = false;
            if (response.ContainsKey("parameters"))
            {
                Dictionary<string, object> _parameters = response["parameters"] as Dictionary<string, object>;
                if (_parameters.ContainsKey("minVersion"))
                {
                    // A negative comparison means the running version is below minVersion.
                    if (BRIBERO.Utilities.CompareVersions(BootstrapScript.VersionNumberString, _parameters["minVersion"].ToString()) < 0)
                    {
                        m_unsupportedVersionCanvas.SetActive(true);
                        isOutOfDate = true;
                    }
                }
            }

            // Missing parameters, a missing minVersion or a current version all clear the canvas,
            // so a block lifts on the next check after the minimum drops.
            if(!isOutOfDate)
            {
                m_unsupportedVersionCanvas.SetActive(false);
            }
        });
    }

    private void Start()
    {
        m_unsupportedVersionCanvas.SetActive(false);

        StartCoroutine(UnsupportedVersionCheck());
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            // Stops any pending wait so the check restarts from scratch on resume.
            StopAllCoroutines();
        }
        else
        {
            StartCoroutine(UnsupportedVersionCheck());
        }
    }
}
