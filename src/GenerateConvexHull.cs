using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the convex hull of a point cloud as a mesh, for convex colliders and the shield shell.
/// CreateMesh is a coroutine for the ship loader; its result is left in completedMesh, which the
/// next call replaces, so only one hull is built at a time.
/// </summary>
public static class GenerateConvexHull
{
    public static Mesh completedMesh;

    /// <summary>
    /// Scale grows or shrinks the hull about the centre of the points' bounds: 1.2 gives a hull 20%
    /// larger on every side. Fewer than four points, or points that all lie in one plane, give a
    /// mesh holding the points and no triangles.
    /// </summary>
    public static IEnumerator CreateMesh(Vector3[] verts, float scale)
    {
        completedMesh = BuildHull(verts, scale);
        yield break;
    }

    class Face
    {
        public int a, b, c;
        public double nx, ny, nz, d;
        public bool alive = true;
    }

    static Mesh BuildHull(Vector3[] verts, float scale)
    {
        List<double[]> points = UniquePoints(verts, scale);

        Mesh mesh = new Mesh();

        double extent = 0;
        for (int i = 0; i < points.Count; i++)
        {
            extent = Math.Max(extent, Math.Max(Math.Abs(points[i][0]), Math.Max(Math.Abs(points[i][1]), Math.Abs(points[i][2]))));
        }
        // Points closer than eps to a face's plane count as lying on it.
        double eps = 1e-7 * (extent + 1);

        int[] simplex = points.Count >= 4 ? FindSimplex(points, eps) : null;
        if (simplex == null)
        {
            Vector3[] flat = new Vector3[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                flat[i] = new Vector3((float)points[i][0], (float)points[i][1], (float)points[i][2]);
            }
            mesh.vertices = flat;
            return mesh;
        }

        double[] inside = new double[3];
        for (int i = 0; i < 4; i++)
        {
            for (int k = 0; k < 3; k++)
            {
                inside[k] += points[simplex[i]][k] / 4.0;
            }
        }

        List<Face> faces = new List<Face>();
        AddFace(faces, points, simplex[0], simplex[1], simplex[2], inside);
        AddFace(faces, points, simplex[0], simplex[1], simplex[3], inside);
        AddFace(faces, points, simplex[0], simplex[2], simplex[3], inside);
        AddFace(faces, points, simplex[1], simplex[2], simplex[3], inside);

        // Far points first: they build most of the hull early, so most later points fall inside
        // and are rejected quickly.
        List<int> order = new List<int>();
        for (int i = 0; i < points.Count; i++)
        {
            if (Array.IndexOf(simplex, i) < 0)
            {
                order.Add(i);
            }
        }
        order.Sort((x, y) => Distance2(points[y], inside).CompareTo(Distance2(points[x], inside)));

        HashSet<long> visibleEdges = new HashSet<long>();
        List<Face> visible = new List<Face>();
        long n = points.Count;

        foreach (int p in order)
        {
            visible.Clear();
            for (int f = 0; f < faces.Count; f++)
            {
                if (faces[f].alive && PlaneDistance(faces[f], points[p]) > eps)
                {
                    visible.Add(faces[f]);
                }
            }

            if (visible.Count == 0)
            {
                continue;
            }

            visibleEdges.Clear();
            for (int f = 0; f < visible.Count; f++)
            {
                visibleEdges.Add(visible[f].a * n + visible[f].b);
                visibleEdges.Add(visible[f].b * n + visible[f].c);
                visibleEdges.Add(visible[f].c * n + visible[f].a);
                visible[f].alive = false;
            }

            // A horizon edge belongs to a visible face while its twin belongs to a hidden one. The
            // new face keeps the edge's direction, so it faces outward like the face it replaces.
            for (int f = 0; f < visible.Count; f++)
            {
                int[] corners = { visible[f].a, visible[f].b, visible[f].c };
                for (int e = 0; e < 3; e++)
                {
                    int from = corners[e];
                    int to = corners[(e + 1) % 3];
                    if (!visibleEdges.Contains(to * n + from))
                    {
                        AddFace(faces, points, from, to, p, null);
                    }
                }
            }

            faces.RemoveAll(item => !item.alive);
        }

        Dictionary<int, int> remap = new Dictionary<int, int>();
        List<Vector3> hullVerts = new List<Vector3>();
        List<int> triangles = new List<int>();
        for (int f = 0; f < faces.Count; f++)
        {
            int[] corners = { faces[f].a, faces[f].b, faces[f].c };
            for (int k = 0; k < 3; k++)
            {
                int index;
                if (!remap.TryGetValue(corners[k], out index))
                {
                    index = hullVerts.Count;
                    remap.Add(corners[k], index);
                    double[] v = points[corners[k]];
                    hullVerts.Add(new Vector3((float)v[0], (float)v[1], (float)v[2]));
                }
                triangles.Add(index);
            }
        }

        mesh.vertices = hullVerts.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// Drops duplicate vertices (meshes repeat them per face) and applies the scale about the
    /// centre of the bounds.
    /// </summary>
    static List<double[]> UniquePoints(Vector3[] verts, float scale)
    {
        double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
        double[] max = { double.MinValue, double.MinValue, double.MinValue };
        for (int i = 0; i < verts.Length; i++)
        {
            double[] v = { verts[i].x, verts[i].y, verts[i].z };
            for (int k = 0; k < 3; k++)
            {
                min[k] = Math.Min(min[k], v[k]);
                max[k] = Math.Max(max[k], v[k]);
            }
        }

        List<double[]> points = new List<double[]>();
        HashSet<string> seen = new HashSet<string>();
        for (int i = 0; i < verts.Length; i++)
        {
            double[] v = { verts[i].x, verts[i].y, verts[i].z };
            string key = Math.Round(v[0], 4) + "|" + Math.Round(v[1], 4) + "|" + Math.Round(v[2], 4);
            if (!seen.Add(key))
            {
                continue;
            }
            for (int k = 0; k < 3; k++)
            {
                double centre = (min[k] + max[k]) / 2.0;
                v[k] = centre + (v[k] - centre) * scale;
            }
            points.Add(v);
        }
        return points;
    }

    /// <summary>
    /// Four points that span a solid: the two farthest apart along an axis, the point farthest
    /// from their line, and the point farthest from the plane of those three. Null when the points
    /// lie on one plane.
    /// </summary>
    static int[] FindSimplex(List<double[]> points, double eps)
    {
        int i0 = 0, i1 = 0;
        double best = -1;
        for (int k = 0; k < 3; k++)
        {
            int lo = 0, hi = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i][k] < points[lo][k]) lo = i;
                if (points[i][k] > points[hi][k]) hi = i;
            }
            double dist = Distance2(points[lo], points[hi]);
            if (dist > best)
            {
                best = dist;
                i0 = lo;
                i1 = hi;
            }
        }
        if (Math.Sqrt(best) <= eps)
        {
            return null;
        }

        int i2 = -1;
        best = eps;
        double[] line = Sub(points[i1], points[i0]);
        for (int i = 0; i < points.Count; i++)
        {
            double[] c = Cross(line, Sub(points[i], points[i0]));
            double dist = Math.Sqrt(Dot(c, c) / Dot(line, line));
            if (dist > best)
            {
                best = dist;
                i2 = i;
            }
        }
        if (i2 < 0)
        {
            return null;
        }

        int i3 = -1;
        best = eps;
        double[] normal = Cross(line, Sub(points[i2], points[i0]));
        double length = Math.Sqrt(Dot(normal, normal));
        for (int i = 0; i < points.Count; i++)
        {
            double dist = Math.Abs(Dot(normal, Sub(points[i], points[i0]))) / length;
            if (dist > best)
            {
                best = dist;
                i3 = i;
            }
        }
        if (i3 < 0)
        {
            return null;
        }

        return new int[] { i0, i1, i2, i3 };
    }

    /// <summary>
    /// The face's normal is cross(b - a, c - a), which makes it outward for the winding the engine
    /// draws as front. With inside given, the corners are swapped when needed so inside lies
    /// behind the face.
    /// </summary>
    static void AddFace(List<Face> faces, List<double[]> points, int a, int b, int c, double[] inside)
    {
        Face face = new Face { a = a, b = b, c = c };
        SetPlane(face, points);

        if (inside != null && PlaneDistance(face, inside) > 0)
        {
            face.b = c;
            face.c = b;
            SetPlane(face, points);
        }

        faces.Add(face);
    }

    static void SetPlane(Face face, List<double[]> points)
    {
        double[] normal = Cross(Sub(points[face.b], points[face.a]), Sub(points[face.c], points[face.a]));
        double length = Math.Sqrt(Dot(normal, normal));
        face.nx = normal[0] / length;
        face.ny = normal[1] / length;
        face.nz = normal[2] / length;
        face.d = Dot(normal, points[face.a]) / length;
    }

    static double PlaneDistance(Face face, double[] p)
    {
        return face.nx * p[0] + face.ny * p[1] + face.nz * p[2] - face.d;
    }

    static double[] Sub(double[] a, double[] b)
    {
        return new double[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
    }

    static double[] Cross(double[] a, double[] b)
    {
        return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
    }

    static double Dot(double[] a, double[] b)
    {
        return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    }

    static double Distance2(double[] a, double[] b)
    {
        double[] d = Sub(a, b);
        return Dot(d, d);
    }
}
