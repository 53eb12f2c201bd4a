// Stand-in for Unity's rendering, particle, physics and canvas components: property holders, since
// nothing is drawn here.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public Shader(string name) { this.name = name; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colours = new();

        public Material(Shader shader = null) { this.shader = shader; }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// True only once SetColor has stored the name; Unity answers from the shader's properties.
        /// </summary>
        public bool HasProperty(string name) => _colours.ContainsKey(name);
        public Color GetColor(string name) => _colours.GetValueOrDefault(name);
        public void SetColor(string name, Color value) => _colours[name] = value;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colours = new();

        public void SetColor(int nameID, Color value) => colours[nameID] = value;
        public Color GetColor(int nameID) => colours.GetValueOrDefault(nameID);
    }

    public class Renderer : Component
    {
        private Dictionary<int, Color> _properties = new();

        /// <summary>
        /// Returns the stored array itself; Unity returns a copy.
        /// </summary>
        public Material[] materials { get; set; } = { new Material() };

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _properties = new(properties.colours);

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.colours.Clear();
            foreach (var pair in _properties) dest.colours[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
        public Material material { get => materials[0]; set => materials[0] = value; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Collider : Component { }

    public enum RenderMode { ScreenSpaceOverlay }

    public enum TextAnchor { UpperLeft }

    public class Canvas : Component
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}
