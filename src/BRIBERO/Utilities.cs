using System;
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;

namespace BRIBERO
{
    /// <summary>
    /// Shared helpers. Unix timestamps are whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static class Utilities
    {
        public static readonly DateTime UnixTimestampZeroDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private const string KeyCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Letters and digits from a cryptographic random source, so keys do not repeat between
        /// runs or devices.
        /// </summary>
        public static string GenerateUniqueKey(int length)
        {
            return RandomNumberGenerator.GetString(KeyCharacters, length);
        }

        /// <summary>
        /// The result is in UTC; callers convert with ToLocalTime where they need local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(uint timestamp)
        {
            return UnixTimestampZeroDateTime.AddSeconds(timestamp);
        }

        /// <summary>
        /// Local times are converted to UTC first; unspecified times are taken as UTC. Fractions
        /// of a second are dropped.
        /// </summary>
        public static int ToUnixTimestamp(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }

            return (int)(dateTime - UnixTimestampZeroDateTime).TotalSeconds;
        }

        public static int GetUnixTimestampNow()
        {
            return ToUnixTimestamp(DateTime.UtcNow);
        }

        /// <summary>
        /// Case is ignored. A name that is not a member of T throws ArgumentException.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// A copy through a JSON round trip, so only serialised fields are carried over.
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            return ObjectCopier.DeepCloneJson(source);
        }

        /// <summary>
        /// Depth first, the root included; the first transform with that exact name, or null.
        /// </summary>
        public static Transform FindInChildren(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }

            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindInChildren(root.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Destroys every child object of parent (the engine removes them at the end of the frame).
        /// </summary>
        public static void DestroyChildren(Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers, a missing part counting as 0:
        /// "1.10" is newer than "1.9" and "2.0" equals "2". Returns -1, 0 or 1.
        /// </summary>
        public static int CompareVersions(string versionA, string versionB)
        {
            int[] a = SplitVersion(versionA);
            int[] b = SplitVersion(versionB);

            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int partA = i < a.Length ? a[i] : 0;
                int partB = i < b.Length ? b[i] : 0;
                if (partA != partB)
                {
                    return partA < partB ? -1 : 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Packs major.minor.patch two decimal digits apiece below the major: "2.2" gives 20200
        /// and "1.4.2" gives 10402, so newer versions give larger numbers while each part stays
        /// below 100. Parts after the third are ignored.
        /// </summary>
        public static int VersionStringToInt(string version)
        {
            int[] parts = SplitVersion(version);
            int result = 0;

            for (int i = 0; i < 3; i++)
            {
                result = result * 100 + (i < parts.Length ? parts[i] : 0);
            }

            return result;
        }

        /// <summary>
        /// The ISO 8601 week (weeks start on Monday) of the current UTC date.
        /// </summary>
        public static int GetWeekYearCombinedFormatNow()
        {
            DateTime now = DateTime.UtcNow;
            return GetWeekYearCombinedFormat(ISOWeek.GetWeekOfYear(now), ISOWeek.GetYear(now));
        }

        /// <summary>
        /// Year and week as one sortable number, yyyyww: week 7 of 2024 gives 202407.
        /// </summary>
        public static int GetWeekYearCombinedFormat(int week, int year)
        {
            return year * 100 + week;
        }

        /// <summary>
        /// A part that is empty or not a number (such as "3-beta") counts as 0.
        /// </summary>
        private static int[] SplitVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return new int[0];
            }

            string[] parts = version.Trim().Split('.');
            int[] numbers = new int[parts.Length];

            for (int i = 0; i < parts.Length; i++)
            {
                int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]);
            }

            return numbers;
        }
    }
}
