// Stand-in for UnityEngine's Resources and TextAsset: a TextAsset is read from the data files shipped
// in <output>/Resources/<path>.<any extension>; any other asset is what the host registered under its
// path. Paths ignore case, as in Unity. Nothing found: null, or an empty array.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public string text
        {
            get
            {
                using StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true);
                return reader.ReadToEnd();
            }
        }

        public byte[] bytes => (byte[])data.Clone();
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        /// <summary>Makes asset what Load returns for path (for a host or test; Reset forgets it).</summary>
        public static void Register(string path, Object asset) => assets[Normalize(path)] = asset;

        public static T Load<T>(string path) where T : Object
        {
            path = Normalize(path);
            if (!assets.TryGetValue(path, out Object asset) || asset == null)
            {
                asset = typeof(T).IsAssignableFrom(typeof(TextAsset)) ? ReadTextAsset(path) : null;
                if (asset == null) return null;
                assets[path] = asset;
            }
            return As<T>(asset);
        }

        /// <summary>Every asset of type T under the folder and its subfolders.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalize(path);
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = Path.Combine(Root, folder);
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    {
                        string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                        Load<T>(relative.Substring(0, relative.Length - Path.GetExtension(relative).Length));
                    }
                }
            }
            List<T> found = new List<T>();
            foreach (KeyValuePair<string, Object> pair in assets)
            {
                // A path that names one asset instead of a folder matches nothing here, because
                // each key must begin with the folder and a slash, so LoadAll returns an empty
                // array; Unity returns just that asset in this case.
                if (folder.Length == 0 || pair.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase))
                {
                    T asset = As<T>(pair.Value);
                    if (asset != null) found.Add(asset);
                }
            }
            return found.ToArray();
        }

        static T As<T>(Object asset) where T : Object
        {
            if (asset is T t && t != null) return t;
            return asset is GameObject go && go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(Object)go.GetComponent(typeof(T)) : null;
        }

        static TextAsset ReadTextAsset(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    return new TextAsset(name, File.ReadAllBytes(file));
            }
            return null;
        }

        internal static void Clear() => assets.Clear();
    }
}
