/*
 * Empty MonoBehaviour that declares no fields or methods of its own.
 */
using UnityEngine;
using BRIBERO;

public class GatchaScript : MonoBehaviour
{	
}
