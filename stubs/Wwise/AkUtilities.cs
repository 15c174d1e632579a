// Stand-in for the Wwise audio engine: AkUtilities.ShortIDGenerator (ids from names).
namespace AkUtilities
{
    public static class ShortIDGenerator
    {
        /// <summary>32-bit FNV-1 hash of the lower-cased name, the id Wwise gives a name.</summary>
        public static uint Compute(string in_name)
        {
            uint hash = 2166136261;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(in_name.ToLowerInvariant()))
            {
                hash *= 16777619;
                hash ^= b;
            }
            return hash;
        }
    }
}
