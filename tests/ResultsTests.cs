/*
 * Tests that a CFD Results component reads solver output back into the model. They check
 * streamline traces and pressure samples, and also the membrane-to-solid node relation and the
 * joining of streamline traces. Each case reuses the example model from ModelTests and writes fake
 * result files under its case folder before pressing the component. Pressure samples are given in
 * the model frame and rotated into the solver frame before being written. Streamline points go the
 * other way: the tests rotate them back by the opposite angle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using torneRio.Example;
using Xunit;

namespace torneRio.Tests
{
    public class ResultsTests
    {
        /// <summary>
        /// The model-frame wind direction from the shared example, used as the expected direction
        /// of every read-back trace and velocity.
        /// </summary>
        static readonly Vector3d Wind = ModelTests.Wind;
        /// <summary>The example's rotation centre: the middle of the tower and canopy.</summary>
        static readonly Point3d Centre = new Point3d(9, 5, 15);
        /// <summary>
        /// A rotation of −30° about Centre takes model points into the solver frame. The read-back
        /// checks apply +30° to undo it.
        /// </summary>
        static readonly Transform ToSolver = Transform.Rotation(-Math.PI / 6, Centre);

        /// <summary>The example's case with a CFD Results component reading its model.</summary>
        static (cfdResults, cfdModel, string) Case()
        {
            // Besides the model component, the example also returns its case folder and document,
            // which the result files and the new component use.
            var (c, dir, doc) = ModelTests.Case();
            var results = Canvas.Drop(new cfdResults(), doc);
            results.Params.Input[0].AddSource(c.Params.Output[0]);
            return (results, c, dir);
        }

        /// <summary>
        /// Creates the time folder "500" under gh_solution/postProcessing/&lt;folder&gt; before
        /// writing, so a fresh case folder does not make the write fail.
        /// </summary>
        static void Result(string dir, string folder, string file, string text)
        {
            var d = Path.Combine(dir, "gh_solution", "postProcessing", folder, "500");
            Directory.CreateDirectory(d);
            File.WriteAllText(Path.Combine(d, file), text);
        }

        /// <summary>Samples given in the model frame, written in the solver's raw layout.</summary>
        static void Pressures(string dir, params (double X, double Y, double Z, double Value)[] samples)
        {
            // The round-trip "R" format through FormattableString.Invariant keeps dot decimals and
            // full precision, even when a test runs under a comma culture.
            var text = "# x y z value\n" + string.Concat(samples.Select(s =>
            {
                var p = new Point3d(s.X, s.Y, s.Z);
                p.Transform(ToSolver);
                return FormattableString.Invariant($"{p.X:R} {p.Y:R} {p.Z:R} {s.Value:R}\n");
            }));
            // The same samples go to both the Cp file and the p file, so both fields are built
            // from one set of points.
            Result(dir, "sampleCp", "static(p)_coeff_surfaceSet.raw", text);
            Result(dir, "surfaceSample-0", "p_surfacesSet.raw", text);
        }

        /// <summary>One sample on each face of the tower, 0.1 to 0.6; on the canopy, two faces.</summary>
        static void TowerAndCanopy(string dir)
        {
            // The tower spans 0–10 in x and y and 0–30 in z, with one sample on each face. The
            // first two canopy samples sit 0.1 apart in z at one spot.
            Pressures(dir, (5, 5, 0, 0.1), (5, 5, 30, 0.2), (5, 0, 15, 0.3), (10, 5, 15, 0.4), (5, 10, 15, 0.5), (0, 5, 15, 0.6),
                (12.5, 2.5, 6, 0.8), (12.5, 2.5, 5.9, -0.4), (17.5, 7.5, 6, 0.5));
        }

        /// <summary>
        /// TryGetValue leaves values null when the mesh has no such entry, which lets tests assert
        /// that a field is absent.
        /// </summary>
        static List<double> Field(cfdResults r, int mesh, string name)
        {
            ((Mesh)Canvas.Out(r, 1)[mesh]).UserDictionary.TryGetValue(name, out object values);
            return (List<double>)values;
        }

        [Fact]
        public void ReadStreamlinesTurnsTracesBackIntoTheModel()
        {
            Host.InMillimetres(() =>
            {
                var (r, _, dir) = Case();
                // The first trace runs along +x with speeds 1, 2 and 4 and is closed by an "end"
                // line. The second runs from x 5 back to x 4 with speeds 3 and 5, so the overall
                // speed range is 1 to 5.
                Result(dir, "sets/streamLines-1", "track0_U.csv", "x,y,z,U_0,U_1,U_2\n0,0,1,1,0,0\n1,0,1,2,0,0\n2,0,1,4,0,0\nend\n5,1,2,3,0,0\n4,1,2,5,0,0\n\n");
                Canvas.Press(r);
                var s = (cfd_stream)Canvas.Out(r, 0).Single();
                Assert.Equal((2, 1.0, 5.0), (s.mStreams.Count, s.minU, s.maxU));
                // The second trace runs against solver +x, so this check expects it to come back
                // reversed.
                Assert.All(s.mStreams, t => Assert.True((t.mPoly.Last() - t.mPoly.First()) * Wind > 0));
                // The file's first point (0,0,1) in metres is 1000 in millimetres and is then
                // turned +30° into the model frame. It is expected as the first point of the
                // stream at index 1.
                var first = new Point3d(0, 0, 1000);
                first.Transform(Transform.Rotation(Math.PI / 6, Centre));
                Assert.True(first.DistanceTo(s.mStreams[1].mPoly[0]) < 1e-9);
                // A solver velocity of (1,0,0) rotated back must equal Wind.
                Assert.True((s.mStreams[1].mData[0] - Wind).Length < 1e-9);
                Assert.Equal(new[] { 1.0, 2.0, 4.0 }, s.mStreams[1].mU.Select(u => Math.Round(u, 9)));

                // The plotter's first two outputs report the minimum and maximum speed of the
                // stream it is given.
                var plotter = Canvas.Drop(new streamline_plotter(), new GH_Document());
                plotter.Params.Input[1].AddSource(r.Params.Output[0]);
                plotter.ExpireSolution(true);
                Assert.Equal(new object[] { 1.0, 5.0 }, Canvas.Out(plotter, 0).Concat(Canvas.Out(plotter, 1)));
            });
        }

        [Fact]
        public void ReadStreamlinesTakesDotDecimalsAndATraceThatEndsTheFile()
        {
            Host.InCommaCulture(() =>
            {
                // A one-point trace is closed by a blank line, and a two-point trace ends the file
                // with no newline. Both are kept, and the last trace is expected at index 0.
                var s = StreamlineTests.Read("x,y,z,U_0,U_1,U_2\n0,0,1,2,0,0\n\n0.5,1,1,1.5,0,0\n1.5,1,1,2.5,0,0");
                Assert.Equal(2, s.mStreams.Count);
                Assert.Equal(new[] { 1.5, 2.5 }, s.mStreams[0].mU);
                Assert.Equal(0.5, s.mStreams[0].mPoly[0].X);
            });
        }

        [Fact]
        public void ReadMapsCpAndPOntoTheProbeMeshes()
        {
            Host.InCommaCulture(() =>
            {
                var (r, c, dir) = Case();
                TowerAndCanopy(dir);
                Canvas.Press(r);
                // Mesh 0 is the tower probe. P at each node is expected to be 1.25 times Cp.
                Assert.Equal(0.3333333, Field(r, 0, "Cp")[0], 6);
                Assert.Equal(0.3666667, Field(r, 0, "Cp")[6], 6);
                Assert.Equal(1.25 * 0.3666667, Field(r, 0, "P")[6], 6);
                // The canopy mesh carries no field until the toggle below is switched on.
                Assert.Null(Field(r, 1, "Cp"));

                var canopy = c.Params.Input[1].Sources[1].Owner;
                // Switches on the boolean toggle that feeds the canopy component's third input.
                Canvas.Source<GH_BooleanToggle>(canopy.Params.Input[2].Sources[0].Owner, 1).Value = true;
                Canvas.Press(r);
                // The expected 1.2 equals 0.8 minus −0.4, the two samples 0.1 apart in z. The
                // value 0.85 lies midway between 1.2 and 0.5.
                Assert.Equal(new[] { 1.2, 0.85, 0.5 }, new[] { 0, 24, 48 }.Select(i => Math.Round(Field(r, 1, "Cp")[i], 9)));
                Assert.Equal(1.25 * 0.5, Field(r, 1, "P")[48], 9);

                // A probe with no sample on it keeps zeros.
                Pressures(dir, (12.5, 2.5, 6, 0.8));
                Canvas.Press(r);
                Assert.All(Field(r, 0, "Cp"), v => Assert.Equal(0.0, v));
            });
        }

        [Fact]
        public void ReferenceCpScalesTheCpField()
        {
            var (r, _, dir) = Case();
            TowerAndCanopy(dir);
            // With the reference point at the origin and a reference of 2/3, node 6's Cp doubles
            // while P stays 1.25 times the unscaled value.
            r.Params.Input[1].SetPersistentData(new Point3d(0, 0, 0));
            r.Params.Input[2].SetPersistentData(2.0 / 3.0);
            Canvas.Press(r);
            Assert.Equal(2 * 0.3666667, Field(r, 0, "Cp")[6], 6);
            Assert.Equal(1.25 * 0.3666667, Field(r, 0, "P")[6], 6);

            // A reference point far from every sample leaves Cp at its unscaled value.
            r.Params.Input[1].SetPersistentData(new Point3d(100, 0, 0));
            Canvas.Press(r);
            Assert.Equal(0.3666667, Field(r, 0, "Cp")[6], 6);
        }

        [Fact]
        public void NoResultFilesGiveEmptyDataAndNoFields()
        {
            var (r, _, _) = Case();
            Canvas.Press(r);
            Assert.Empty(((cfd_stream)Canvas.Out(r, 0).Single()).mStreams);
            // Both probe meshes are still output when no result files exist.
            Assert.Equal(2, Canvas.Out(r, 1).Count);
            Assert.Null(Field(r, 0, "Cp"));
            Assert.Null(Field(r, 0, "P"));
        }

        [Fact]
        public void RelateMembraneNodesToTheOffsetSolid()
        {
            var membrane = Canvas.Grid(2, 0, 0, 0);
            membrane.SetUserString("cfd_single_side", "True");
            var model = new CFD_Model();
            model.i_meshes.Add(membrane);
            Assert.True(model.Compute_Final_Meshes());

            var relation = new Mesh_Solid_Surface_Relation(model._mesh_offset_distance, membrane, model.meshes[0]);
            Assert.True(relation.Relate());
            // Each of the nine membrane nodes is expected to pair with the solid node whose index
            // is nine higher.
            Assert.Equal(Enumerable.Range(0, 9).Select(k => (k, k + 9)), relation.solid_node_index.Select(m => (m.i, m.j)));
            var smaller = new CFD_Model();
            smaller.i_meshes.Add(Canvas.Grid(1, 0, 0, 0));
            smaller.i_meshes[0].SetUserString("cfd_single_side", "True");
            smaller.Compute_Final_Meshes();
            // A solid built from a smaller grid cannot be related to the membrane, so Relate
            // returns false.
            Assert.False(new Mesh_Solid_Surface_Relation(0.1, membrane, smaller.meshes[0]).Relate());
        }

        [Fact]
        public void AppendDataJoinsOnlyATraceThatStartsWhereOneEnds()
        {
            var stream = new cfd_stream();
            var stored = new cfd_streamline();
            stored.mPoly.AddRange(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) });
            stream.mStreams.Add(stored);
            var apart = new cfd_streamline();
            apart.mPoly.Add(new Point3d(1.1, 0, 0));
            // A start 0.1 away from the stored end is too far to join.
            Assert.False(stream.AppendData(apart));
            var next = new cfd_streamline();
            next.mPoly.AddRange(new[] { new Point3d(1, 0, 0.005), new Point3d(2, 0, 0) });
            // A start 0.005 from the stored end is joined. Both of its points are appended, giving
            // 4 points, and the near-duplicate point is not merged.
            Assert.True(stream.AppendData(next));
            Assert.Equal(4, stored.mPoly.Count);
        }
    }
}
