/*
 * Grasshopper component that tags each incoming mesh with CFD settings stored as Rhino user
 * strings and sends the meshes to its single output. The constructor clears a flag, Read sets it,
 * and AddedToDocument checks it, so the controlMaker call is skipped once Read has run.
 * SolveInstance reads names, meshes and one cfd_Component_Params object in input order.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace torneRio
{
  public class cfdComponent : GH_Component
  {
    private bool bserialized;

    public cfdComponent() : base("Cfd Component", "cfd_C", "Define a cfd Component", "pelreRia", "Model")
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
      c.AddPanel(document, 0, "");
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Name", "N", "Component name", GH_ParamAccess.list);
      pManager.AddMeshParameter("Mesh", "M", "Mesh object for cfd computation", GH_ParamAccess.list);
      pManager.AddGenericParameter("Cfd Component Params", "Cfd_CMP", "Component Cfd mesh params", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Cfd Component", "Cfd_C", "Component mesh for Cfd computation", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      int input_index = 0;
      List<string> names = new List<string>();
      // Each getter returns early on failure, so a missing input leaves the output unset for this
      // solve.
      if (false == DA.GetDataList(input_index++, names))
        return;

      List<Mesh> meshes = new List<Mesh>();
      if (false == DA.GetDataList(input_index++, meshes))
        return;

      cfd_Component_Params cparm = new cfd_Component_Params();
      if (false == DA.GetData(input_index++, ref cparm))
        return;

      // Null entries are skipped but stay in the output list, and the index still counts them, so
      // names match by position: with three meshes and two names, the third mesh is named obj_3.
      for (int i = 0; i < meshes.Count; i++)
      {
        if (null != meshes[i])
        {
          string s = string.Format("obj_{0}", i + 1);
          if (i < names.Count)
            s = names[i];

          // Values are stored as text: booleans become True or False and integers their decimal
          // form, so nbLayers 3 becomes "3".
          meshes[i].SetUserString("cfd_single_side", Convert.ToString(cparm.bSurfaceMesh));
          meshes[i].SetUserString("cfd_name", s);
          meshes[i].SetUserString("cfd_probe", Convert.ToString(cparm.bComputeCp));
          meshes[i].SetUserString("cfd_layers", Convert.ToString(cparm.nbLayers));
          meshes[i].SetUserString("cfd_min_refine", Convert.ToString(cparm.minRefine));
          meshes[i].SetUserString("cfd_max_refine", Convert.ToString(cparm.maxRefine));
        }
      }

      DA.SetDataList(0, meshes);
    }

    protected override System.Drawing.Bitmap Icon
    {
      get { return Resource1.F_COMPONENTI; }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("9448e2c9-43c9-4cc9-888b-81b7e256d1a2"); }
    }
  }
}
