using System.Collections.Generic;
using UnityEngine;
using FullInspector;

/// <summary>
/// List used for the audition judges images
/// </summary>
public class JudgeImages : BaseBehavior
{
    /// <summary>
    /// Keys for the judge sprites.
    /// </summary>
    public enum JudgeImageEnum
    {
        Judge1,
        Judge2,
        Judge3,
        Judge4,
    }

    [SerializeField]
    public Dictionary<JudgeImageEnum, Sprite> m_judgeImages;
}
