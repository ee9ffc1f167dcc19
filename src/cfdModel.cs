/*
 * Builds a new CFD_Model from six inputs on every solve, offsets its meshes and sets the rotation
 * centre, then performs at most one button action chosen by the attributes. The main button writes
 * the case, option 0 runs the processor and option 1 opens TCFD. After the action the component
 * outputs the model, the tunnel box and the profile curves; the box and curves are built in the
 * wind frame and moved by the model's transform. A missing input or a failed offset ends the solve
 * with no outputs.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace torneRio
{
    /// <summary>
    /// Makes the CFD_Model from the tagged meshes, the wind tunnel and the mesh settings; Write writes
    /// the TCFD case, Run starts the solver on it and Open opens it in TCFD.
    /// </summary>
    public class cfdModel : GH_Component
    {
        public cfdModel()
            : base("CFD Model", "CFDm", "Write, run and open a TCFD wind model", "pelreRia", "Model")
        {
        }

        public override void CreateAttributes()
        {
            // Option indexes follow this list: OptionClick 0 is Run and 1 is Open, as tested in
            // SolveInstance.
            AttributesWithButtons newAtt = new AttributesWithButtons(this, attribType.a_Model);
            newAtt.btnText = "Write";
            newAtt.AddOptions(new List<string> { "Run", "Open" });
            m_attributes = newAtt;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path", "P", "Folder of the TCFD case", GH_ParamAccess.item);
            pManager.AddMeshParameter("Cfd Components", "Cfd_C", "Component meshes for Cfd computation", GH_ParamAccess.list);
            pManager.AddGenericParameter("Wind Tunnel", "WT", "Wind tunnel", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cell Size", "cs", "Background mesh cell size in model units", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Iterations", "it", "Solver iterations", GH_ParamAccess.item, 500);
            // The default is read from a new CFD_Model, so it follows whatever value that class
            // starts with.
            pManager.AddTextParameter("TCFD", "TCFD", "TCFD install folder", GH_ParamAccess.item, new CFD_Model().TCFD_INSTALL_DIR);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("CFD Model", "CFDm", "CFD model", GH_ParamAccess.item);
            pManager.AddBoxParameter("Wind Tunnel", "WT", "Wind tunnel box", GH_ParamAccess.item);
            pManager.AddCurveParameter("Wind Profile", "WP", "Wind profile", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new model is made from the inputs on each solve.
            CFD_Model model = new CFD_Model();
            // The reads follow registration order, and input_index advances once per input. A
            // missing value ends the solve before anything is computed.
            int input_index = 0;
            if (!DA.GetData(input_index++, ref model.path)) return;
            if (!DA.GetDataList(input_index++, model.i_meshes)) return;
            if (!DA.GetData(input_index++, ref model.wt)) return;
            if (!DA.GetData(input_index++, ref model.mpa.cell_size)) return;
            if (!DA.GetData(input_index++, ref model.num_iterations)) return;
            if (!DA.GetData(input_index++, ref model.TCFD_INSTALL_DIR)) return;

            if (!model.Compute_Final_Meshes())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A single sided mesh could not be offset");
                return;
            }
            model.DefineRotationCenter();

            AttributesWithButtons attr = (AttributesWithButtons)m_attributes;
            if (attr.Execute())
            {
                // WriteCFD_Model returns 0 on success; 1 reports a missing template, and any other
                // nonzero value an export failure.
                int rt = model.WriteCFD_Model();
                if (rt != 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, rt == 1 ? "No template.tcfd found" : "A mesh could not be exported");
            }
            else if (attr.OptionClick() == 0)
                model.Run_Processor();
            else if (attr.OptionClick() == 1)
                model.Call_TCFD();

            // The tunnel box and the profile are made in the wind frame, then turned back into the model.
            BoundingBox windTunnel = model.MakeWindTunnel();
            Box tunnel = new Box(windTunnel);
            tunnel.Transform(model.GetXForm());

            List<Curve> profile = new List<Curve>();
            // meter_to_user passes the scale from meters into model units; only the first curve
            // list reaches the output.
            model.MakeWindProfile(windTunnel, RhinoUnits.meter_to_user(), profile, new List<Curve>());
            foreach (var curve in profile)
                curve.Transform(model.GetXForm());

            DA.SetData(0, model);
            DA.SetData(1, tunnel);
            DA.SetDataList(2, profile);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("b6d2e1c4-2a7f-4e0b-8d5c-7f1a9e3c6b20"); }
        }
    }
}
