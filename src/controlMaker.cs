/*
 * Creates Grasshopper canvas objects (panels, value lists, sliders, toggles, buttons, gradients)
 * beside the component passed to the constructor and connects most of them to it. Most Add methods
 * create the object, call CreateAttributes so it has attributes to position, set the pivot and its
 * settings, add it to the document, then connect it. Input helpers place the object left of the
 * owner with GetPivot and make it a source of the chosen input. The gradient and out_ helpers
 * place it right of the owner with GetOutPivot. The preset lists for pressure, load case, load and
 * terrain types all go through AddValueList.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel.Special;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.GUI.Gradient;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Rhino;

namespace torneRio
{
	public class controlMaker
	{
		/// <summary>
		/// The component every control is positioned against; GetPivot and GetOutPivot read its
		/// bounds and parameter pivots.
		/// </summary>
		private GH_Component mOwner;
		public controlMaker(GH_Component owner)
		{
			mOwner = owner;
		}
		/// <summary>
		/// Takes the document from caller and does nothing when caller is not in one; the control
		/// is placed beside mOwner's first output and left unconnected.
		/// </summary>
		public void AddGradientPanel(GH_Component caller, List<double> gparams, List<Color> colors)
		{
			GH_Document ghDocument = caller.OnPingDocument();
			if (ghDocument == null)
			{
				return;
			}
			GH_GradientControl ghGradientControl = new GH_GradientControl();
			ghGradientControl.CreateAttributes();
			ghGradientControl.Attributes.Pivot = GetOutPivot(ghDocument, caller.Attributes, 0);
			ghGradientControl.Gradient = new GH_Gradient(gparams, colors);
			// int.MaxValue is passed as the insertion index for every object added here.
			ghDocument.AddObject(ghGradientControl, false, int.MaxValue);
		}
		/// <summary>
		/// Like AddGradientPanel, but takes the document and the output index directly.
		/// </summary>
		public void out_AddGradientPanel(GH_Document document, int param, List<double> gparams, List<Color> colors)
		{
			GH_GradientControl ghGradientControl = new GH_GradientControl();
			ghGradientControl.CreateAttributes();
			ghGradientControl.Attributes.Pivot = GetOutPivot(document, ghGradientControl.Attributes , param);
			ghGradientControl.Gradient = new GH_Gradient(gparams, colors);
			document.AddObject(ghGradientControl, false, int.MaxValue);
		}

		private PointF GetPivot(GH_Document document, IGH_Attributes other, int param)
		{
			float width = 130;
			RectangleF bounds = this.mOwner.Attributes.Bounds;
			RectangleF rectangle = other.Bounds;
			PointF pivot = mOwner.Params.Input[param].Attributes.Pivot;
			// x is the owner's pivot X minus half its width, a 130-unit gap and the new object's
			// width: owner pivot X 500, owner width 100 and object width 120 give 500 - 50 - 130 -
			// 120 = 200.
			float x = this.mOwner.Attributes.Pivot.X - bounds.Width * 0.5f - width - rectangle.Width;
			// y adds the input's pivot Y to the owner's pivot Y, then subtracts half the object's
			// height; owner pivot Y 300, input pivot Y 310 and object height 20 give 600.
			float y = mOwner.Attributes.Pivot.Y + pivot.Y - rectangle.Height * 0.5f;
			return new PointF(x, y);
		}
		private PointF GetOutPivot(GH_Document document, IGH_Attributes other, int param)
		{
			float width = 50;
			RectangleF bounds = this.mOwner.Attributes.Bounds;
			PointF pivot = mOwner.Params.Output[param].Attributes.Pivot;
			// Output-side objects get a fixed 50-unit gap past half the owner's width, and y is
			// the output pivot's Y unchanged.
			float x = this.mOwner.Attributes.Pivot.X + bounds.Width * 0.5f + width;
			float y = pivot.Y;
			return new PointF(x, y);
		}
		public void out_AddPanel(GH_Document document, int param, string value)
		{
			GH_Panel panel = new GH_Panel();
			panel.Name = mOwner.Params.Input[param].Name;
			panel.CreateAttributes();
			panel.Attributes.Pivot = GetOutPivot(document, panel.Attributes , param);
			panel.UserText = value;
			document.AddObject(panel, false, int.MaxValue);
			// The panel takes the owner's output as its source, so data flows from the owner into
			// the panel, the reverse of AddPanel.
			panel.AddSource(mOwner.Params.Output[param]);
		}
		public void AddPanel(GH_Document document, int param, string value)
		{
			GH_Panel panel = new GH_Panel();
			panel.Name = mOwner.Params.Input[param].Name;
			panel.CreateAttributes();
			panel.Attributes.Pivot = GetPivot(document, panel.Attributes , param);
			panel.UserText = value;
			document.AddObject(panel, false, int.MaxValue);
			// The owner's input takes the panel as its source, so the panel's text feeds that
			// input.
			mOwner.Params.Input[param].AddSource(panel);
		}
		public void AddValueList(GH_Document document, int param, GH_ValueListMode mode, List<String> names, List<String> values, int def)
		{
			var availableParam = new GH_ValueList();
			availableParam.Name = mOwner.Params.Input[param].Name;
			availableParam.CreateAttributes();
			availableParam.Attributes.Pivot = GetPivot(document, availableParam.Attributes , param);
			availableParam.ListMode = mode;
			availableParam.ListItems.Clear();
			// names drives the loop and values is read at the same index, so values needs at least
			// as many entries; only the item at index def is selected, and a def outside the list
			// selects none.
			for (int i = 0; i < names.Count; i++)
			{
				GH_ValueListItem item = new GH_ValueListItem();
				item.Name = names[i];
				item.Expression = values[i];
				item.Selected = (i == def);
				availableParam.ListItems.Add(item);
			}
			document.AddObject(availableParam, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(availableParam);
		}
		public void AddLayerList(GH_Document document,int param,GH_ValueListMode mode,int sel = -1)
		{
			var availableParam = new GH_ValueList();
			availableParam.Name = mOwner.Params.Input[param].Name;
			availableParam.CreateAttributes();
			availableParam.Attributes.Pivot = GetPivot(document, availableParam.Attributes , param);
			availableParam.ListMode = mode;
			availableParam.ListItems.Clear();
			List<String> layerNames = new List<string>();
			// Items come from the layers of the Rhino document active at call time, each
			// expression being the layer name in quotes; the default sel of -1 leaves every item
			// unselected.
			int no = RhinoDoc.ActiveDoc.Layers.Count;
			for (int i = 0; i < no; i++)
			{
				layerNames.Add(RhinoDoc.ActiveDoc.Layers[i].Name);
			}
			for (int i = 0; i < layerNames.Count; i++)
			{
				GH_ValueListItem item = new GH_ValueListItem();
				item.Name = layerNames[i];
				item.Expression = "\""+layerNames[i]+"\"";
				item.Selected = (i == sel);
				availableParam.ListItems.Add(item);
			}
			document.AddObject(availableParam, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(availableParam);
		}
		public void AddPressureType(GH_Document document, int param, int def)
		{
			List<String> sl = new List<string>();
			List<String> vl = new List<string>();
			sl.Add("Gravity") ; vl.Add("0");
			sl.Add("Pressure") ; vl.Add("1");
			// In the numeric presets, each expression is the item's position as a string, so def
			// picks the item by the same index.
			AddValueList(document,param,GH_ValueListMode.DropDown,sl,vl,def);
		}
		public void AddLoadcaseType(GH_Document document, int param, int def)
		{
			List<String> sl = new List<string>();
			List<String> vl = new List<string>();
			sl.Add("Non-Linear"); vl.Add("0");
			sl.Add("Linear"); vl.Add("1");
			sl.Add("Buckling"); vl.Add("2");
			AddValueList(document, param, GH_ValueListMode.DropDown, sl, vl, def);
		}
		public void AddLoadType(GH_Document document, int param, int def)
		{
			List<String> sl = new List<string>();
			List<String> vl = new List<string>();
			sl.Add("Self Weight"); vl.Add("0");
			sl.Add("Structural"); vl.Add("1");
			sl.Add("Non-Structural"); vl.Add("2");
			sl.Add("P-Factor"); vl.Add("3");
			sl.Add("Wind"); vl.Add("4");
			sl.Add("Snow"); vl.Add("5");
			sl.Add("Other"); vl.Add("6");

			AddValueList(document, param, GH_ValueListMode.DropDown, sl, vl, def);
		}
		public void AddTerrainType(GH_Document document, int param, int def)
		{
			List<String> sl = new List<string>();
			List<String> vl = new List<string>();
			// Unlike the other presets, terrain items evaluate to quoted text rather than numbers.
			sl.Add("Sea Costal Area"); vl.Add("\"I\"");
			sl.Add("Lakes-Area without obstacles"); vl.Add("\"II\"");
			sl.Add("Low vegetation"); vl.Add("\"III\"");
			sl.Add("Regular vegetation-isolated obstacles"); vl.Add("\"IV\"");
			sl.Add("Covered at least 15% of buildings"); vl.Add("\"V\"");
			AddValueList(document, param, GH_ValueListMode.DropDown, sl, vl, def);
		}
		public void AddSlider(GH_Document document, int param, double min, double max, int precision, double value)
		{
			var ghNumberSlider = new GH_NumberSlider();
			ghNumberSlider.Name = mOwner.Params.Input[param].Name;
			ghNumberSlider.NickName = ghNumberSlider.Name;
			ghNumberSlider.CreateAttributes();
			ghNumberSlider.Attributes.Pivot = GetPivot(document, ghNumberSlider.Attributes, param);
			// The bounds and value are converted to decimal for the slider, and precision sets its
			// decimal places.
			ghNumberSlider.Slider.Maximum = (decimal)max;
			ghNumberSlider.Slider.Minimum = (decimal)min;
			ghNumberSlider.Slider.DecimalPlaces = precision;
			ghNumberSlider.SetSliderValue((decimal)value);
			document.AddObject(ghNumberSlider, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(ghNumberSlider);
		}
		public void AddIntSlider(GH_Document document, int param, int min, int max, int value)
		{
			var ghNumberSlider = new GH_NumberSlider();
			// Integer accuracy is set first, before the limits and value, and decimal places are
			// forced to 0.
			ghNumberSlider.Slider.Type = GH_SliderAccuracy.Integer;
			ghNumberSlider.Name = mOwner.Params.Input[param].Name;
			ghNumberSlider.NickName = ghNumberSlider.Name;
			ghNumberSlider.CreateAttributes();
			ghNumberSlider.Attributes.Pivot = GetPivot(document, ghNumberSlider.Attributes, param);
			ghNumberSlider.Slider.Maximum = (decimal)max;
			ghNumberSlider.Slider.Minimum = (decimal)min;
			ghNumberSlider.Slider.DecimalPlaces = 0;
			ghNumberSlider.SetSliderValue((decimal)value);
			document.AddObject(ghNumberSlider, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(ghNumberSlider);
		}
		public void AddBoolean(GH_Document document, int param, bool value)
		{
			var ghBool = new GH_BooleanToggle();
			ghBool.Name = mOwner.Params.Input[param].Name;
			ghBool.NickName = ghBool.Name;
			ghBool.CreateAttributes();
			ghBool.Attributes.Pivot = GetPivot(document, ghBool.Attributes, param);
			ghBool.Value = value;
			document.AddObject(ghBool, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(ghBool);
		}
		public void AddButton(GH_Document document, int param)
		{
			var ghButton = new GH_ButtonObject();
			ghButton.CreateAttributes();
			ghButton.Attributes.Pivot = GetPivot(document, ghButton.Attributes, param);
			ghButton.Name = mOwner.Params.Input[param].Name;
			ghButton.NickName = mOwner.Params.Input[param].Name;
			document.AddObject(ghButton, false, int.MaxValue);
			mOwner.Params.Input[param].AddSource(ghButton);
		}
	}

}
