using Grasshopper.Kernel;
using Xunit;
namespace torneRio.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void WindSpeed()
        {
            var doc = new GH_Document();
            var c = new WindSpeed();
            doc.AddObject(c, false, int.MaxValue);
            c.Params.Input[1].SetPersistentData(36.0);
            ((Grasshopper.Kernel.Special.GH_ValueList)c.Params.Input[0].Sources[0]).ListItems[0].Selected = false;
            ((Grasshopper.Kernel.Special.GH_ValueList)c.Params.Input[0].Sources[0]).ListItems[2].Selected = true;
            c.ExpireSolution(true);
            Assert.Equal(10.0, (double)c.Params.Output[0].VolatileData[0], 6);
            var m = new Rhino.Geometry.Mesh();
            m.Vertices.Add(0,0,0);
            Assert.Equal(1, m.Vertices.Count);
        }
    }
}
