// Stand-in for the engine's Material and Shader (UnityEngine): keeps the properties set on it, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, float> floats;
        Dictionary<int, Color> colorValues;
        Dictionary<int, Vector4> vectors;
        Dictionary<int, Texture> textures;
        Dictionary<int, Vector2> offsets;
        Dictionary<int, Vector2> scales;
        HashSet<string> keywords;

        // The renderer that made this material as its own copy; a copied renderer makes its own in turn.
        internal Renderer instanceOwner;

        static readonly int colorId = Shader.PropertyToID("_Color");
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        Material() { }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<int, float>(source.Floats);
            colorValues = new Dictionary<int, Color>(source.Colors);
            vectors = new Dictionary<int, Vector4>(source.Vectors);
            textures = new Dictionary<int, Texture>(source.Textures);
            offsets = new Dictionary<int, Vector2>(source.Offsets);
            scales = new Dictionary<int, Vector2>(source.Scales);
            keywords = new HashSet<string>(source.Keywords);
        }

        Dictionary<int, float> Floats => floats ??= new Dictionary<int, float>();
        Dictionary<int, Color> Colors => colorValues ??= new Dictionary<int, Color>();
        Dictionary<int, Vector4> Vectors => vectors ??= new Dictionary<int, Vector4>();
        Dictionary<int, Texture> Textures => textures ??= new Dictionary<int, Texture>();
        Dictionary<int, Vector2> Offsets => offsets ??= new Dictionary<int, Vector2>();
        Dictionary<int, Vector2> Scales => scales ??= new Dictionary<int, Vector2>();
        HashSet<string> Keywords => keywords ??= new HashSet<string>();

        public Color color
        {
            get => GetColor(colorId);
            set => SetColor(colorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(mainTexId);
            set => SetTexture(mainTexId, value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset(mainTexId);
            set => SetTextureOffset(mainTexId, value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale(mainTexId);
            set => SetTextureScale(mainTexId, value);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => Floats[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Floats.TryGetValue(id, out float f) ? f : 0f;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => Colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        /// <summary>
        /// A color never set reads as clear black here, and a float never set reads as 0, because
        /// there is no shader to give defaults; Unity starts a material with the default values its
        /// shader declares.
        /// </summary>
        public Color GetColor(int id) => Colors.TryGetValue(id, out Color c) ? c : new Color(0f, 0f, 0f, 0f);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => Vectors[id] = value;

        public void SetTexture(int id, Texture value) => Textures[id] = value;
        Texture GetTexture(int id) => Textures.TryGetValue(id, out Texture t) ? t : null;

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int id, Vector2 value) => Offsets[id] = value;
        public Vector2 GetTextureOffset(int id) => Offsets.TryGetValue(id, out Vector2 v) ? v : Vector2.zero;

        public void SetTextureScale(int id, Vector2 value) => Scales[id] = value;
        public Vector2 GetTextureScale(int id) => Scales.TryGetValue(id, out Vector2 v) ? v : Vector2.one;

        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
    }
}
