/*
 * Extends a Grasshopper component's box with a strip of clickable capsules below its normal
 * content: one main button labelled btnText and one capsule per string given to AddOptions. A left
 * press inside a capsule records which one was hit in bButtonClicked or optionClicked, then asks
 * the owner to solve again, so the owner can read Execute and OptionClick during that solution.
 * Moving off the capsule or releasing over it clears the flag again. Layout, ButtonBounds and
 * OptionBounds must agree on the same stacking of btnH-high rows, counted up from the bottom of
 * the grown bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace torneRio
{
    public class AttributesWithButtons : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        /// <summary>
        /// Set by a left press on the main button or by ForceUpdate with a negative option, and
        /// cleared by mouse-up over the button, by moving the mouse off it, or by ClearUpdate.
        /// </summary>
        private bool bButtonClicked;
		/// <summary>
		/// Index of the pressed option capsule, or -1 when none is pressed; the same events that
		/// set and clear bButtonClicked set and clear it.
		/// </summary>
		private int optionClicked;
        public String btnText;
        public int btnH;
        private List<String> optionButtons;
        attribType mtype;
        public attribType GetAttribType() { return mtype; }
        public AttributesWithButtons(IGH_Component component,attribType t) : base(component)
        {
            bButtonClicked = false;
			optionClicked = -1;
            this.btnText = "Update";
            this.btnH = 20;
			optionButtons = new List<String>();
            mtype = t;
        }
		public void ClearUpdate()
		{
			bButtonClicked = false;
			optionClicked = -1;
		}
		/// <summary>
		/// A negative option acts like pressing the main button and any other value like pressing
		/// that option; either way the owner is expired so it solves again with the flag set.
		/// </summary>
		public void ForceUpdate(int option)
		{
			if( option<0)
				bButtonClicked = true;
			else
				optionClicked = option;
			UpdateComponent();
		}
		/// <summary>
		/// Keeps the given list object itself, so later edits to it change what Render and the hit
		/// tests see; the box height follows on the next Layout.
		/// </summary>
		public void AddOptions(List<String> options)
		{
			optionButtons = options;
		}
		public int nbOptions() { return optionButtons.Count; }
		public int OptionClick() { return optionClicked; }
        public Boolean Execute() { return bButtonClicked; }
        protected override void Layout()
        {
            base.Layout();
            int no = optionButtons.Count;
            // Grows the box by one btnH row for the main button plus one row per option; for
            // example, two options with btnH 20 add 60 units below the base layout.
            this.Bounds = new RectangleF(this.Bounds.Location, new SizeF(Bounds.Width, Bounds.Height + (no+1) * btnH)); 
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;
            RectangleF buttonbounds = ButtonBounds();
            GH_Palette pal = GH_Palette.Normal;
            if( bButtonClicked)
                pal = GH_Palette.Blue;
            GH_Capsule cb = GH_Capsule.CreateTextCapsule(buttonbounds, buttonbounds, pal, btnText, 
                GH_FontServer.Standard, 3, bButtonClicked ? 3 : 0);
            cb.Render(graphics,false,false,false);
            cb.Dispose();
			// Option Buttons
			int no = optionButtons.Count;
			for (int i = 0; i < no; i++)
			{
				RectangleF optionbounds = OptionBounds(i);
				Boolean opt = OptionClick() == i;
				pal = GH_Palette.Normal;
				if (opt)
					pal = GH_Palette.Blue;
				cb = GH_Capsule.CreateTextCapsule(optionbounds, optionbounds, pal, optionButtons[i],
					GH_FontServer.Standard, 3, opt ? 3 : 0);
				cb.Render(graphics, false, false, false);
				cb.Dispose();
			}
        }
		private void UpdateComponent()
        {
            // Passing true asks Grasshopper to recompute the owner as well as marking it expired.
            this.Owner.ExpireSolution(true);
        }
        private RectangleF ButtonBounds()
        {
			int no = nbOptions();
            PointF loc = this.Bounds.Location;
			// The main button sits at the top of the added rows: with a base height of 60, two
			// options and btnH 20, Bounds.Height is 120 and the button starts 120 - 60 = 60 below
			// the top.
			loc.Y = loc.Y + Bounds.Height - (no + 1) * btnH;
			return new RectangleF(loc, new SizeF(Bounds.Width, btnH));
        }
		private RectangleF OptionBounds(int option)
		{
			int no = nbOptions();
			PointF loc = this.Bounds.Location;
			// Option i sits i+1 rows below the main button, so in that example option 0 starts at
			// 80 and option 1 at 100, ending at the bottom edge.
			loc.Y = loc.Y + Bounds.Height - (no + 1) * btnH + (option + 1) * btnH;
			return new RectangleF(loc, new SizeF(Bounds.Width, btnH));
		}

		/// <summary>
		/// Returning true while the mouse is over any capsule makes the canvas redraw for events
		/// there, so press and release states repaint.
		/// </summary>
		public override bool InvalidateCanvas(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (ButtonBounds().Contains(e.CanvasLocation))
            {
                return true;
            }
            for(int i=0;i<nbOptions();i++)
			{
				if(OptionBounds(i).Contains(e.CanvasLocation))
				{
					return true;
				}
			}
            return base.InvalidateCanvas(canvas, e);
        }
		public override GH_ObjectResponse RespondToMouseDown(
			GH_Canvas sender, 
			GH_CanvasMouseEvent e)
		{
			var leftButton = e.Button == MouseButtons.Left;
			// Only left presses count; the main button is tested first, and the first matching
			// capsule returns Handled instead of passing the event to the base attributes.
			if (ButtonBounds().Contains(e.CanvasLocation) & leftButton)
			{
				bButtonClicked = true;
				this.UpdateComponent();
				sender.Invalidate();
				return GH_ObjectResponse.Handled;
			}
			for (int i = 0;i<nbOptions();i++ )
			{
				if (OptionBounds(i).Contains(e.CanvasLocation) & leftButton)
				{
					optionClicked = i;
					this.UpdateComponent();
					sender.Invalidate();
					return GH_ObjectResponse.Handled;
				}
			}
			return base.RespondToMouseDown(sender, e);
		}

		public override GH_ObjectResponse RespondToMouseMove(
			GH_Canvas sender,
			GH_CanvasMouseEvent e)
		{
			RectangleF b = ButtonBounds();
			// Dragging off a pressed capsule removes its highlight; the solution already requested
			// by the press still runs.
			if (bButtonClicked && !b.Contains(e.CanvasLocation))
			{
				this.bButtonClicked = false;
				sender.Invalidate();
			}
			if (optionClicked >= 0)
			{
				RectangleF optionbounds = OptionBounds(optionClicked);
				if (!optionbounds.Contains(e.CanvasLocation))
				{
					optionClicked = -1;
					sender.Invalidate();
				}
			}
			return base.RespondToMouseMove(sender, e);

        }
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            bool leftButton = e.Button == MouseButtons.Left;
            if (ButtonBounds().Contains(e.CanvasLocation) & leftButton)
            {
                if (bButtonClicked)
                {
                    bButtonClicked = false;
                    sender.Invalidate();
                    return GH_ObjectResponse.Handled;
                }
            }
			// A release over the pressed option clears it; a release elsewhere falls through to
			// the base handler, leaving the flag for RespondToMouseMove to clear.
			if (optionClicked>=0 & leftButton)
			{
				if(OptionBounds(optionClicked).Contains(e.CanvasLocation))
				{
					optionClicked = -1;
					sender.Invalidate();
					return GH_ObjectResponse.Handled;
				}
			}
            
            return base.RespondToMouseUp(sender, e);
        }
    }
}
