/*
 * Empty serializable data type, wrapped by SerializableContainer to form the SharedData component.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

using BRIBERO.XML;

[Serializable]
public class SharedDataContainer
{
}

public class SharedData : SerializableContainer<SharedDataContainer>
{
}
