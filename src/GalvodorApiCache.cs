/*
 * Keeps response strings per URL in a static, process-wide dictionary, storing them only when the
 * Cache-Control header allows it and expiring them after the smallest max-age given. A mutex
 * guards every dictionary access, and Clear empties the whole cache at once.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Threading;
using System.Globalization;


public class GalvodorApiCache {

  static DateTime m_lastModified ;

  class CacheEntry {
    public string content = null;
    public DateTime expiry;

    public CacheEntry(string c, int e) {
      content = c;
      expiry = DateTime.UtcNow.AddSeconds(e);
    }

  };

  static Dictionary<string, CacheEntry> m_cache = new Dictionary<string, CacheEntry>();
  static Mutex m_mut = new Mutex();



  // Cache content for the URL according to the
  // information in the Cache-Control header.
  public static void Cache ( string url, string content , string cachecontrol) {
    if (string.IsNullOrEmpty(cachecontrol))
      return;

    // -1 means no usable max-age has been seen yet; for "public, max-age=60, max-age=30" the
    // smallest value, 30, wins.
    int maxage = -1;

    string[] items = cachecontrol.ToLower().Split(",".ToCharArray());
    foreach (string s in items) {
      string st = s.Trim();
      if (st == "no-cache")
        return;

      if (st.StartsWith("max-age=")) {
        int maxAgeSeconds;
        // NumberStyles.None rejects signs and spaces, so max-age=-5, "max-age= 5" or an empty
        // value is ignored.
        bool parsed = int.TryParse(st.Split("=".ToCharArray())[1], NumberStyles.None, CultureInfo.InvariantCulture, out maxAgeSeconds);
        if (parsed) {
          if (maxage == -1 || maxAgeSeconds < maxage)
            maxage = maxAgeSeconds;
        }
      }
    }

    // A max-age of zero, or no parsable max-age at all, leaves the URL uncached.
    if (maxage < 1)
      return;

    m_mut.WaitOne();
    m_cache[url] = new CacheEntry(content, maxage);
    m_mut.ReleaseMutex();
  }



  // Retrieve Cached content for the URL
  // return content or NULL if not present or out of date.
  public static string Get(string url, out int maxage) {
    maxage = -1;
    m_mut.WaitOne();

    DateTime right_now = DateTime.Now;
    TimeSpan diff = right_now.Subtract(GalvodorApiCache.m_lastModified);
    maxage = diff.Seconds;

    if (m_cache.ContainsKey(url) == false) {
      m_mut.ReleaseMutex();
      return null;
    }

    CacheEntry ce = m_cache[url];
    m_mut.ReleaseMutex();

    // Expired entries are not removed here; they stay in the dictionary until they are overwritten
    // or cleared.
    if (ce.expiry < DateTime.UtcNow)
      return null;

    return ce.content;
  }

  // KILL cache
  public static void Clear() {
    m_mut.WaitOne();
    m_cache.Clear();
    m_lastModified = DateTime.Now;
    m_mut.ReleaseMutex();
  }
}
