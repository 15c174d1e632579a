/*
 * Declares a component type with no members or behaviour of its own.
 */
using UnityEngine;

public class ObjectivePanelUIScaler : MonoBehaviour{

}
