/*
 * Holds an inspector-set sprite for each core loop objective type.
 */
using UnityEngine;
using FullInspector;
using System.Collections.Generic;


public class ObjectiveImages : BaseBehavior {
    [SerializeField]
    public Dictionary<GameManager.CoreLoopObjectiveType,Sprite> m_objectiveImages;
}
