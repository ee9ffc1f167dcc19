using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace torneRio.Example
{
    /// <summary>What a person does on the canvas and in the model: drop, set, press, read, and a couple of meshes.</summary>
    public static class Canvas
    {
        public static T Drop<T>(T component, GH_Document doc = null) where T : GH_Component
        {
            (doc ?? new GH_Document()).AddObject(component, false, int.MaxValue);
            return component;
        }

        public static System.Collections.Generic.List<object> Out(GH_Component c, int output)
        {
            return c.Params.Output[output].VolatileData;
        }

        /// <summary>The control of type T dropped on an input.</summary>
        public static T Source<T>(GH_Component c, int input)
        {
            return c.Params.Input[input].Sources.OfType<T>().Single();
        }

        public static void Select(GH_Component c, int input, int item)
        {
            var list = Source<GH_ValueList>(c, input);
            for (int k = 0; k < list.ListItems.Count; k++) list.ListItems[k].Selected = k == item;
        }

        /// <summary>Presses and releases a button row with the left mouse button: 0 the main button, i the option i - 1.</summary>
        public static void Press(GH_Component c, int row = 0)
        {
            var a = (AttributesWithButtons)c.Attributes;
            var e = new GH_CanvasMouseEvent(new PointF(a.Bounds.X + 5, a.Bounds.Bottom - (a.nbOptions() + 1 - row) * a.btnH + 5), MouseButtons.Left);
            a.RespondToMouseDown(new GH_Canvas(), e);
            a.RespondToMouseUp(new GH_Canvas(), e);
        }

        /// <summary>An n by n grid of unit quads in the XY plane at height z, facing +Z.</summary>
        public static Mesh Grid(int n, double x0, double y0, double z)
        {
            var m = new Mesh();
            for (int j = 0; j <= n; j++)
                for (int i = 0; i <= n; i++)
                    m.Vertices.Add(x0 + i, y0 + j, z);
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                    m.Faces.AddFace(j * (n + 1) + i, j * (n + 1) + i + 1, (j + 1) * (n + 1) + i + 1, (j + 1) * (n + 1) + i);
            m.Normals.ComputeNormals();
            return m;
        }

        /// <summary>A closed box with its faces looking out.</summary>
        public static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var m = new Mesh();
            foreach (var p in new BoundingBox(x0, y0, z0, x1, y1, z1).GetCorners()) m.Vertices.Add(p);
            m.Faces.AddFace(0, 3, 2, 1);
            m.Faces.AddFace(4, 5, 6, 7);
            m.Faces.AddFace(0, 1, 5, 4);
            m.Faces.AddFace(1, 2, 6, 5);
            m.Faces.AddFace(2, 3, 7, 6);
            m.Faces.AddFace(3, 0, 4, 7);
            m.Normals.ComputeNormals();
            return m;
        }
    }
}
