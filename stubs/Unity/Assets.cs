// Stand-in for UnityEngine: AssetBundle, Sprite, Texture, Shader and Material (plain; a bundle is UTF-8 text naming its assets one per line).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly HashSet<string> assetNames = new(StringComparer.Ordinal);
        private readonly List<Object> loaded = new();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null)
                return null;
            var bundle = new AssetBundle();
            foreach (string line in Encoding.UTF8.GetString(binary).Split('\n'))
                if (line.Trim().Length > 0)
                    bundle.assetNames.Add(line.Trim());
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (destroyed)
                throw new InvalidOperationException("The AssetBundle has been unloaded.");
            if (!assetNames.Contains(name))
                return null;
            Object asset;
            if (typeof(T) == typeof(GameObject))
            {
                var prefab = new GameObject(name);
                GameObject.Live.Remove(prefab);
                asset = prefab;
            }
            else
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = name;
            }
            loaded.Add(asset);
            return (T)asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in loaded)
                    Destroy(asset);
            loaded.Clear();
            destroyed = true;
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new(StringComparer.Ordinal);
        private readonly Dictionary<string, Color> colors = new(StringComparer.Ordinal);
        private readonly Dictionary<string, float> floats = new(StringComparer.Ordinal);
        private readonly HashSet<string> keywords = new(StringComparer.Ordinal);

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            textures = new Dictionary<string, Texture>(source.textures, StringComparer.Ordinal);
            colors = new Dictionary<string, Color>(source.colors, StringComparer.Ordinal);
            floats = new Dictionary<string, float>(source.floats, StringComparer.Ordinal);
            keywords = new HashSet<string>(source.keywords, StringComparer.Ordinal);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => textures.ContainsKey(name) || colors.ContainsKey(name) || floats.ContainsKey(name);
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        internal override Object CloneAsset() => new Material(this);
    }
}
