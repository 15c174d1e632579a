using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SkinnedMeshRenderer on this object receives the combined mesh, is hidden during cleanup and
/// shown after combining.
/// </summary>
[RequireComponent(typeof(SkinnedMeshRenderer))]
public class CombineSkinnedMesh : MonoBehaviour
{
    public SkinnedMeshRenderer[] m_skinnedComponents;
    public MeshRenderer[] m_components;
    public Transform m_rootBone;
    public bool m_combineOnStart = true;
    public bool m_includeChildren = true;
    public int m_numberOfUvs = 0;

    List<Renderer> m_disabledRenderers = new List<Renderer>();

    void OnEnable()
    {
        if (m_combineOnStart)
            Combine();
    }

    void OnDisable()
    {
        Cleanup();
    }

    public void Cleanup()
    {
        // turn off our collider renderer since this is the only one with
        // a collider component on it
        SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
        skin.enabled = false;
        for (int i = 0; i < m_disabledRenderers.Count; i++)
            m_disabledRenderers[i].enabled = true;
        // Renderers hidden by Combine are turned back on, so a disable or recombine restores the
        // original look.
        m_disabledRenderers.Clear();
    }

    public void Combine()
    {
        // remove previous combined renderers
        Cleanup();
        SkinnedMeshRenderer mySkin = GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshCombiner combiner = new SkinnedMeshCombiner(mySkin, m_rootBone);
        List<MeshRenderer> renderers = new List<MeshRenderer>();
        List<SkinnedMeshRenderer> skins = new List<SkinnedMeshRenderer>();
        List<Material> materials = new List<Material>();
        List<Texture2D> textures = new List<Texture2D>();

        // All distinct textures are packed into one atlas, so the merged mesh needs a single
        // material and draw call.
        TextureAtlasBuilder builder = new TextureAtlasBuilder(mipMapped: true);

        // setup the extra UV channels we want (these have to match the
        // shaders - 7 is our max)
        for (int i = 0; i < m_numberOfUvs; i++)
        {
            combiner.AddUVChannel(i);
        }
        // we always include ourself
        if (m_skinnedComponents != null)
            skins.AddRange(m_skinnedComponents);
        if (m_components != null)
            renderers.AddRange(m_components);

        if (m_includeChildren)
        {
            // Children are appended to the entries added from m_skinnedComponents and m_components
            // just above, skipping any already listed.
            foreach (SkinnedMeshRenderer child in GetComponentsInChildren<SkinnedMeshRenderer>())
                if (!skins.Contains(child))
                    skins.Add(child);
            foreach (MeshRenderer child in GetComponentsInChildren<MeshRenderer>())
                if (!renderers.Contains(child))
                    renderers.Add(child);
        }
        foreach (SkinnedMeshRenderer skin in skins)
        {
            if (!skin.enabled)
                continue;
            // This object's own skin is the target of the merge, so it is never fed back in as a
            // source.
            if (skin == mySkin)
                continue;
            if (!skin.sharedMesh)
                continue;
            combiner.AddBones(skin);
            foreach (Material mat in skin.sharedMaterials)
            {
                if (!materials.Contains(mat))
                    materials.Add(mat);
            }
        }
        foreach (MeshRenderer renderer in renderers)
        {
            if (!renderer.enabled)
                continue;
            if (renderer == mySkin)
                continue;
            foreach (Material mat in renderer.sharedMaterials)
            {
                if (!materials.Contains(mat))
                    materials.Add(mat);
            }
        }

        // generate our atlas from all the textures in our materials
        // only look at the texture properties we care about
		int[] properties = new int[]
		{
			Shader.PropertyToID("_MainTex"),
			Shader.PropertyToID("_ShadingTexture"),
			Shader.PropertyToID("_node_3488"), // shading texture on modified material
			Shader.PropertyToID("_eyeBase"),
		};
        foreach (Material mat in materials)
        {
            foreach (int prop in properties)
            {
                Texture2D tex = mat.GetTexture(prop) as Texture2D;
                // The index in textures must match the index of each rect in packedRects, so a
                // texture is only ever added once and in the same order to both.
                if (tex && textures.IndexOf(tex) < 0)
                {
                    textures.Add(tex);
                    builder.AddTexture(tex);
                }
            }
        }
        Vector4[] packedRects;
        Texture2D tex2d = builder.Build(out packedRects);

        // go through our skins and generate meshes
        foreach (SkinnedMeshRenderer skin in skins)
        {
            if (!skin.enabled)
                continue;

            if (skin == mySkin)
                continue;
            if (!skin.sharedMesh)
                continue;
            // Slots are sized by submesh count and indexed by material; materials beyond the
            // submesh count are not given a slot.
            Vector4[,] textureRects = new Vector4[skin.sharedMesh.subMeshCount, 1];
            for (int i = 0; i < Mathf.Min(skin.sharedMaterials.Length, skin.sharedMesh.subMeshCount); i++)
            {
                // find texture rect for each texture type we have
                Material mat = skin.sharedMaterials[i];
                foreach (int prop in properties)
                {
                    Texture2D tex = mat.GetTexture(prop) as Texture2D;
                    int index = textures.IndexOf(tex);
                    // When several properties hit, the last one found wins the rect. A material
                    // with no atlased texture keeps a zero rect.
                    if (index >= 0)
                        textureRects[i, 0] = packedRects[index];
                }
            }
            combiner.AddMesh(skin, skin.sharedMesh, textureRects);
            skin.enabled = false;
            m_disabledRenderers.Add(skin);
        }
        foreach (MeshRenderer renderer in renderers)
        {
            if (!renderer.enabled)
                continue;

            if (renderer == mySkin)
                continue;
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            if (!filter)
                continue;
            // Renderers without a MeshFilter were skipped above, so a filter exists here.
            Vector4[,] textureRects = new Vector4[filter.sharedMesh.subMeshCount, 1];
            for (int i = 0; i < Mathf.Min(renderer.sharedMaterials.Length, filter.sharedMesh.subMeshCount); i++)
            {
                // find texture rect for each texture type we have
                Material mat = renderer.sharedMaterials[i];
                foreach (int prop in properties)
                {
                    Texture2D tex = mat.GetTexture(prop) as Texture2D;
                    int index = textures.IndexOf(tex);
                    if (index >= 0)
                        textureRects[i, 0] = packedRects[index];
                }
            }
            combiner.AddMesh(renderer, filter.sharedMesh, textureRects);
            renderer.enabled = false;
            m_disabledRenderers.Add(renderer);
        }
        combiner.Combine();

        // set our combined material and tex rect
        mySkin.material.mainTexture = tex2d;
        mySkin.enabled = true;
    }
}
