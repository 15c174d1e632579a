/*
 * Serializable name-to-sprite pairs, grouped into named sets, for lookup tables edited in the
 * inspector.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class ImageResource
{
    public string Name;
    public Sprite Sprite;
}

[System.Serializable]
public class ImageResourceSet
{
    public string SetName;

    public List<ImageResource> Resources;
}
