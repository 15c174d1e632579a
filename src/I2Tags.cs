/*
 * Resolves '<name>' tags in text. A VariableContext holds a literal, an I2 term or a callback.
 * I2Tags looks a name up in its serialized array, then its per-object dictionary, then a static
 * global table, and falls back to the bare name. ReplaceVariables first turns '<br>' and '&nbsp;'
 * into characters, then replaces each regex match. OnModifyLocalization hooks I2's Localize pass
 * by setting TextWithIcon.m_currentlyPopulatingDynamicText for its duration so icon callbacks know
 * their target, then clears it.
 */
using System;
using System.Text.RegularExpressions;
using FullInspector;
using UI.Sources;
using UnityEngine;

using UnityEngine.Events;

[Serializable]
public class LocalizationVariableEvent : UnityEvent<string, System.Text.StringBuilder>
{

}

[Serializable]
public class VariableContext
{
    [SerializeField]
	private string m_value;
    [SerializeField]
	private bool m_isTerm;
    [SerializeField]
	public LocalizationVariableEvent valueCallback;

	/// <summary>
	/// Not serialized and set only by the callback setters. An inspector-assigned callback
	/// therefore runs only when it has persistent listeners.
	/// </summary>
	private bool m_useCallbackIfNotNull;

	public VariableContext(string value, bool isTerm)
	{
		m_value = value;
		m_isTerm = isTerm;
		valueCallback = null;
	}

	public VariableContext(LocalizationVariableEvent callback)
	{
		m_value = null;
		m_isTerm = false;
		valueCallback = callback;
	}

	public bool IsTerm
	{
		get { return m_isTerm; }
		set { m_isTerm = value; }
	}

	public void SetValue(string value, bool isTerm)
	{
		m_value = value;
		m_isTerm = isTerm;
	}

	public void UseCallbackIfNotNull(bool value)
	{
		m_useCallbackIfNotNull = value;
	}

	public string GetValue(string name)
	{

		// A usable callback wins over the stored value. GetPersistentEventCount counts only
		// inspector-wired listeners, so runtime AddListener subscribers need the flag. Listeners
		// append to one fresh StringBuilder, and its text is the value.
		if (valueCallback != null)
		{
			if (m_useCallbackIfNotNull || valueCallback.GetPersistentEventCount() > 0)
			{
				var stringBuilder = new System.Text.StringBuilder();
				valueCallback.Invoke(name, stringBuilder);
				return stringBuilder.ToString();
			}
		}
		// Terms are translated at lookup time, so the value follows the language current when the
		// tag is resolved.
		if (IsTerm)
		{
			return I2.Loc.LocalizationManager.GetTermTranslation(m_value);
		}
		return m_value;

	}
}

[Serializable]
public class I2Variable
{
    [SerializeField]
    public string m_tag;
    [SerializeField]
    public VariableContext m_context;
}

public class I2Tags : BaseBehavior
{
    
	public bool m_relocalizeOnEnable;
    
    [SerializeField]
    private System.Collections.Generic.Dictionary<string, VariableContext> m_variables;
    
    [SerializeField]
    private I2Variable[] m_variableArray;
    /// <summary>
    /// Matches '&lt;', then one or more letters, digits, underscores, hyphens or spaces, then
    /// '&gt;', with group 1 as the name. '&lt;color=#fff&gt;' or '&lt;/color&gt;' contain other
    /// characters, so rich-text tags are left intact.
    /// </summary>
    private static string m_pattern = @"\<([A-Za-z0-9_\-\ ]+)\>";

	private static System.Collections.Generic.Dictionary<string, VariableContext> m_globalVariables = new System.Collections.Generic.Dictionary<string, VariableContext>();

	public string GetVariable(string name)
	{
		VariableContext context = null;
		if (m_variableArray != null)
		{
		    for( int i = 0; i < m_variableArray.Length; ++i )
		    {
		        // The first array entry with this tag and a non-null context wins; entries with a
		        // null context are passed over.
		        if ( m_variableArray[i].m_tag == name )
		        {
		            var tempContext = m_variableArray[i].m_context;
		            if (tempContext != null)
		            {
						return tempContext.GetValue(name);
					}
		        }
		    }
		}

		if (m_variables != null)
		{
			m_variables.TryGetValue(name, out context);
			if (context != null)
			{
				return context.GetValue(name);
			}
		}

		if (m_globalVariables != null)
		{
			m_globalVariables.TryGetValue(name, out context);
			if (context != null)
			{
				return context.GetValue(name);
			}
		}

		// Unknown names come back unchanged, so '<FOO>' is replaced by 'FOO' without its brackets.
		return name;
	}

	public static string GetGlobalVariable(string name)
	{
		VariableContext context = null;
		if (m_globalVariables != null)
		{
			m_globalVariables.TryGetValue(name, out context);
			if (context != null)
			{
				return context.GetValue(name);
			}
		}

		return name;
	}

	public static string ReplaceSpecialCharacters(string str)
	{
		// Runs before matching; otherwise '<br>' fits the pattern and would be replaced by the
		// bare name 'br'.
		str = str.Replace("<br>", "\n");
		str = str.Replace("&nbsp;", "\u00A0");
		return str;
	}

	public static MatchCollection GetMatches(string str)
	{
		return Regex.Matches(str, m_pattern);
	}

