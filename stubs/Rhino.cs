// Stand-in of the Rhino host (RhinoCommon): the document, the command line and the display pipeline
// the plug-in calls, and the Mesh members that Rhino3dm's Rhino.Geometry lacks. Not Rhino itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace Rhino
{
    /// <summary>One document, made on first use; ModelUnitSystem is meters unless the host sets it.</summary>
    public class RhinoDoc
    {
        static RhinoDoc active;
        public static RhinoDoc ActiveDoc { get { return active ?? (active = new RhinoDoc()); } }
        public UnitSystem ModelUnitSystem = UnitSystem.Meters;
        public ObjectTable Objects = new ObjectTable();
        public List<Layer> Layers = new List<Layer>();
    }

    /// <summary>An object of the document: its geometry or text, and a copy of the attributes it was added with.</summary>
    public class RhinoObject
    {
        public Guid Id = Guid.NewGuid();
        public GeometryBase Geometry;
        public string Text;
        public ObjectAttributes Attributes;
        public bool IsSelected;
    }

    public class ObjectTable : List<RhinoObject>
    {
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null)
        {
            var o = new RhinoObject { Geometry = geometry, Attributes = attributes == null ? new ObjectAttributes() : attributes.Duplicate() };
            Add(o);
            return o.Id;
        }
        public Guid AddMesh(Mesh mesh) { return Add(mesh); }
        public Guid AddText(string text, Plane plane, double height, string font, bool bold, bool italic, ObjectAttributes attributes)
        {
            var o = new RhinoObject { Text = text, Attributes = attributes.Duplicate() };
            Add(o);
            return o.Id;
        }
        public bool Select(Guid id)
        {
            var o = Find(x => x.Id == id);
            if (o != null) o.IsSelected = true;
            return o != null;
        }
        public int UnselectAll()
        {
            var selected = FindAll(x => x.IsSelected);
            selected.ForEach(x => x.IsSelected = false);
            return selected.Count;
        }
        public bool Delete(Guid id, bool quiet) { return RemoveAll(x => x.Id == id) > 0; }
    }

    public static class RhinoApp
    {
        /// <summary>Knows only -_Export "file" _Enter: the selected meshes of the active document as ASCII STL.</summary>
        public static bool RunScript(string script, bool echo)
        {
            var m = Regex.Match(script, "^-_Export \"(.+)\" _Enter$");
            if (!m.Success) return false;
            using (var w = new StreamWriter(m.Groups[1].Value))
            {
                w.WriteLine("solid export");
                foreach (var o in RhinoDoc.ActiveDoc.Objects.Where(x => x.IsSelected && x.Geometry is Mesh))
                {
                    var mesh = (Mesh)o.Geometry;
                    foreach (var f in mesh.Faces)
                    {
                        WriteTriangle(w, mesh, f.A, f.B, f.C);
                        if (f.IsQuad) WriteTriangle(w, mesh, f.A, f.C, f.D);
                    }
                }
                w.WriteLine("endsolid export");
            }
            return true;
        }
        static void WriteTriangle(StreamWriter w, Mesh mesh, int a, int b, int c)
        {
            Point3d pa = mesh.Vertices[a], pb = mesh.Vertices[b], pc = mesh.Vertices[c];
            var n = Vector3d.CrossProduct(pb - pa, pc - pa);
            n.Unitize();
            w.WriteLine(FormattableString.Invariant($"facet normal {n.X} {n.Y} {n.Z}"));
            w.WriteLine("outer loop");
            foreach (var p in new[] { pa, pb, pc })
                w.WriteLine(FormattableString.Invariant($"vertex {p.X} {p.Y} {p.Z}"));
            w.WriteLine("endloop");
            w.WriteLine("endfacet");
        }
    }

}

namespace Rhino.Geometry
{
    /// <summary>The Mesh members the plug-in calls that Rhino3dm lacks.</summary>
    public static class MeshExtensions
    {
        static readonly ConditionalWeakTable<Mesh, ArchivableDictionary> dictionaries = new ConditionalWeakTable<Mesh, ArchivableDictionary>();

        extension(Mesh mesh)
        {
            public ArchivableDictionary UserDictionary { get { return dictionaries.GetValue(mesh, _ => new ArchivableDictionary()); } }
        }

