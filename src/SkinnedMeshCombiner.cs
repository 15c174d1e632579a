/*
 * Merges several meshes into one skinned mesh on a target renderer. Callers register UV channels
 * and bones first, then add meshes, then call Combine once. Bones are keyed by name hash in a
 * shared list, with matching transforms and bind poses. Each added mesh appends its vertices,
 * normals, colours, weights, UVs and offset indices to growing lists. Rigid meshes are
 * re-expressed in the space of the nearest registered ancestor bone. Combine writes everything
 * into a new mesh with a single triangle submesh.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class SkinnedMeshCombiner
{
    private SkinnedMeshRenderer m_target;
    private Transform m_rootBone;

    private List<Vector3> m_positions = new List<Vector3>();
    private List<Vector3> m_normals = new List<Vector3>();
    /// <summary>
    /// Only channels registered through AddUVChannel are collected, and each list stays as long as
    /// the position list.
    /// </summary>
    private Dictionary<int, List<Vector4>> m_uvs = new Dictionary<int, List<Vector4>>();
    private List<int> m_indices = new List<int>();
    private List<BoneWeight> m_boneWeights = new List<BoneWeight>();
    private List<Color> m_colours = new List<Color>();
    /// <summary>
    /// Hashes of bone GameObject names, kept parallel to m_boneTransforms and m_bindPoses. Two
    /// bones with the same name share one index.
    /// </summary>
    private List<int> m_bones = new List<int>();
    private List<Transform> m_boneTransforms = new List<Transform>();
    private List<Matrix4x4> m_bindPoses = new List<Matrix4x4>();

    #region C
    public SkinnedMeshCombiner(SkinnedMeshRenderer renderer, Transform rootBone = null)
    {
        m_target = renderer;
        // The root bone defaults to the target renderer's own transform.
        m_rootBone = rootBone ? rootBone : renderer.transform;
    }
    #endregion

    #region Funcs
    public void AddUVChannel(int channel)
    {
        // Must be called before any AddMesh, or this channel ends up shorter than the vertex list.
        // Registering the same channel twice throws ArgumentException, because Dictionary.Add
        // rejects duplicate keys.
        m_uvs.Add(channel, new List<Vector4>());
    }

    private void AddIndices(IList<int> srcIndices, int baseIdx)
    {
        m_indices.Capacity = m_indices.Count + srcIndices.Count;
        foreach (var src in srcIndices)
        {
            // The offset shifts local indices past the vertices already added. Example: with 100
            // vertices already in, index 5 becomes 105.
            m_indices.Add(src + baseIdx);
        }
    }

    private void AddBoneWeights(Vector3[] vertices, int bone, IList<BoneWeight> srcWeights = null, Func<int, int> boneMap = null)
    {
        int processed = 0;
        m_boneWeights.Capacity = m_boneWeights.Count + vertices.Length;
        if (srcWeights != null)
        {
            // Source weights get their bone slots remapped. Any vertex beyond them is bound
            // rigidly to bone with weight 1. Example: 10 vertices and 6 weights give 6 remapped
            // and 4 rigid.
            processed = Math.Min(srcWeights.Count, vertices.Length);
            for (int i = 0; i < processed; ++i)
            {
                var src = srcWeights[i];
                var dst = src;
                dst.boneIndex0 = boneMap(src.boneIndex0);
                dst.boneIndex1 = boneMap(src.boneIndex1);
                dst.boneIndex2 = boneMap(src.boneIndex2);
                dst.boneIndex3 = boneMap(src.boneIndex3);
                m_boneWeights.Add(dst);
            }
        }

        for (int i = processed; i < vertices.Length; ++i)
        {
            BoneWeight weight = new BoneWeight();
            weight.boneIndex0 = bone;
            weight.weight0 = 1.0f;
            m_boneWeights.Add(weight);
        }
    }

    private int GetBone(Transform bone)
    {
        // A null transform, or a name that was never registered, gives -1.
        if (!bone)
        {
            return -1;
        }
        int hash = bone.gameObject.name.GetHashCode();
        return m_bones.IndexOf(hash);
    }

    void FindBoneTransform(Transform root, string name, int depth, ref int outDepth, ref Transform outTransform)
    {
        // Prunes branches that cannot beat the shallowest match found so far.
        if (depth >= outDepth)
        {
            return;
        }

        // Matches are looked up among root's direct children, never root itself. A shallower match
        // in a later branch replaces a deeper earlier one.
        var child = root.Find(name);
        if (child)
        {
            outDepth = depth;
            outTransform = child;
            return;
        }

        for (int i = 0; i < root.childCount; ++i)
        {
            var childTransform = root.GetChild(i);
            var childGo = childTransform.gameObject;
            FindBoneTransform(childTransform, name, depth + 1, ref outDepth, ref outTransform);
        }
    }

    private Transform FindBoneTransform(string name)
    {
        int closest = Int32.MaxValue;
        Transform outTransform = null;

        // Starting at int.MaxValue lets any match win. If nothing matches, null is returned.
        FindBoneTransform(m_rootBone, name, 0, ref closest, ref outTransform);

        return outTransform;
    }

    private int AddBone(Transform bone, Matrix4x4 bindpose)
    {
        int hash = bone.gameObject.name.GetHashCode();
        int index = m_bones.IndexOf(hash);
        if (index >= 0)
        {
            return index;
        }

        // Bones are resolved by name under the combined root, so the result drives the target
        // skeleton rather than the source one. A missing name falls back to the source transform
        // and logs a warning.
        var boneTarget = FindBoneTransform(bone.name);
        if (!boneTarget)
        {
            boneTarget = bone;
            Debug.LogWarningFormat("{0}: Missing bone {1}", m_target.gameObject.name, bone.name);
        }

        index = m_bones.Count;
        m_bones.Add(hash);
        m_boneTransforms.Add(boneTarget);
        m_bindPoses.Add(bindpose);
        return index;
    }
    public void AddBones(SkinnedMeshRenderer renderer)
    {
        var mesh = renderer.sharedMesh;
        if (!mesh)
        {
            return;
        }
        // Both bones and bindposes are indexed by renderer bone slot, so the mesh's bindposes must
        // cover every slot.
        for (int i = 0; i < renderer.bones.Length; ++i)
        {
            var bone = renderer.bones[i];
            int index = AddBone(bone, mesh.bindposes[i]);
        }
    }

    static float WrapUV(float x)
    {
        float wrapped = x - Mathf.Floor(x);

        return wrapped < 0.0f ? 1.0f + wrapped : wrapped;
    }

    public void AddMesh(SkinnedMeshRenderer renderer, Mesh mesh, Vector4[,] uvMap = null)
    {
        // Maps each source bone slot to its combined index, or -1 for a bone that AddBones did not
        // register.
        var boneMap = new int[renderer.bones.Length];
        for (int i = 0; i < renderer.bones.Length; ++i)
        {
            var bone = renderer.bones[i];
            int index = GetBone(bone);
            boneMap[i] = index;
        }

        // Weight indices outside the renderer's bone array map to boneMap.Length.
        AddMeshInner(mesh, renderer.rootBone, uvMap, mesh.boneWeights, bone => bone < boneMap.Length && bone >= 0 ? boneMap[bone] : boneMap.Length);
    }

    public void AddMesh(MeshRenderer renderer, Mesh mesh, Vector4[,] uvMap = null)
    {
        AddMeshInner(mesh, renderer.transform, uvMap);
    }

    private void AddMeshInner(Mesh mesh, Transform parent, Vector4[,] uvMap = null, IList<BoneWeight> srcWeights = null, Func<int, int> boneMap = null)
    {
        //Find transforms bone index;
        Transform boneTransform = parent;
        // Climbs from the given transform until a registered bone is found. If none is found,
        // boneTransform ends null and bone stays -1.
        int bone = GetBone(boneTransform);
        for (; bone < 0 && boneTransform; boneTransform = boneTransform.parent)
        {
            bone = GetBone(boneTransform);
            if (bone >= 0)
            {
                break;
            }
        }

        //process the indices for each submesh
        int baseIdx = m_positions.Count;
        var positions = mesh.vertices;
        var normals = mesh.normals;
        // Holds two entries per submesh: the lowest index used and one past the highest. These
        // ranges pick the vertices that receive that submesh's UV remap row.
        var originalIndices = new int[mesh.subMeshCount << 1];
        for (int subMesh = 0; subMesh < mesh.subMeshCount; ++subMesh)
        {
            // An empty submesh keeps MaxValue/MinValue, so its UV loop never runs.
            int minIdx = Int32.MaxValue;
            int maxIdx = Int32.MinValue;
            var srcIndices = mesh.GetIndices(subMesh);

            AddIndices(srcIndices, baseIdx);

            for (int i = 0; i < srcIndices.Length; ++i)
            {
                int idx = srcIndices[i];
                if (idx + 1 > maxIdx)
                {
                    maxIdx = idx + 1;
                }
                if (idx < minIdx)
                {
                    minIdx = idx;
                }
            }

            originalIndices[subMesh << 1] = minIdx;
            originalIndices[(subMesh << 1) | 1] = maxIdx;
        }

        //Add positions and normal
        m_positions.Capacity = m_positions.Count + positions.Length;
        // Capacity is set to the exact final size, to avoid repeated growth.
        m_normals.Capacity = m_normals.Count + positions.Length;
        m_colours.Capacity = m_colours.Count + positions.Length;

        if (boneTransform && boneTransform != m_rootBone)
        {
            var invBindPose = m_bindPoses[bone];
            // Maps parent-local points to world, then into the bone's local space, then through
            // the inverse bind pose back into the combined mesh space.
            var localToCombinedRootBone = invBindPose.inverse * boneTransform.transform.worldToLocalMatrix * parent.transform.localToWorldMatrix;

            for (int i = 0; i < positions.Length; ++i)
            {
                m_positions.Add(localToCombinedRootBone.MultiplyPoint(positions[i]));
            }
        }
        else
        {
            m_positions.AddRange(positions);
        }

        m_normals.AddRange(normals);

        // Meshes without a full colour set are padded with white.
        if (mesh.colors.Length == positions.Length)
        {
            m_colours.AddRange(mesh.colors);
        }
        else
        {
            for (int i = 0; i < positions.Length; ++i)
            {
                m_colours.Add(Color.white);
            }
        }

        AddBoneWeights(positions, bone, srcWeights, boneMap);

        //Do they have UVs?
        List<Vector4> uvChannel = new List<Vector4>();
        uvChannel.Capacity = positions.Length;
        foreach (var uv in m_uvs)
        {
            var channelIdx = uv.Key;

            if (!m_uvs.ContainsKey(channelIdx))
            {
                continue;
            }

            // GetUVs refills the reused list with this mesh's channel.
            mesh.GetUVs(channelIdx, uvChannel);

            if (uvMap != null)
            {
                for (int i = 0; i < originalIndices.Length >> 1; ++i)
                {
                    for (int j = originalIndices[i << 1]; j < originalIndices[(i << 1) + 1] && j < uvChannel.Count; ++j)
                    {
                        // Each vertex's UV is wrapped into 0..1, then interpolated between
                        // remap.xy and remap.zw. Example: remap (0.5, 0, 1, 0.5) and UV (0.25,
                        // 1.5) give (0.625, 0.25). The z and w of the result become 0.
                        var remap = uvMap[i, channelIdx];

                        var uvk = uvChannel[j];
                        float uwrapv = WrapUV(uvk.x);
                        float vwrapv = WrapUV(uvk.y);
                        uvChannel[j] = new Vector4(
                            remap.x * (1.0f - uwrapv) + (uwrapv) * remap.z,
                            remap.y * (1.0f - vwrapv) + (vwrapv) * remap.w
                            );
                    }
                }
            }

            // Truncates or zero-pads so every channel stays aligned with positions.
            if (uvChannel.Count > positions.Length)
            {
                uvChannel.RemoveRange(positions.Length, uvChannel.Count - positions.Length);
            }
            else
            {
                while (uvChannel.Count < positions.Length)
                {
                    uvChannel.Add(new Vector4());
                }
            }

            m_uvs[channelIdx].AddRange(uvChannel);
            uvChannel.Clear();
        }
    }

    public void Combine()
    {
        if (m_target.sharedMesh)
        {
            // Destroys the target's previous mesh before replacing it.
            GameObject.Destroy(m_target.sharedMesh);
        }
        Mesh combinedMesh = new Mesh();

        m_target.sharedMesh  = combinedMesh;
        // The bone transforms and bind poses come from parallel lists, so their indices match the
        // weights.
        m_target.bones = m_boneTransforms.ToArray();
        m_target.rootBone = m_rootBone;

        combinedMesh.Clear();
        combinedMesh.SetVertices(m_positions);
        combinedMesh.SetNormals(m_normals);
        combinedMesh.SetColors(m_colours);
        combinedMesh.bindposes = m_bindPoses.ToArray();
        combinedMesh.boneWeights = m_boneWeights.ToArray();
        foreach (var uv in m_uvs)
        {
            combinedMesh.SetUVs(uv.Key, uv.Value);
        }
        // All submeshes collapse into one triangle submesh, and vertices must be set before this
        // call.
        combinedMesh.SetIndices(m_indices.ToArray(), MeshTopology.Triangles, 0);
        combinedMesh.RecalculateBounds();
        // Passing true frees the CPU copy, so the combined mesh is no longer readable from
        // scripts.
        combinedMesh.UploadMeshData(true);
    }
    #endregion
}
