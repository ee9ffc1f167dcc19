/*
 * Grasshopper component that gathers two flags and three integers into a cfd_Component_Params
 * object, the kind of object cfdComponent reads on its third input. As in the other components, a
 * flag set in Read makes AddedToDocument skip the controlMaker calls. SolveInstance fills the
 * object's fields straight from the inputs, in the order they are registered, and outputs it as
 * one generic item.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;

namespace torneRio
{
  public class cfdComponentParams : GH_Component
  {
    private bool bserialized;

    public cfdComponentParams()
      : base("Cfd Component Params", "Cfd_CP", "Component refinement params", "pelreRia", "Meshing")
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

      controlMaker c = new controlMaker(this);
      // The control indices follow the input order registered below: two booleans for Surface Mesh
      // and Compute Data, then three sliders for Layers, Refine min and Refine max.
      c.AddBoolean(document, 0, false);
      c.AddBoolean(document, 1, true);
      c.AddIntSlider(document, 2, 0, 6, 3);
      c.AddIntSlider(document, 3, 0, 6, 4);
      c.AddIntSlider(document, 4, 0, 6, 5);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddBooleanParameter("Surface Mesh", "Sm", "Yes for single sided meshes", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Compute Data", "CD", "Compute results over this mesh object", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Layers", "Ly", "Mesh layers", GH_ParamAccess.item, 3);
      pManager.AddIntegerParameter("Refine min", "rMin", "Refinement min", GH_ParamAccess.item, 2);
      pManager.AddIntegerParameter("Refine max", "rMax", "Refinement max", GH_ParamAccess.item, 3);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Cfd Component Params", "Cfd_CMP", "Component cfd mesh params", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
			// A fresh object is made on each solve and its constructor defaults are replaced field
			// by field; if any input fails, the method returns before any output is set.
			cfd_Component_Params cparm = new cfd_Component_Params();
			int input_index = 0;

			// Each ref target is a public field of cparm, so every successful GetData writes
			// directly into the object that is output.
			if (false == DA.GetData(input_index++, ref cparm.bSurfaceMesh))
        return;

      if (false == DA.GetData(input_index++, ref cparm.bComputeCp))
        return;

      if (false == DA.GetData(input_index++, ref cparm.nbLayers))
        return;

      if (false == DA.GetData(input_index++, ref cparm.minRefine))
        return;

      if (false == DA.GetData(input_index++, ref cparm.maxRefine))
        return;

      DA.SetData(0, cparm);
    }

    protected override System.Drawing.Bitmap Icon
    {
      get { return Resource1.f_comp_params; }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("f525deab-8121-4df1-8436-6a158a531b5a"); }
    }
  }
}
