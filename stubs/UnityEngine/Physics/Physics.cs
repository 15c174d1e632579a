// Stand-in for UnityEngine (physics): colliders, bodies and joints as plain holders; no physics world, so raycasts hit nothing.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        // World bounds: the collider's local box around the object's position.
        public Bounds bounds => new Bounds(transform.position + center, LocalSize());
        protected virtual Vector3 LocalSize() => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        protected override Vector3 LocalSize() => Vector3.Scale(size, transform.lossyScale);
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        protected override Vector3 LocalSize() { Vector3 s = transform.lossyScale; float d = 2f * radius * Mathf.Max(Math.Abs(s.x), Mathf.Max(Math.Abs(s.y), Math.Abs(s.z))); return new Vector3(d, d, d); }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        protected override Vector3 LocalSize()
        {
            Vector3 v = new Vector3(2f * radius, 2f * radius, 2f * radius);
            v[direction] = Mathf.Max(height, 2f * radius);
            return Vector3.Scale(v, transform.lossyScale);
        }
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// This does nothing here, so velocity never changes, while Unity applies the force at the
        /// next physics step.
        /// </summary>
        public void AddForce(Vector3 force) { }
        public void AddForce(Vector3 force, ForceMode mode) { }
        public void Sleep() { }
        public void WakeUp() { }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float tolerance { get; set; } = 0.025f;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// There is no physics world in this stub, so every raycast misses and hitInfo stays
        /// default, while Unity tests the ray against the colliders in the scene.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
        public static bool Raycast(Ray ray) => false;
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };

        // Only the engine's builtin layers are known here; the project's own layers are not written, so -1.
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(s_builtin, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < s_builtin.Length ? s_builtin[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
