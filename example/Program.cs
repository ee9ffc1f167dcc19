/*
 * Drives the plug-in's components end to end outside a running Grasshopper. Main builds a
 * GH_Document, and Wire puts two meshes into the active Rhino document and feeds them, with block
 * and membrane params and a wind tunnel, into a CFD Model component. Main then solves that
 * component and presses its Write, Run and Open rows in that order. Plot reads the results and,
 * only when streamlines came back, drives the two streamline plotters and a bake. Finally the CFD
 * Model component is drawn to a PNG; the process returns 2 on missing arguments and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using static torneRio.Example.Canvas;

namespace torneRio.Example
{
    /// <summary>
    /// The host's part, as a person would do it: meshes in the document, the components dropped, wired
    /// and set, solved, the buttons pressed, the results read and plotted where the case folder holds
    /// them, the previews drawn, a bake, and the CFD Model component drawn to a PNG.
    /// Usage: Example.exe case-folder TCFD-folder
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A solid probe tower and a single-sided canopy, tagged through the params components, in a
        /// 30 degree wind, wired into a CFD Model component.
        /// </summary>
        public static cfdModel Wire(GH_Document doc, string casePath, string tcfd)
        {
            // AddMesh returns each new object's id, and the geometry set on the inputs below is
            // looked up in the document by that id, so it is the document's own mesh. Single
            // throws if no object, or more than one, has that id.
            var objects = RhinoDoc.ActiveDoc.Objects;
            // The tower is a closed 10 by 10 by 30 box at the origin; the canopy is a 6 by 6 grid
            // of unit quads spanning x 12 to 18 and y 2 to 8 at height 6.
            Guid towerId = objects.AddMesh(Box(0, 0, 0, 10, 10, 30)), canopyId = objects.AddMesh(Grid(6, 12, 2, 6));
            var towerMesh = objects.Single(o => o.Id == towerId).Geometry;
            var canopyMesh = objects.Single(o => o.Id == canopyId).Geometry;

            // Source, and so Select and the toggle lines, throws unless the input has exactly one
            // source of the asked type, so these controls must already be wired when Drop returns.
            var solid = Drop(new cfdBlockParams(), doc);
            // Selects the value list's second item (index 1) and clears every other one.
            Select(solid, 0, 1);
            Source<GH_BooleanToggle>(solid, 1).Value = true;
            var membrane = Drop(new cfdMembraneParams(), doc);
            Source<GH_BooleanToggle>(membrane, 1).Value = false;

            // Both mesh components follow one recipe: panel text on input 0, the mesh as
            // persistent data on input 1, and a params output wired to input 2.
            var tower = Drop(new cfdComponent(), doc);
            Source<GH_Panel>(tower, 0).UserText = "tower";
            tower.Params.Input[1].SetPersistentData(towerMesh);
            tower.Params.Input[2].AddSource(solid.Params.Output[0]);
            var canopy = Drop(new cfdComponent(), doc);
            Source<GH_Panel>(canopy, 0).UserText = "canopy";
            canopy.Params.Input[1].SetPersistentData(canopyMesh);
            canopy.Params.Input[2].AddSource(membrane.Params.Output[0]);

            var wind = Drop(new cfdWindTunnel(), doc);
            // A 12 m/s reference speed at 30 degrees; the margin inputs 4 to 8 keep their defaults
            // of 50, 150, 50, 50 and 0.
            wind.Params.Input[0].SetPersistentData(12.0);
            wind.Params.Input[1].SetPersistentData(30.0);
            // Heights 0, 10 and 40 pair by index with speeds 6, 9 and 12.
            wind.Params.Input[2].SetPersistentData(0.0, 10.0, 40.0);
            wind.Params.Input[3].SetPersistentData(6.0, 9.0, 12.0);

            var model = Drop(new cfdModel(), doc);
            // Cell size and iterations (inputs 3 and 4) keep their defaults of 1 and 500, while
            // input 5 replaces the default install folder.
            model.Params.Input[0].SetPersistentData(casePath);
            model.Params.Input[1].AddSource(tower.Params.Output[0]);
            model.Params.Input[1].AddSource(canopy.Params.Output[0]);
            model.Params.Input[2].AddSource(wind.Params.Output[0]);
            model.Params.Input[5].SetPersistentData(tcfd);
            return model;
        }

        /// <summary>
        /// Polls for the file every 100 ms, up to 50 times or about five seconds, then prints its
        /// trimmed text or a not-written note. The path is printed relative to the case folder,
        /// which assumes the file lies inside it.
        /// </summary>
        static void Show(string caseFolder, string file)
        {
            for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
            Console.WriteLine("  {0}: {1}", file.Substring(caseFolder.Length + 1), File.Exists(file) ? File.ReadAllText(file).Trim() : "(not written)");
        }

        static string Drawn(GH_Component c)
        {
            // The component draws into a fresh pipeline, whose recorded calls are grouped by kind
            // and counted, so two calls of one kind and one of another print as 2 Xs, 1 Ys.
            var display = new DisplayPipeline();
            c.DrawViewportWires(new GH_PreviewArgs(display));
            return string.Join(", ", display.Calls.GroupBy(d => d.Kind).Select(g => g.Count() + " " + g.Key + "s"));
        }

        /// <summary>CFD Results reads the case's result files; its streamline data feeds both plotters.</summary>
        static void Plot(GH_Document doc, cfdModel model, string casePath)
        {
            // Press clicks the Read row. The Single cast below throws unless that click led to a
            // solve with Read, since cfdResults sets no output before its first read.
            var results = Drop(new cfdResults(), doc);
            results.Params.Input[0].AddSource(model.Params.Output[0]);
            Press(results);
            var stream = (cfd_stream)Out(results, 0).Single();
            Console.WriteLine("Read: {0} streamlines", stream.mStreams.Count);
            foreach (Mesh m in Out(results, 1))
            {
                // Lists only the fields the mesh's user dictionary holds, each with the min and
                // max of its value list; when neither is present the line reads no fields.
                var fields = new[] { "Cp", "P" }.Where(m.UserDictionary.ContainsKey)
                    .Select(f => string.Format("{0} {1:0.###} to {2:0.###}", f, ((List<double>)m.UserDictionary[f]).Min(), ((List<double>)m.UserDictionary[f]).Max()));
                Console.WriteLine("  {0}: {1}", m.GetUserString("cfd_name"), string.Join(", ", fields.DefaultIfEmpty("no fields")));
            }
            // Without streamlines the plotters and the bake are skipped.
            if (stream.mStreams.Count == 0) return;

            var plotter = Drop(new streamline_plotter(), doc);
            plotter.Params.Input[1].AddSource(results.Params.Output[0]);
            plotter.Params.Input[2].SetPersistentData(3);
            // This re-solves the results component upstream as well; with no press, that component
            // gives out what the last Read kept.
            plotter.ExpireSolution(true);
            Console.WriteLine("Streamline Plotter: speeds {0:0.##} to {1:0.##} m/s; preview: {2}", Out(plotter, 0)[0], Out(plotter, 1)[0], Drawn(plotter));
            var ids = new List<Guid>();
            // BakeGeometry appends the id of each object it adds, so the count printed below is
            // the number baked.
            plotter.BakeGeometry(RhinoDoc.ActiveDoc, new ObjectAttributes(), ids);
            Console.WriteLine("  bake: {0} objects added to the document", ids.Count);

            var animator = Drop(new time_streamline_plotter(), doc);
            animator.Params.Input[0].AddSource(results.Params.Output[0]);
            animator.Params.Input[1].SetPersistentData(4);
            // Each call solves the animator once more, re-solving the chain above it first.
            for (int step = 0; step < 4; step++) animator.ExpireSolution(true);
            Console.WriteLine("Streamline Animator: after 3 steps, preview: {0}", Drawn(animator));
        }

        public static int Main(string[] args)
        {
            // Both folders are needed; exit code 2 marks a usage error.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe case-folder TCFD-folder");
                return 2;
            }
            // Full paths keep the Substring calls, which print paths relative to the case folder,
            // in step with the real file paths.
            string casePath = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(casePath);
            var doc = new GH_Document();
            var model = Wire(doc, casePath, Path.GetFullPath(args[1]));

            // Solving the model first solves the params, mesh and wind tunnel components it draws
            // from.
            model.ExpireSolution(true);
            var cfd = (CFD_Model)Out(model, 0).Single();
            var tunnel = (Box)Out(model, 1).Single();
            Console.WriteLine("CFD Model: {0} meshes ({1}), {2} solver meshes, rotation centre {3}",
                cfd.i_meshes.Count, string.Join(", ", cfd.i_meshes.Select(m => m.GetUserString("cfd_name"))), cfd.meshes.Count, cfd._rotation_org);
            Console.WriteLine("Wind Tunnel: box {0:0.##} x {1:0.##} x {2:0.##}, wind along {3}", tunnel.X.Length, tunnel.Y.Length, tunnel.Z.Length, tunnel.Plane.XAxis);
            Console.WriteLine("Wind Profile: {0} curves", Out(model, 2).Count);

            // Row 0 is Write. The line prints any error messages from that solve, or done,
            // followed by every file under the case folder in sorted order with its size.
            Press(model, 0);
            Console.WriteLine("Write: {0}", string.Join("; ", model.RuntimeMessages(GH_RuntimeMessageLevel.Error).DefaultIfEmpty("done")));
            foreach (var f in Directory.GetFiles(casePath, "*", SearchOption.AllDirectories).OrderBy(f => f))
                Console.WriteLine("  {0} ({1} bytes)", f.Substring(casePath.Length + 1), new FileInfo(f).Length);

            // Rows 1 and 2 are the Run and Open options, and Show waits for each one's log.
            Press(model, 1);
            Console.WriteLine("Run:");
            Show(casePath, Path.Combine(casePath, "gh_solution", "CFDProcessor.log"));
            Press(model, 2);
            Console.WriteLine("Open:");
            Show(casePath, Path.Combine(casePath, "paraview.log"));

            Plot(doc, model, casePath);

            var attributes = model.Attributes;
            // The pivot sits at 10, 10 and the bitmap is 20 pixels larger than the laid-out
            // bounds, so the drawing has a 10 pixel white margin on each side.
            attributes.Pivot = new PointF(10, 10);
            attributes.PerformLayout();
            string png = Path.Combine(casePath, "cfd_model.png");
            using (var bitmap = new Bitmap((int)attributes.Bounds.Width + 20, (int)attributes.Bounds.Height + 20))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                attributes.RenderToCanvas(new GH_Canvas { Graphics = graphics }, GH_CanvasChannel.Objects);
                bitmap.Save(png, ImageFormat.Png);
            }
            Console.WriteLine("PNG of the CFD Model component: {0}", png);
            return 0;
        }
    }
}
