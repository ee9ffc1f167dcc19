/*
 * A Grasshopper component that converts a wind speed from a chosen unit to metres per second. It
 * multiplies the speed by the factor SpeedUnits.convert_to_m_x_s returns for the unit text. When
 * freshly placed rather than loaded, AddedToDocument attaches a drop-down of unit choices through
 * controlMaker. Read marks loaded components so they skip this step.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace torneRio
{
    public class WindSpeed : GH_Component
    {
        bool bserialized;
        public WindSpeed()
            : base("Wind Speed Converter", "wsc", "Convert wind speed to m/s", "pelreRia", "Tools")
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
            if (bserialized) return;

            controlMaker cm = new controlMaker(this);
            List<string> nicknames = new List<string>();
            List<string> values = new List<string>();

            nicknames.Add("Meter/Second");
            nicknames.Add("Meter/Hour");
            nicknames.Add("Kilometer/Hour");
            nicknames.Add("Miles/Second");
            nicknames.Add("Miles/Hour");

            // Each value is wrapped in double quotes so the value list passes it on as text; these
            // strings are what convert_to_m_x_s receives.
            values.Add("\"m/s\"");
            values.Add("\"m/h\"");
            values.Add("\"km/h\"");
            values.Add("\"mps\"");
            values.Add("\"mph\"");


            // The first entry, m/s, starts selected.
            int index_selected = 0;

            cm.AddValueList(document, 0, Grasshopper.Kernel.Special.GH_ValueListMode.DropDown, nicknames, values, index_selected);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Units", "u", "Wind speed user units", GH_ParamAccess.item);
            pManager.AddNumberParameter("Wind Speed", "ws", "Wind speed in user units", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Wind Speed (m/s)", "ws", "Wind speed in m/s", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string units = string.Empty;
            // Both inputs are required; if either is missing, the solve ends without setting the
            // output.
            if (!DA.GetData(0, ref units)) return;

            double ws_in = 0.0;
            if (!DA.GetData(1, ref ws_in)) return;

            double coef = SpeedUnits.convert_to_m_x_s(units);
            DA.SetData(0, ws_in * coef);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.WIND_SPEED;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component by this id in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("c651448f-e53a-4a67-9f08-7035c1c450b6"); }
        }

    }

}
