/*
 * Holds a serialized list of GameObject references and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

public class GameObjectList : BaseBehavior{
	public List<GameObject> m_gameObjects;
}
