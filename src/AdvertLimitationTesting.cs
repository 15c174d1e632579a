/*
 * Each frame writes every global counter's id and count into the Text, one per line, and turns the
 * assigned camera back on if it was disabled. Calling GetCount here can reset ended windows and
 * write PlayerPrefs.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class AdvertLimitationTesting : MonoBehaviour
{
    public Camera m_camera;
    public Text m_output;

    private void Update()
    {
        var builder = new StringBuilder();
        foreach (var counter in AdvertLimitRecord.GlobalTimeWindowCounters)
        {
            builder.Append(counter.Id);
            builder.Append(": ");
            builder.Append(counter.GetCount());
            builder.Append(Environment.NewLine);
        }
        m_output.text = builder.ToString();

        if (m_camera != null && !m_camera.enabled)
        {
            m_camera.enabled = true;
        }
    }
}
