/*
 * Wraps a loading job with its name and the tags it provides and requires, parsed from
 * comma-separated strings. This lets a scheduler match requirements to providers and run the job
 * as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is constructed from use of the LoadingJobAttribute. Do *not* use this class in actual game code.
/// </summary>
public class LoadingJobHolder
{
	private string m_name;
	private string[] m_provides;
	private string[] m_requires;
	private LoadingJob m_actionInterface;

	public LoadingJobHolder(string name, string provides, string requires, LoadingJob jobInterface)
	{
		m_name = name;

		// Split does not trim, so "a, b" yields "a" and " b". A null or empty string leaves the
		// array null.
		m_provides = !string.IsNullOrEmpty(provides) ? provides.Split(',') : null;
		m_requires = !string.IsNullOrEmpty(requires) ? requires.Split(',') : null;
		
		m_actionInterface = jobInterface;
	}
	
	//
	// Accessors
	//

	public string[] Provides
	{
		get
		{
			return m_provides;
		}
	}

	public string[] Requirements
	{
		get
		{
			return m_requires;
		}
	}

	public string Name
	{
		get
		{
			return m_name;
		}
		set
		{
			m_name = value;
		}
	}

	public IEnumerator Run(JobStatus jobStatus)
	{
		if(m_actionInterface != null)
		{
			// Yields the job's own Run result, so the caller waits on it; with no job the
			// enumerator finishes at once.
			yield return m_actionInterface.Run(jobStatus);
		}
	}

	public bool DoesProvide(string tag)
	{
		if(string.IsNullOrEmpty(tag))
		{
			return false;
		}

		int providesLength = m_provides == null ? 0 : m_provides.Length;
		for(int i = 0; i < providesLength; i++)
		{
			if(m_provides[i] == tag)
			{
				return true;
			}
		}

		return false;
	}

	public bool HasRequirements()
	{
		return m_requires != null && m_requires.Length > 0;
	}
}