    public string ReplaceVariables(ref string str)
	{
		str = ReplaceSpecialCharacters(str);
	    
	    var matches = GetMatches(str);

	    for (int i = 0; i < matches.Count; ++i)
	    {
	        // Replace swaps every occurrence, so for a repeated tag later matches find nothing
	        // left, though GetVariable still runs for them. Matches are taken before any
	        // replacement, so tags produced by a value are not expanded.
	        str = str.Replace(matches[i].Value, GetVariable(matches[i].Groups[1].Value));
	    }
	    return str;
	}

	public static string ReplaceGlobalVariables(ref string str)
	{
		str = ReplaceSpecialCharacters(str);
		
		var matches = GetMatches(str);

		for (int i = 0; i < matches.Count; ++i)
		{
			str = str.Replace(matches[i].Value, GetGlobalVariable(matches[i].Groups[1].Value));
		}
		return str;
	}

	void OnEnable()
	{
		if (m_relocalizeOnEnable)
		{
			Relocalize();
		}
	}

	/// <summary>
	/// Prefers the I2 Localize component on this object; only when it is absent does
	/// DynamicLocalize redo its pass.
	/// </summary>
	public void Relocalize()
	{
		var localize = GetComponent<I2.Loc.Localize>();
		
		if (localize != null)
            localize.OnLocalize(true);
		else
       	{	
			var dynamic = GetComponent<DynamicLocalize>();
			if (dynamic != null)
				dynamic.DoTranslation();
		}
	}

	public void OnModifyLocalization()
	{
        // Rewrites I2's static MainTranslation in place through ref, changing the string the
        // current Localize component is applying.
        if (String.IsNullOrEmpty(I2.Loc.Localize.MainTranslation))
            return;
        if (I2.Loc.Localize.CurrentLocalizeComponent != null) {
		    TextWithIcon.m_currentlyPopulatingDynamicText = I2.Loc.Localize.CurrentLocalizeComponent.gameObject.GetComponent<TextWithIcon>();
        }
		ReplaceVariables(ref I2.Loc.Localize.MainTranslation);
        TextWithIcon.m_currentlyPopulatingDynamicText = null;
	}

	public string OnModifyLocalization(string textToTranslate)
	{
		if (String.IsNullOrEmpty(textToTranslate)) {
			return String.Empty;
		}

		if (I2.Loc.Localize.CurrentLocalizeComponent != null) {
			TextWithIcon.m_currentlyPopulatingDynamicText = I2.Loc.Localize.CurrentLocalizeComponent.gameObject.GetComponent<TextWithIcon>();
		} else if (gameObject.GetComponent<TextWithIcon>() != null) {
			TextWithIcon.m_currentlyPopulatingDynamicText = gameObject.GetComponent<TextWithIcon>();
		}

		ReplaceVariables(ref textToTranslate);
		TextWithIcon.m_currentlyPopulatingDynamicText = null;
		return textToTranslate;
	}
	
	/// <summary>
	/// Overwriting keeps the existing context, so a callback set earlier stays on it and still
	/// takes precedence in GetValue.
	/// </summary>
	public void SetVariable(string name, string value, bool isTerm = false)
	{
		EnsureVariables();
		if (!m_variables.ContainsKey(name))
		{
			m_variables.Add(name, new VariableContext(value, isTerm));
		}
		else
		{
			m_variables[name].SetValue(value, isTerm);
		}
	}

	public void SetVariable(string name, LocalizationVariableEvent callback)
	{
		EnsureVariables();
		if (!m_variables.ContainsKey(name))
		{
			// An existing context keeps its stored value, which GetValue returns again if the
			// callback is later null.
			m_variables[name] = new VariableContext(callback);
		}
		else
		{
			m_variables[name].valueCallback = callback;
		}
		m_variables[name].UseCallbackIfNotNull(true);
	}

	void EnsureVariables()
	{
		if (m_variables == null)
		{
			m_variables = new System.Collections.Generic.Dictionary<string, VariableContext>();
		}
	}

	public static void SetGlobalVariable(string name, string value, bool isTerm = false)
	{
		if (!m_globalVariables.ContainsKey(name))
		{
			m_globalVariables.Add(name, new VariableContext(value, isTerm));
		}
		else
		{
			m_globalVariables[name].SetValue(value, isTerm);
		}
	}

	public static void SetGlobalVariable(string name, LocalizationVariableEvent callback)
	{
		if (!m_globalVariables.ContainsKey(name))
		{
			m_globalVariables[name] = new VariableContext(callback);
		}
		else
		{
			m_globalVariables[name].valueCallback = callback;
		}
        m_globalVariables[name].UseCallbackIfNotNull(true);
	}

    /// <summary>
    /// Moves the dictionary entries into the serialized array, which GetVariable searches first,
    /// then drops the dictionary; dictionary enumeration order sets the array order.
    /// </summary>
    public void DictionaryToArray()
    {
        if (m_variables != null)
        {
            m_variableArray = new I2Variable[m_variables.Count];
            int count = 0;
            foreach (var v in m_variables.Keys)
            {
                m_variableArray[count] = new I2Variable();
                m_variableArray[count].m_tag = v;
                var variableContext = m_variables[v];
                m_variableArray[count].m_context = variableContext;
                count++;
            }
            m_variables = null;
        }
    }
}
