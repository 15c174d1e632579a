/*
 * Serializable holder for an order index that is read-only in the inspector.
 */
using System;

using UnityEngine;
using BRIBERO;

[Serializable]
public class Orderable
{
    [FullInspector.InspectorDisabled]
    public int m_orderIndex = 0;
}
