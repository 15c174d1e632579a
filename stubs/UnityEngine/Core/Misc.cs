// Stand-in for UnityEngine (engine core): SendMessageOptions, HideFlags, Hash128.
using System;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string m_hex;
        Hash128(string hex) { m_hex = hex; }
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_hex = $"{u32_0:x8}{u32_1:x8}{u32_2:x8}{u32_3:x8}"; }
        public bool isValid => m_hex != null && m_hex.Trim('0').Length > 0;
        public static Hash128 Parse(string hashString) => new Hash128((hashString ?? "").ToLowerInvariant().PadLeft(32, '0'));
        /// <summary>
        /// Hashes the UTF-8 bytes with MD5, so results differ from Unity's Hash128.Compute, which
        /// uses another 128-bit hash; they match only hashes made by this stub.
        /// </summary>
        public static Hash128 Compute(string data)
        {
            byte[] h = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(Convert.ToHexString(h).ToLowerInvariant());
        }
        public override string ToString() => m_hex ?? new string('0', 32);
        public bool Equals(Hash128 other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }
}
