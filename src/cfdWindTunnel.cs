/*
 * Builds a new WindTunnel on every solve from nine inputs read in registration order, stopping
 * with no output at the first one missing. Heights and speeds become the profile points. The whole
 * object then goes out as a single generic item for the CFD Model component's tunnel input.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace torneRio
{
    /// <summary>
    /// Builds the WindTunnel: the margins of the tunnel box around the models and the wind profile.
    /// </summary>
    public class cfdWindTunnel : GH_Component
    {
        public cfdWindTunnel()
            : base("Wind Tunnel", "WT", "Wind tunnel margins and wind profile", "pelreRia", "Model")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Wind Speed", "ws", "Reference wind speed in m/s", GH_ParamAccess.item);
            // Only the speed and the two lists lack defaults, so these three must be supplied for
            // any output.
            pManager.AddNumberParameter("Wind Direction", "wd", "Wind direction in degrees", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Heights", "H", "Wind profile heights in model units", GH_ParamAccess.list);
            pManager.AddNumberParameter("Speeds", "V", "Wind profile speeds in m/s", GH_ParamAccess.list);
            pManager.AddNumberParameter("Front", "F", "Tunnel margin before the models", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Back", "B", "Tunnel margin behind the models", GH_ParamAccess.item, 150);
            pManager.AddNumberParameter("Side", "S", "Tunnel margin on each side of the models", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Top", "T", "Tunnel margin above the models", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Bottom", "Bt", "Tunnel margin below the models", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Wind Tunnel", "WT", "Wind tunnel", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int input_index = 0;
            WindTunnel wt = new WindTunnel();
            if (!DA.GetData(input_index++, ref wt.mProfile.wind_vb)) return;
            if (!DA.GetData(input_index++, ref wt.mProfile.angle_degrees)) return;

            List<double> heights = new List<double>();
            if (!DA.GetDataList(input_index++, heights)) return;
            List<double> speeds = new List<double>();
            if (!DA.GetDataList(input_index++, speeds)) return;

            // The margins overwrite the WindTunnel field values, which equal the parameter
            // defaults.
            if (!DA.GetData(input_index++, ref wt.front)) return;
            if (!DA.GetData(input_index++, ref wt.back)) return;
            if (!DA.GetData(input_index++, ref wt.side)) return;
            if (!DA.GetData(input_index++, ref wt.top)) return;
            if (!DA.GetData(input_index++, ref wt.bottom)) return;

            // Heights and speeds are paired by index, the profile kept lowest first.
            for (int i = 0; i < heights.Count && i < speeds.Count; i++)
                wt.mProfile.mProfile.Add(new WindProfilePoint(heights[i], speeds[i]));
            // The loop stops at the shorter list, so heights 40, 0, 10 with speeds 12, 6 give the
            // points (40, 12) and (0, 6), sorted to (0, 6), (40, 12); the extra height is dropped.
            // Points with equal heights keep no guaranteed order.
            wt.mProfile.mProfile.Sort((a, b) => a.H.CompareTo(b.H));

            DA.SetData(0, wt);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3f0b8a52-6c1e-4f7d-9a43-0d2f5b7e8c11"); }
        }
    }
}
