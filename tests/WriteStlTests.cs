using System.Globalization;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace torneRio.Tests
{
    public class WriteStlTests
    {
        /// <summary>The vertices of an ASCII STL file.</summary>
        public static Point3d[] Vertices(string file)
        {
            return File.ReadLines(file).Where(l => l.StartsWith("vertex"))
                .Select(l => l.Split(' ').Skip(1).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new Point3d(v[0], v[1], v[2])).ToArray();
        }

        [Fact]
        public void WriteButtonWritesEachMeshInTheSolverFrame()
        {
            RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Millimeters;
            try
            {
                var model = new CFD_Model();
                model.wt.mProfile.angle_degrees = 90;
                model.i_meshes.Add(Host.Box(0, 0, 0, 2, 1, 1));
                model.DefineRotationCenter();
                var dir = Host.TempDir();
                var c = Host.Drop(new OutSTL());
                c.Params.Input[0].SetPersistentData(dir);
                c.Params.Input[1].SetPersistentData(Host.Box(0, 0, 0, 2, 1, 1), Host.Grid(1, 0, 0, 1));
                c.Params.Input[2].SetPersistentData(model);
                c.ExpireSolution(true);
                Assert.Empty(Directory.GetFiles(dir));

                Host.Press(c);
                Assert.Equal(new[] { "stl_obj_1.stl", "stl_obj_2.stl" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
                var box = new BoundingBox(Vertices(Path.Combine(dir, "stl_obj_1.stl")));
                Assert.Equal(12 * 3, Vertices(Path.Combine(dir, "stl_obj_1.stl")).Length);
                Assert.True(box.Min.DistanceTo(new Point3d(0.0005, -0.0005, 0)) < 1e-9, box.Min.ToString());
                Assert.True(box.Max.DistanceTo(new Point3d(0.0015, 0.0015, 0.001)) < 1e-9, box.Max.ToString());

                var missing = Host.Drop(new OutSTL());
                missing.Params.Input[1].SetPersistentData(Host.Grid(1, 0, 0, 1));
                missing.Params.Input[2].SetPersistentData(model);
                Host.Press(missing);
                Assert.Equal(2, Directory.GetFiles(dir).Length);
            }
            finally
            {
                RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Meters;
            }
        }
    }
}
