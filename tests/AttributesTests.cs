/*
 * Checks the button rows that AttributesWithButtons adds below an OutSTL component: how far they
 * grow the layout, which row a left click hits, and how Execute and OptionClick report the pressed
 * state as the mouse moves and is released.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Xunit;

namespace torneRio.Tests
{
    public class AttributesTests
    {
        [Fact]
        public void ButtonRowsLayoutHitsAndPressState()
        {
            var owner = new OutSTL();
            var plain = new GH_ComponentAttributes(owner);
            plain.PerformLayout();
            var a = new AttributesWithButtons(owner, attribType.a_Model);
            a.AddOptions(new List<string> { "Run", "Open" });
            a.PerformLayout();
            Assert.Equal(plain.Bounds.Height + 60, a.Bounds.Height);

            var canvas = new GH_Canvas();
            // Events sit at x 5, with y measured from the bottom of the plain layout: y 5 falls in
            // the first added row and y 45 in a lower one.
            GH_CanvasMouseEvent At(float y, MouseButtons b = MouseButtons.Left) => new GH_CanvasMouseEvent(new PointF(5, plain.Bounds.Bottom + y), b);
            Assert.Equal(GH_ObjectResponse.Ignore, a.RespondToMouseDown(canvas, At(5, MouseButtons.Right)));
            Assert.False(a.Execute());

            // A press on an option row is expected to set OptionClick to that option's index, 1
            // here, while Execute stays false.
            Assert.Equal(GH_ObjectResponse.Handled, a.RespondToMouseDown(canvas, At(45)));
            Assert.Equal((false, 1), (a.Execute(), a.OptionClick()));
            // Moving into the first row is expected to clear the option press, so OptionClick
            // returns -1.
            a.RespondToMouseMove(canvas, At(5));
            Assert.Equal(-1, a.OptionClick());

            a.RespondToMouseDown(canvas, At(5));
            Assert.Equal((true, -1), (a.Execute(), a.OptionClick()));
            Assert.Equal(GH_ObjectResponse.Handled, a.RespondToMouseUp(canvas, At(5)));
            Assert.False(a.Execute());
        }
    }
}
