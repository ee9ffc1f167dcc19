/*
 * Grasshopper component that packages a mesh quality string and a compute-data flag into a
 * cfd_Component_Params object on its single output. When first placed on a canvas, it builds its
 * own input controls through controlMaker: a drop-down of three quality values wired to input 0,
 * and a boolean toggle set to false wired to input 1. Components restored from a saved file skip
 * this, because Read runs first.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using System.Drawing;

namespace torneRio
{
    public class cfdBlockParams : GH_Component
    {
		/// <summary>
		/// True once Read has loaded this component from a file, so AddedToDocument does not add a
		/// second set of controls.
		/// </summary>
		bool bserialized;

		public cfdBlockParams()
          : base("Solid-Params", "Sp", "Component refinement params for solids", "pelreRia", "Meshing")
        {
			bserialized = false;
        }
		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			bserialized = true;
			return base.Read(reader);
		}
		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);
			if (bserialized)
				return;
			var maker = new controlMaker(this);
			var sl = new List<String>();
			var vl = new List<String>();
			// Each expression is quoted so the list yields text for the Quality text input; the
			// first item, Coarse, is selected by default.
			sl.Add("Coarse"); vl.Add("\"coarse\"");
			sl.Add("Fine"); vl.Add("\"fine\"");
			sl.Add("Super-fine"); vl.Add("\"super-fine\"");
			maker.AddValueList(document, 0, GH_ValueListMode.DropDown, sl, vl, 0);
			maker.AddBoolean(document, 1, false);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
			pManager.AddTextParameter( "Quality", "Q", "Mesh quality", GH_ParamAccess.item);
			pManager.AddBooleanParameter("Compute Data", "CD", "Compute results over this mesh object", GH_ParamAccess.item);
		}

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
			pManager.AddGenericParameter("Cfd Component Params", "Cfd_CMP", "Component Cfd mesh params", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int input_index = 0;
			String quality = string.Empty;
			// A missing value on either input ends the solve without setting the output.
			if (!DA.GetData( input_index++, ref quality))
				return;
			Boolean cd = false;
			if (!DA.GetData(input_index++, ref cd))
				return;
			cfd_Component_Params cfdparams = new cfd_Component_Params();
			cfdparams.SetParams(quality,false,cd);
			DA.SetData(0, cfdparams);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.cfd_component_block;
            }
        }
        public override Guid ComponentGuid
        {
			get { return new Guid("7e002e74-608f-4623-a6f0-e99fc0ab73d7"); }
        }
    }
}
