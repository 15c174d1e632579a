using System;
using UnityEngine;

/// <summary>
/// This attribute informs LoadingManager what a job provides and what it requires to be running before it starts processing.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LoadingJobAttribute : System.Attribute
{
	/// <summary>
	/// Requires and Provides are comma-separated tag lists; null means none.
	/// </summary>
	string m_name;
	string m_requires = null;
	string m_provides = null;

	/// <summary>
	/// The name is used only for labelling and timing, not for matching jobs.
	/// </summary>
	public LoadingJobAttribute(string name)
	{
		m_name = name;
	}

	public string Name
	{
		get{ return m_name;}
	}

	public string Requires
	{
		get{ return m_requires;}
		set{ m_requires = value;}
	}

	public string Provides
	{
		get{ return m_provides;}
		set{ m_provides = value;}
	}
}
