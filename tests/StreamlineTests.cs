/*
 * Tests the streamline plotter and the timed streamline animator using traces read from a CSV
 * written to a temporary case folder. A recorded display pipeline captures each draw call's kind,
 * colour and item, so the tests can check colours, labels and arrow heads. Baking must reproduce
 * the drawn colours, and a context menu item must add a gradient control to the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using torneRio.Example;
using Xunit;

namespace torneRio.Tests
{
    public class StreamlineTests
    {
        /// <summary>Two traces, along +X, each closed by a blank line as the solver writes them.</summary>
        const string Csv = "x,y,z,U_0,U_1,U_2\n0,0,1,2,0,0\n1,0,1,4,0,0\n2,0,1,6,0,0\n\n0,1,1,3,0,0\n1,1,1,5,0,0\n\n";
        /// <summary>
        /// The colours a 2–6 speed range gives at its bottom, middle and quarter.
        /// </summary>
        static readonly Color Slowest = Color.FromArgb(68, 79, 255), Middle = Color.FromArgb(73, 255, 68), Quarter = Color.FromArgb(68, 255, 255);

        /// <summary>
        /// The model has only a path set. The CSV is placed exactly where ReadStreamlines looks for
        /// track0_U.csv.
        /// </summary>
        public static cfd_stream Read(string csv)
        {
            var model = new CFD_Model { path = Host.TempDir() };
            var dir = Path.Combine(model.path, "gh_solution/postProcessing/sets/streamLines-1/500");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "track0_U.csv"), csv);
            var s = new cfd_stream();
            model.ReadStreamlines(ref s);
            return s;
        }

        static List<(string Kind, Color Color, object Item)> Draw(GH_Component c)
        {
            var pipe = new DisplayPipeline();
            c.DrawViewportWires(new GH_PreviewArgs(pipe));
            return pipe.Calls;
        }

        [Fact]
        public void PlotterDrawsBakesAndGivesTheSpeedRange()
        {
            var c = Canvas.Drop(new streamline_plotter());
            c.Params.Input[1].SetPersistentData(Read(Csv));
            c.Params.Input[2].SetPersistentData(1);
            c.ExpireSolution(true);
            Assert.Equal(new object[] { 2.0, 6.0 }, Canvas.Out(c, 0).Concat(Canvas.Out(c, 1)));

            var calls = Draw(c);
            // Segment start speeds 3, 2 and 4 sit at a quarter, the bottom and the middle of the
            // 2–6 range. The second trace is drawn first.
            Assert.Equal(new[] { Quarter, Slowest, Middle }, calls.Where(d => d.Kind == "line").Select(d => d.Color));
            Assert.Equal("3.00", calls.Single(d => d.Kind == "text").Item);

            var ids = new List<Guid>();
            c.BakeGeometry(RhinoDoc.ActiveDoc, new ObjectAttributes(), ids);
            var baked = ids.Select(id => RhinoDoc.ActiveDoc.Objects.Single(o => o.Id == id)).ToList();
            // Baked polycurves must carry the same colours, in the same order, as the drawn lines.
            Assert.Equal(new[] { Quarter, Slowest, Middle }, baked.Where(o => o.Geometry is Rhino.Geometry.PolyCurve).Select(o => o.Attributes.ObjectColor));
            Assert.Equal("3.00", baked.Single(o => o.Text != null).Text);

            Canvas.Select(c, 0, 1);
            c.ExpireSolution(true);
            calls = Draw(c);
            // The five point calls match the five CSV points, and the single label is kept.
            Assert.Equal(5, calls.Count(d => d.Kind == "point"));
            Assert.Equal(Quarter, calls[0].Color);
            Assert.Single(calls, d => d.Kind == "text");
        }

        [Fact]
        public void MakeGradientAddsAGradientControl()
        {
            var doc = new GH_Document();
            var c = Canvas.Drop(new streamline_plotter(), doc);
            var menu = new ToolStripDropDown();
            c.AppendAdditionalMenuItems(menu);
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Make Gradient").PerformClick();
            // The gradient control added by the menu item carries 15 grips.
            Assert.Equal(15, doc.Objects.OfType<GH_GradientControl>().Single().Gradient.GripCount);
        }

        [Fact]
        public void AnimatorAdvancesEachSolveAndResets()
        {
            var c = Canvas.Drop(new time_streamline_plotter());
            c.Params.Input[0].SetPersistentData(Read(Csv));
            c.ExpireSolution(true);
            // The first solve after new data draws nothing, and the next draws one arrow in the
            // slowest colour. Pressing the button clears it again.
            Assert.Empty(Draw(c));
            c.ExpireSolution(true);
            Assert.Equal(("arrow", Slowest), Draw(c).Select(d => (d.Kind, d.Color)).Single());
            Canvas.Press(c);
            Assert.Empty(Draw(c));

            // New data starts over; 25 segments in runs of 10 draw a head in each of the three runs.
            c.Params.Input[0].SetPersistentData(Read("x,y,z,U_0,U_1,U_2\n" + string.Concat(Enumerable.Range(0, 26).Select(i => i + ",0,1,1,0,0\n"))));
            c.ExpireSolution(true);
            c.ExpireSolution(true);
            Assert.Equal(3, Draw(c).Count(d => d.Kind == "arrow"));
        }
    }
}
