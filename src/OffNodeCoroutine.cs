/*
 * Declares an empty class whose behaviour comes entirely from its Singleton base.
 */
using BRIBERO;
using UnityEngine;

public class OffNodeCoroutine : Singleton<OffNodeCoroutine>
{
}
