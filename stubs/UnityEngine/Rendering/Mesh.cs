// Stand-in for the engine's Mesh, MeshFilter and CombineInstance (UnityEngine): holds real vertex and triangle data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds meshBounds;
        // The filter that owns this mesh as its own (through MeshFilter.mesh); a copied filter makes its own in turn.
        internal MeshFilter instanceOwner;

        public Mesh() { }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.verts = (Vector3[])Verts.Clone();
            m.norms = (Vector3[])Norms.Clone();
            m.subMeshes = SubMeshes.Select(t => (int[])t.Clone()).ToList();
            m.meshBounds = meshBounds;
            return m;
        }

        // Lazy access keeps a mesh that was made without running its initialisers usable.
        Vector3[] Verts => verts ??= new Vector3[0];
        Vector3[] Norms => norms ??= new Vector3[0];
        List<int[]> SubMeshes => subMeshes ??= new List<int[]> { new int[0] };

        public int vertexCount => Verts.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])Verts.Clone();
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        /// <summary>
        /// Read-only here, so normals come only from RecalculateNormals or CombineMeshes; Unity's
        /// Mesh.normals can also be assigned.
        /// </summary>
        public Vector3[] normals => (Vector3[])Norms.Clone();

        // All submeshes one after another; setting it leaves a single submesh.
        public int[] triangles
        {
            get => SubMeshes.SelectMany(t => t).ToArray();
            set
            {
                if (!ValidIndices(value)) return;
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => SubMeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (SubMeshes.Count < value) SubMeshes.Add(new int[0]);
                if (SubMeshes.Count > value) SubMeshes.RemoveRange(value, SubMeshes.Count - value);
            }
        }

        public Bounds bounds
        {
            get => meshBounds;
            set => meshBounds = value;
        }

        bool ValidIndices(int[] tris)
        {
            if (tris == null) throw new ArgumentNullException(nameof(tris));
            if (tris.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            if (tris.Any(i => i < 0 || i >= Verts.Length))
            {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return false;
            }
            return true;
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!ValidIndices(triangles)) return;
            SubMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (Verts.Length == 0) { meshBounds = new Bounds(); return; }
            Vector3 min = Verts[0], max = Verts[0];
            foreach (Vector3 v in Verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalised sum of the (area weighted) normals of the faces that use it.
        public void RecalculateNormals()
        {
            Vector3[] sum = new Vector3[Verts.Length];
            foreach (int[] tris in SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = Verts[tris[i]], b = Verts[tris[i + 1]], c = Verts[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sum[tris[i]] += n;
                    sum[tris[i + 1]] += n;
                    sum[tris[i + 2]] += n;
                }
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        // Every instance brings all of its mesh's vertices (moved by its matrix) and the triangles of its
        // chosen submesh; merged into one submesh, or one submesh per instance.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<int[]> subs = new List<int[]>();
            bool anyNormals = combine.Any(ci => ci.mesh != null && ci.mesh.Norms.Length > 0);
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                int start = v.Count;
                foreach (Vector3 p in m.Verts) v.Add(mat.MultiplyPoint3x4(p));
                if (anyNormals)
                {
                    for (int i = 0; i < m.Verts.Length; i++)
                        n.Add(i < m.Norms.Length ? mat.MultiplyVector(m.Norms[i]).normalized : Vector3.zero);
                }
                int[] src = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.SubMeshes.Count ? m.SubMeshes[ci.subMeshIndex] : new int[0];
                bool flip = useMatrices && mat.determinant < 0;
                int[] tris = new int[src.Length];
                for (int i = 0; i + 2 < src.Length; i += 3)
                {
                    tris[i] = src[i] + start;
                    tris[i + 1] = (flip ? src[i + 2] : src[i + 1]) + start;
                    tris[i + 2] = (flip ? src[i + 1] : src[i + 2]) + start;
                }
                subs.Add(tris);
            }
            verts = v.ToArray();
            norms = n.ToArray();
            subMeshes = mergeSubMeshes || subs.Count == 0
                ? new List<int[]> { subs.SelectMany(t => t).ToArray() }
                : subs;
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Reading mesh gives this filter its own copy of the shared mesh the first time.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                    sharedMesh = new Mesh();
                else if (!ReferenceEquals(sharedMesh.instanceOwner, this))
                {
                    Mesh copy = sharedMesh.Copy();
                    copy.name = sharedMesh.name + " Instance";
                    sharedMesh = copy;
                }
                sharedMesh.instanceOwner = this;
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }
}
