/*
 * Serializable structs that hold near and far lightmap textures; LightmapEnforcer also carries a
 * target GameObject and a lightmap index for it.
 */
using System;
using UnityEngine;


// 
// Light mapping example and user defined script
// https://docs.unity3d.com/ScriptReference/Renderer-lightmapIndex.html
// 


[Serializable]
public struct LightmapEnforcer
{
    public GameObject node;
    public int lightmapIndex;
    public Texture2D nearTexture;
    public Texture2D farTexture;
};

[Serializable]
public struct LightmapSetup
{
    public Texture2D nearTexture;
    public Texture2D farTexture;
};
