/*
 * Keeps the model and the streamline record from the last Read press in two fields and gives them
 * out on every later solve, so the output survives re-solves set off upstream. A Read fills the
 * streamlines, then maps the Cp field and the P field, each only if its file loads. The Cp field
 * is rescaled when a reference point and a reference Cp are both given. Before the first Read
 * there is no output.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace torneRio
{
    /// <summary>
    /// Read loads the streamlines and the surface pressures of a finished run of the CFD model and maps
    /// them onto its meshes; what was read is kept and given out on every solve.
    /// </summary>
    public class cfdResults : GH_Component
    {
        /// <summary>
        /// Null until the first Read. Both fields are set together, so mmodel is non-null whenever
        /// mstream is.
        /// </summary>
        CFD_Model mmodel;
        cfd_stream mstream;

        public cfdResults()
            : base("CFD Results", "CFDr", "Read the results of a TCFD run", "pelreRia", "Model")
        {
            mmodel = null;
            mstream = null;
        }

        public override void CreateAttributes()
        {
            AttributesWithButtons newAtt = new AttributesWithButtons(this, attribType.a_Load);
            newAtt.btnText = "Read";
            m_attributes = newAtt;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("CFD Model", "CFDm", "CFD model", GH_ParamAccess.item);
            pManager.AddPointParameter("Reference Point", "RP", "Point of the reference pressure coefficient", GH_ParamAccess.item);
            pManager.AddNumberParameter("Reference Cp", "RCp", "Pressure coefficient the Cp field is scaled to at the reference point", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Streamline Data", "SLD", "Streamline data records", GH_ParamAccess.item);
            pManager.AddMeshParameter("Cfd Components", "Cfd_C", "Component meshes with the Cp and P fields", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CFD_Model model = null;
            if (!DA.GetData(0, ref model)) return;

            AttributesWithButtons attr = (AttributesWithButtons)m_attributes;
            if (attr.Execute())
            {
                mmodel = model;
                mstream = new cfd_stream();
                model.ReadStreamlines(ref mstream);

                // A field is mapped only when its file was read.
                if (model.Read_Cp_SolutionData())
                {
                    // Cp is first mapped at scale 1 so that DetectScaleFactor can sample it at the
                    // reference point; the field is then mapped again with that factor.
                    model.InterpolateSolutionData("Cp", 1);
                    Point3d reference_point = Point3d.Unset;
                    double reference_cp = 0.0;
                    if (DA.GetData(1, ref reference_point) && DA.GetData(2, ref reference_cp))
                        model.InterpolateSolutionData("Cp", model.DetectScaleFactor("Cp", reference_point, reference_cp));
                }
                if (model.Read_P_SolutionData())
                    model.InterpolateSolutionData("P", 1);
            }

            if (mstream == null) return;
            DA.SetData(0, mstream);
            // The meshes are those of the model read at the last press, not of the model now on
            // input 0.
            DA.SetDataList(1, mmodel.i_meshes);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("e4a7c9d1-5b3f-4a26-b8e0-91c6d2f4a735"); }
        }
    }
}
