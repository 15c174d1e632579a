// Stand-in for UnityEngine (rendering): Renderer and its kinds, MeshFilter; plain holders, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Bounds bounds { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public bool receiveShadows { get; set; } = true;
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        /// <summary>
        /// Returns the shared material itself, so changes reach every renderer using it; Unity's
        /// renderer.material makes a copy for this renderer on first access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
        readonly System.Collections.Generic.Dictionary<int, float> m_blendWeights = new System.Collections.Generic.Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => m_blendWeights[index] = value;
        public float GetBlendShapeWeight(int index) => m_blendWeights.TryGetValue(index, out float w) ? w : 0f;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// No copy is made here; Unity's MeshFilter.mesh clones the shared mesh on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
