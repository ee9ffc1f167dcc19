/*
 * Grasshopper component that builds cfd_Component_Params for single-sided walls and membranes from
 * a quality word and a compute flag. On placement, AddedToDocument attaches a quality drop-down
 * and a boolean through controlMaker, unless Read has already set the flag. SolveInstance reads
 * both inputs and lets SetParams turn the quality word into layer and refinement counts, always
 * with the surface-mesh flag on.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace torneRio
{
  /// <summary>
  /// Gh component to define the cfd mesh params for single sided walls-membranes
  /// </summary>
  public class cfdMembraneParams : GH_Component
  {
    private bool bserialized;

    public cfdMembraneParams()
    : base("Membrane-Params", "MemParams", "Component refinement params for single sided walls-membranes",
    "pelreRia", "Meshing")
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

      // l1 holds the labels shown in the drop-down, and l2 holds the same words, lower-case and
      // quoted, matching the spellings SetParams switches on.
      List<string> l1 = new List<string>();
      List<string> l2 = new List<string>();

      l1.Add("Coarse");
      l1.Add("Fine");
      l1.Add("Super-fine");

      l2.Add("\"coarse\"");
      l2.Add("\"fine\"");
      l2.Add("\"super-fine\"");

      // Index 0 is the Quality input and index 1 the Compute Data input, in the order
      // RegisterInputParams declares them.
      c.AddValueList(document, 0, GH_ValueListMode.DropDown, l1, l2, 0);
      c.AddBoolean(document, 1, true);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Quality", "Q", "Mesh quality", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Compute Data", "CD", "Compute results over this mesh object", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Cfd Component Params", "Cfd_CMP", "Component Cfd mesh params", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      int input_index = 0;
      string quality = string.Empty;
      if (false == DA.GetData(input_index++, ref quality))
        return;

      bool bprobe = false;
      if (false == DA.GetData(input_index++, ref bprobe)) 
        return;

      cfd_Component_Params p = new cfd_Component_Params();
      // Passing true for bsurface selects the single-sided values in SetParams; for example,
      // "fine" gives 0 layers, minRefine 1 and maxRefine 6. A quality string that is not
      // recognised keeps the constructor's refinement values.
      p.SetParams(quality, true, bprobe);
      DA.SetData(0, p);
    }

    protected override System.Drawing.Bitmap Icon
    {
      get { return Resource1.cfd_component_membrane; }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("584c78c7-d0f2-405c-9938-2d4b5efdf0f9"); }
    }
  }
}