        /// <summary>
        /// Vertices moved distance against the vertex normals; solidify adds the input mesh and a ribbon of
        /// quads along the naked edges, the offset faces reversed so that the solid faces out.
        /// </summary>
        public static Mesh Offset(this Mesh mesh, double distance, bool solidify)
        {
            var src = mesh.DuplicateMesh();
            src.Normals.ComputeNormals();
            var off = src.DuplicateMesh();
            for (int i = 0; i < src.Vertices.Count; i++)
                off.Vertices.SetVertex(i, (Point3d)src.Vertices[i] - distance * (Vector3d)src.Normals[i]);
            if (!solidify) return off;

            int n = src.Vertices.Count;
            for (int i = 0; i < off.Faces.Count; i++) off.Faces.SetFace(i, off.Faces[i].Flip());
            src.Append(off);
            var edges = new HashSet<(int, int)>(src.Faces.Take(mesh.Faces.Count).SelectMany(Edges));
            foreach (var e in edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList())
                src.Faces.AddFace(e.Item2, e.Item1, e.Item1 + n, e.Item2 + n);
            src.Normals.ComputeNormals();
            return src;
        }

        static IEnumerable<(int, int)> Edges(MeshFace f)
        {
            var v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
            return v.Select((a, i) => (a, v[(i + 1) % v.Length]));
        }

        /// <summary>Flips faces so that neighbours run their shared edges in opposite directions.</summary>
        public static int UnifyNormals(this Mesh mesh)
        {
            int flipped = 0;
            var faces = mesh.Faces;
            var seen = new bool[faces.Count];
            for (int start = 0; start < faces.Count; start++)
            {
                if (seen[start]) continue;
                seen[start] = true;
                var queue = new Queue<int>(new[] { start });
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    var edges = Edges(faces[f]).ToList();
                    foreach (int g in faces.AdjacentFaces(f))
                    {
                        if (seen[g]) continue;
                        seen[g] = true;
                        if (Edges(faces[g]).Any(edges.Contains))
                        {
                            faces.SetFace(g, faces[g].Flip());
                            flipped++;
                        }
                        queue.Enqueue(g);
                    }
                }
            }
            return flipped;
        }

        /// <summary>Flood fill over shared edges where the normals differ by at most (or at least) angleRadians.</summary>
        public static int[] GetConnectedFaces(this MeshFaceList faces, int faceIndex, double angleRadians, bool greaterThanAngle)
        {
            var reached = new List<int> { faceIndex };
            for (int k = 0; k < reached.Count; k++)
            {
                foreach (int g in faces.AdjacentFaces(reached[k]))
                {
                    double angle = Vector3d.VectorAngle(FaceNormal(faces, reached[k]), FaceNormal(faces, g));
                    if (!reached.Contains(g) && (greaterThanAngle ? angle >= angleRadians : angle <= angleRadians))
                        reached.Add(g);
                }
            }
            return reached.ToArray();
        }

        static Vector3d FaceNormal(MeshFaceList faces, int i)
        {
            faces.GetFaceVertices(i, out Point3f a, out Point3f b, out Point3f c, out Point3f d);
            return Vector3d.CrossProduct(c - a, d - b);
        }

        /// <summary>Rhino3dm's MeshPoint has no public constructor, and only an uncalled private method reaches this: null.</summary>
        public static MeshPoint ClosestMeshPoint(this Mesh mesh, Point3d point, double maximumDistance)
        {
            return null;
        }
    }
}

namespace Rhino.Display
{
    public enum PointStyle { RoundSimple }

    /// <summary>Records each draw call, so that a caller can read back what was drawn and in which colour.</summary>
    public class DisplayPipeline
    {
        public readonly List<(string Kind, Color Color, object Item)> Calls = new List<(string, Color, object)>();
        public void DrawLine(Line line, Color color) { Calls.Add(("line", color, line)); }
        public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) { Calls.Add(("arrow", color, line)); }
        public void DrawPoint(Point3d point, PointStyle style, float radius, Color color) { Calls.Add(("point", color, point)); }
        public void Draw3dText(string text, Color color, Plane plane, double height, string fontface, bool bold, bool italic) { Calls.Add(("text", color, text)); }
    }
}
