// Stand-in for the engine's renderers (UnityEngine): Renderer and its kinds keep what is set on them and draw nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

        Material[] Shared => shared ??= new Material[0];

        /// <summary>
        /// Private in this stub, whereas Unity's Renderer.sharedMaterial is public.
        /// </summary>
        Material sharedMaterial
        {
            get => Shared.Length > 0 ? Shared[0] : null;
            set
            {
                Material[] m = Shared.Length == 0 ? new Material[1] : (Material[])Shared.Clone();
                m[0] = value;
                sharedMaterials = m;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Shared.Clone();
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Reading material gives this renderer its own copy of the first shared material.
        public Material material
        {
            get => OwnCopy(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[Shared.Length];
                for (int i = 0; i < result.Length; i++) result[i] = OwnCopy(i);
                return result;
            }
            set => sharedMaterials = value;
        }

        // The array is replaced, never changed in place, so a copied renderer never shares a change with its source.
        Material OwnCopy(int index)
        {
            if (Shared.Length <= index) return null;
            Material m = shared[index];
            if (m == null || ReferenceEquals(m.instanceOwner, this)) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.instanceOwner = this;
            shared = (Material[])shared.Clone();
            shared[index] = copy;
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;

        Vector3[] Points => points ??= new Vector3[2];

        public int positionCount
        {
            get => Points.Length;
            set
            {
                Vector3[] p = Points;
                Array.Resize(ref p, Math.Max(0, value));
                points = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= Points.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds");
            points = (Vector3[])points.Clone();
            points[index] = position;
        }

        // Sets as many positions as fit in positionCount.
        public void SetPositions(Vector3[] positions)
        {
            Vector3[] p = (Vector3[])Points.Clone();
            Array.Copy(positions, p, Math.Min(positions.Length, p.Length));
            points = p;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float widthMultiplier = 1f;

        // No trail is recorded, so there is nothing to clear.
        public void Clear() { }
    }
}
