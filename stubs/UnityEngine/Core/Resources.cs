// Stand-in for UnityEngine (engine core): Resources (text assets read from a "Resources" folder) and TextAsset.
// The folder is GAME_RESOURCES_DIR if set, else "Resources" beside the binaries, else src/Resources of the checkout
// found above the binaries or the working directory. Anything but a text asset (prefabs, sprites...) loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { m_name = name; m_bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        static string Folder
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(env)) return env;
                string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(beside)) return beside;
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string s = Path.Combine(d.FullName, "src", "Resources");
                        if (Directory.Exists(s)) return s;
                    }
                return beside;
            }
        }

        static TextAsset LoadText(string path)
        {
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(file) == name && Array.IndexOf(TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                    return new TextAsset(name, File.ReadAllBytes(file));
            return null;
        }

        public static Object Load(string path) => LoadText(path);
        public static Object Load(string path, Type systemTypeInstance) => systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? LoadText(path) : null;
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            string dir = Path.Combine(Folder, path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    if (Array.IndexOf(TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                        list.Add(new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
        /// <summary>
        /// The body is empty in this stub, so nothing is released. Unity unloads the given asset
        /// from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
