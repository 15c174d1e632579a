using UnityEngine;
using UnityEngine.UI;

using System;

/// <summary>
///  tells the state of checking loop.
/// </summary>
public class TestingStatusChecker : MonoBehaviour
{
	public Text status;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// 2 is the finished value written by QualityInspector.MakeConclusion.
		if (PlayerPrefs.GetInt("TestingMode") == 2)
		{
			status.text = "Done";
		}
		else
		{
			status.text = "Progress";
		}
	}
}
