/*
 * Builds the example case in a temporary folder, wires it into a Grasshopper document, solves it
 * and presses its buttons. The tests then compare the written files with the input geometry turned
 * into the solver frame. Before building the case, each test can point the per-user configuration
 * at a fresh folder, with or without the template. Runs in millimetres and in a comma culture
 * check that lengths reach the files in metres and that numbers keep invariant decimal points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using torneRio.Example;
using Xunit;

namespace torneRio.Tests
{
    public class ModelTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// (cos 30°, sin 30°, 0) ≈ (0.866, 0.5, 0) is the 30 degree wind direction the case is
        /// expected to use.
        /// </summary>
        internal static readonly Vector3d Wind = new Vector3d(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6), 0);

        /// <summary>A per-user config folder of its own for WriteCFD_Model, with or without the template.</summary>
        static void Config(bool install)
        {
            var d = Host.TempDir();
            // The variable is process-wide, so the new folder stays in effect for every later test
            // in the run.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", d);
            if (!install) return;
            Directory.CreateDirectory(Path.Combine(d, "ixCubeCFD"));
            File.Copy(Path.Combine(Bin, "template.tcfd"), Path.Combine(d, "ixCubeCFD", "template.tcfd"));
        }

        /// <summary>The example's case, solved: a solid probe tower and a membrane canopy in a 30 degree wind.</summary>
        internal static (cfdModel, string, GH_Document) Case()
        {
            var dir = Host.TempDir();
            var doc = new GH_Document();
            var c = Program.Wire(doc, dir, Path.GetFullPath(Path.Combine(Bin, "../../../../stubs/tcfd")));
            c.ExpireSolution(true);
            return (c, dir, doc);
        }

        static Point3d[] StlVertices(string file)
        {
            // Only vertex lines count. Their numbers are parsed invariantly, matching the
            // invariant text the export writes, so a comma culture cannot change the result.
            return File.ReadLines(file).Where(l => l.StartsWith("vertex"))
                .Select(l => l.Split(' ').Skip(1).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new Point3d(v[0], v[1], v[2])).ToArray();
        }

        /// <summary>The box of a mesh turned into the solver frame: by minus the wind angle, then to meters.</summary>
        static BoundingBox Solver(CFD_Model model, Mesh mesh)
        {
            // A product of transforms applies its right factor first, so the mesh is rotated about
            // the model's origin and then scaled. The mesh is changed in place, which is why each
            // call is given a freshly built box.
            mesh.Transform(Transform.Scale(Point3d.Origin, RhinoUnits.user_to_meter()) * Transform.Rotation(-Math.PI / 6, model._rotation_org));
            return mesh.GetBoundingBox(true);
        }

        static void Near(Point3d expected, Point3d actual)
        {
            Assert.True(expected.DistanceTo(actual) < 1e-9, expected + " != " + actual);
        }

        static double[] Numbers(string entry)
        {
            // The odd pieces of a split on quotes are the quoted tokens. For example, "1" "2" "3"
            // splits into empty, 1, space, 2, space, 3, empty, and indices 1, 3 and 5 give 1, 2
            // and 3.
            return entry.Split('"').Where((t, i) => i % 2 == 1).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
        }

        static Point3d Point(string entry)
        {
            var v = Numbers(entry);
            return new Point3d(v[0], v[1], v[2]);
        }

        static Dictionary<string, string> Entries(string[] lines)
        {
            // The key is the text between a line's first two quotes, and the value is the trimmed
            // rest. A repeated key makes ToDictionary throw.
            return lines.Where(l => l.StartsWith("\"")).ToDictionary(l => l.Split('"')[1], l => l.Substring(l.IndexOf('"', 1) + 1).Trim());
        }

        [Fact]
        public void WriteButtonWritesTheCaseInTheSolverFrame()
        {
            Config(true);
            Host.InMillimetres(() => Host.InCommaCulture(() =>
            {
                var (c, dir, _) = Case();
                // A distant mesh stays selected while the button runs, so the STL bounds checked
                // below would grow if it were exported.
                var selected = RhinoDoc.ActiveDoc.Objects.AddMesh(Canvas.Box(100, 100, 0, 101, 101, 1));
                RhinoDoc.ActiveDoc.Objects.Select(selected);
                Canvas.Press(c);
                RhinoDoc.ActiveDoc.Objects.Delete(selected, true);
                Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
                var model = (CFD_Model)Canvas.Out(c, 0).Single();

                var tower = Solver(model, Canvas.Box(0, 0, 0, 10, 10, 30));
                var stl = new BoundingBox(StlVertices(Path.Combine(dir, "STL", "tower_30.stl")));
                Near(tower.Min, stl.Min);
                Near(tower.Max, stl.Max);
                var canopy = StlVertices(Path.Combine(dir, "STL", "canopy_30.stl"));
                // The expected 576 vertices are (36 faces × 2 layers × 2 triangles + 24 edge quads
                // × 2) × 3. The sheet is expected to be 0.0001 m thick.
                Assert.Equal((36 * 2 * 2 + 24 * 2) * 3, canopy.Length);
                Assert.Equal(0.0001, canopy.Max(p => p.Z) - canopy.Min(p => p.Z), 9);

                // Decimal points are expected here despite the de-DE culture.
                Assert.Equal(new[] { "0,6,0,0", "0.01,9,0,0", "0.04,12,0,0" }, File.ReadAllLines(Path.Combine(dir, "velocity-profile.csv")));
                Assert.Contains("patchNames = 'bounding-box_tower_30_wall '", File.ReadAllText(Path.Combine(dir, "script", "pressureCoeff.py")));
                Assert.Contains("nPoints ='300'", File.ReadAllText(Path.Combine(dir, "script", "streamline.py")));

                var lines = File.ReadAllLines(Path.Combine(dir, "Project_30.tcfd"));
                var tcfd = Entries(lines);
                Assert.Equal(new[] { "boundingBox", "1_iterations", "1_backgroundMeshSize", "1_featureEdgesIncludedAngle", "numberOfProbes" }, tcfd.Keys.Take(5));
                Assert.Equal(new[] { "\"yes\"", "\"500\"", "\"0.001\"", "\"95\"", "\"0\"" }, tcfd.Values.Take(5));

                // The domain extends the combined solver-frame box by 0.05 m upstream, across and
                // on top, by 0.15 m downstream, and not at all below. The internal point sits
                // halfway into the downstream and top margins, 0.075 m and 0.025 m past the
                // models.
                var models = Solver(model, Canvas.Box(0, 0, 0, 10, 10, 30));
                models.Union(Solver(model, Canvas.Grid(6, 12, 2, 6)));
                Near(models.Min - new Vector3d(0.05, 0.05, 0), Point(tcfd["boundingBox-point1"]));
                Near(models.Max + new Vector3d(0.15, 0.05, 0.05), Point(tcfd["boundingBox-point2"]));
                Near(new Point3d(models.Max.X + 0.075, models.Center.Y, models.Max.Z + 0.025), Point(tcfd["1_internalPoint"]));
                Assert.StartsWith("\"tower_30\"  \"canopy_30\"   \"bb_inlet\"", tcfd["1_1_patchFrame"]);
                Assert.Equal("\"tower_30\"  \"canopy_30\"   \"z_min\"", tcfd["1_wall"]);
                // The tower gets 3 layers and refinement 3 to 6, and the canopy gets 0 layers and
                // refinement 1 to 3. Only the tower is sampled.
                Assert.Equal(new[] { 3.0, 0.0, 3.0, 6.0, 1.0, 3.0 }, new[] { "tower_30-surfaceLayers", "canopy_30-surfaceLayers", "tower_30-refinementSurfaces", "canopy_30-refinementSurfaces" }
                    .SelectMany(k => Numbers(tcfd["1_patch-" + k])));
                Assert.Equal("\"1:tower_30\"", tcfd["1_surfaceSample-patches"]);
                Assert.StartsWith("userDefinedFunctions", lines.Last());

                // Refinement boxes are the solver-frame boxes of the meshes, 0.05 m larger.
                model.make_refinement_regions = true;
                // The second write replaces Project_30.tcfd, so its entries are read again.
                Assert.Equal(0, model.WriteCFD_Model());
                tcfd = Entries(File.ReadAllLines(Path.Combine(dir, "Project_30.tcfd")));
                Near(tower.Min - new Vector3d(0.05, 0.05, 0.05), Point(tcfd["1_refinementRegion-1_box-min"]));
                Near(tower.Max + new Vector3d(0.05, 0.05, 0.05), Point(tcfd["1_refinementRegion-1_box-max"]));
            }));
        }

        [Fact]
        public void WriteWithoutTemplateGivesAMessage()
        {
            Config(false);
            var (c, dir, _) = Case();
            Canvas.Press(c);
            Assert.Equal(new[] { "No template.tcfd found" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.False(File.Exists(Path.Combine(dir, "Project_30.tcfd")));
        }

        static string WaitFor(string file)
        {
            // Polls up to 100 times at 100 ms, about 10 s, then waits another 100 ms before
            // reading. If the file never appears, ReadAllText throws.
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(file).Trim();
        }

        [Fact]
        public void RunAndOpenStartTheSolverStandIns()
        {
            Config(true);
            var (c, dir, _) = Case();
            // Each log is expected to hold the arguments that the button passed, with paths joined
            // by forward slashes.
            Canvas.Press(c, 0);
            Canvas.Press(c, 1);
            Assert.Equal($"-setup {dir}/Project_30.tcfd -dir {dir}/gh_solution -allrun", WaitFor(Path.Combine(dir, "gh_solution", "CFDProcessor.log")));
            Canvas.Press(c, 2);
            Assert.Equal($"-application paraview.exe -- {dir}/Project_30.tcfd", WaitFor(Path.Combine(dir, "paraview.log")));
        }

        [Fact]
        public void TunnelAndProfileAreTurnedByTheWindAngle()
        {
            Host.InMillimetres(() =>
            {
                var (c, _, _) = Case();
                var tunnel = (Box)Canvas.Out(c, 1).Single();
                var points = Canvas.Box(0, 0, 0, 10, 10, 30).Vertices.Concat(Canvas.Grid(6, 12, 2, 6).Vertices).Select(v => (Vector3d)(Point3d)v).ToList();
                var across = Vector3d.CrossProduct(Vector3d.ZAxis, Wind);
                Assert.True((tunnel.Plane.XAxis - Wind).Length < 1e-9);
                // In millimetres, the tunnel adds 200 along the wind, 100 across it and 50 on top
                // of the 30 height. These are the same 0.2, 0.1 and 0.05 m margins as the
                // solver-frame bounding box.
                Assert.Equal(points.Max(p => p * Wind) - points.Min(p => p * Wind) + 200, tunnel.X.Length, 9);
                Assert.Equal(points.Max(p => p * across) - points.Min(p => p * across) + 100, tunnel.Y.Length, 9);
                Assert.Equal(30.0 + 50, tunnel.Z.Length, 9);
                Assert.All(points, p => Assert.True(tunnel.Contains((Point3d)p)));

                var profile = Canvas.Out(c, 2).Cast<Curve>().ToList();
                // There are 154 profile curves. The first one runs 12000 units along the wind,
                // starting at height 40.
                Assert.Equal(11 * (4 + 5 * 2), profile.Count);
                Assert.True((profile[0].PointAtEnd - profile[0].PointAtStart - 12000 * Wind).Length < 1e-9);
                Assert.Equal(40.0, profile[0].PointAtStart.Z, 9);
            });
        }

        [Fact]
        public void WriteStlTakesTheModelOfTheCfdModelComponent()
        {
            Host.InMillimetres(() =>
            {
                var (c, dir, doc) = Case();
                var model = (CFD_Model)Canvas.Out(c, 0).Single();
                var stl = Canvas.Drop(new OutSTL(), doc);
                stl.Params.Input[0].SetPersistentData(dir);
                stl.Params.Input[1].SetPersistentData(Canvas.Box(0, 0, 0, 10, 10, 30), Canvas.Grid(1, 0, 0, 1));
                stl.Params.Input[2].AddSource(c.Params.Output[0]);
                stl.ExpireSolution(true);
                // Solving alone writes nothing. Files appear only on a press and are named by each
                // mesh's 1-based position.
                Assert.Empty(Directory.GetFiles(dir, "*.stl"));

                Canvas.Press(stl);
                Assert.Equal(new[] { "stl_obj_1.stl", "stl_obj_2.stl" }, Directory.GetFiles(dir, "*.stl").Select(Path.GetFileName).OrderBy(f => f));
                // Matching bounds show that OutSTL uses the connected model's rotation and metre
                // scale.
                var tower = Solver(model, Canvas.Box(0, 0, 0, 10, 10, 30));
                var written = new BoundingBox(StlVertices(Path.Combine(dir, "stl_obj_1.stl")));
                Near(tower.Min, written.Min);
                Near(tower.Max, written.Max);

                var missing = Canvas.Drop(new OutSTL(), doc);
                // Without a folder input, a press is expected to write no file, so only the two
                // earlier files remain.
                missing.Params.Input[1].SetPersistentData(Canvas.Grid(1, 0, 0, 1));
                missing.Params.Input[2].AddSource(c.Params.Output[0]);
                Canvas.Press(missing);
                Assert.Equal(2, Directory.GetFiles(dir, "*.stl").Length);
            });
        }
    }
}
