/*
 * Component holding a public string-to-string map of alternative patterns, without logic.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class AlternativePatterns : BaseBehavior
{
    public Dictionary<string, string> m_alternativePatterns;
}
