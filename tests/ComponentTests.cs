/*
 * Drops each parameter component with its source controls and checks what it puts out after those
 * controls change. It covers the quality presets and flags of the block and membrane components,
 * the user strings cfdComponent stamps on its meshes, and the wind speed converter's result.
 */
using System.Linq;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using torneRio.Example;
using Xunit;

namespace torneRio.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Recomputes at once; output 0 must hold exactly one item, or Single throws.
        /// </summary>
        static cfd_Component_Params Solve(Grasshopper.Kernel.GH_Component c)
        {
            c.ExpireSolution(true);
            return (cfd_Component_Params)Canvas.Out(c, 0).Single();
        }

        /// <summary>
        /// Each row gives membrane or block, the preset index, the layer count, and the minimum and
        /// maximum refinement. For example, Super-fine on a block gives 3 layers and refinement 4
        /// to 8.
        /// </summary>
        [Theory]
        [InlineData(false, 0, 3, 1, 3)]
        [InlineData(false, 1, 3, 3, 6)]
        [InlineData(false, 2, 3, 4, 8)]
        [InlineData(true, 1, 0, 1, 6)]
        public void QualityPresetsFromTheDroppedControls(bool membrane, int item, int layers, int min, int max)
        {
            var c = Canvas.Drop(membrane ? (Grasshopper.Kernel.GH_Component)new cfdMembraneParams() : new cfdBlockParams());
            Assert.Equal(new[] { "Coarse", "Fine", "Super-fine" }, Canvas.Source<GH_ValueList>(c, 0).ListItems.Select(i => i.Name));
            Assert.Equal(membrane, Canvas.Source<GH_BooleanToggle>(c, 1).Value);
            Canvas.Select(c, 0, item);
            var p = Solve(c);
            Assert.Equal((membrane, membrane, layers, min, max), (p.bSurfaceMesh, p.bComputeCp, p.nbLayers, p.minRefine, p.maxRefine));
        }

        [Fact]
        public void UnknownQualityKeepsTheSetValues()
        {
            var c = Canvas.Drop(new cfdMembraneParams());
            // The first item now yields Fine with a capital letter, which the test expects to
            // match no preset. The membrane values of 3 layers and refinement 3 to 4 are therefore
            // kept.
            Canvas.Source<GH_ValueList>(c, 0).ListItems[0].Expression = "\"Fine\"";
            var p = Solve(c);
            Assert.Equal((true, 3, 3, 4), (p.bSurfaceMesh, p.nbLayers, p.minRefine, p.maxRefine));
        }

        [Fact]
        public void ComponentParamsFromTogglesAndSliders()
        {
            var c = Canvas.Drop(new cfdComponentParams());
            Canvas.Source<GH_NumberSlider>(c, 4).SetSliderValue(6);
            var p = Solve(c);
            Assert.Equal((false, true, 3, 4, 6), (p.bSurfaceMesh, p.bComputeCp, p.nbLayers, p.minRefine, p.maxRefine));
        }

        [Fact]
        public void CfdComponentStampsNamesAndParams()
        {
            var c = Canvas.Drop(new cfdComponent());
            Canvas.Source<GH_Panel>(c, 0).UserText = "tower";
            c.Params.Input[1].SetPersistentData(Canvas.Box(0, 0, 0, 1, 1, 1), null, Canvas.Grid(1, 0, 0, 2));
            var prm = new cfd_Component_Params();
            prm.SetParams("fine", true, true);
            c.Params.Input[2].SetPersistentData(prm);
            c.ExpireSolution(true);

            var meshes = Canvas.Out(c, 0).Cast<Mesh>().ToList();
            // The null input mesh keeps its place in the output. The third mesh has no name of its
            // own, so it is named obj_3 from its 1-based position. The tower's strings 0, 1 and 6
            // match the membrane Fine row above.
            Assert.Null(meshes[1]);
            Assert.Equal(new[] { "tower", "True", "True", "0", "1", "6" },
                new[] { "cfd_name", "cfd_single_side", "cfd_probe", "cfd_layers", "cfd_min_refine", "cfd_max_refine" }.Select(meshes[0].GetUserString));
            Assert.Equal("obj_3", meshes[2].GetUserString("cfd_name"));
        }

        /// <summary>
        /// Each unit index converts 36: unchanged, 36/3600, 36/3.6, 36 × 1609.344 and 36 × 0.44704.
        /// Results are compared to 6 decimal places.
        /// </summary>
        [Theory]
        [InlineData(0, 36.0)]
        [InlineData(1, 0.01)]
        [InlineData(2, 10.0)]
        [InlineData(3, 57936.384)]
        [InlineData(4, 16.09344)]
        public void WindSpeedConverterGivesMetersPerSecond(int unit, double expected)
        {
            var c = Canvas.Drop(new WindSpeed());
            Canvas.Select(c, 0, unit);
            c.Params.Input[1].SetPersistentData(36.0);
            c.ExpireSolution(true);
            Assert.Equal(expected, (double)Canvas.Out(c, 0).Single(), 6);
        }
    }
}
