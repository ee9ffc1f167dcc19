/*
 * A Grasshopper component that animates CFD streamlines. Each solve that sees the same stream data
 * again advances a step counter, and the viewport draw reveals a moving window of speed-coloured
 * segments along each stream, ending in an arrow. SolveInstance owns all the state: it reads the
 * tail length and tag settings every time, rereads the stream and restarts at step 0 when the data
 * changes or Reset fires, and triggers a redraw after each step. DrawViewportWires only reads the
 * fields, and sets the shared ColorScale range from the stream's speeds first.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace torneRio
{
    public class time_streamline_plotter : GH_Component
    {        
        cfd_stream mstream;  
        int time_step;
        /// <summary>
        /// Mean number of data records per stream: 3 streams with 10, 20 and 30 records give 60 / 3
        /// = 20.
        /// </summary>
        int MAX_TIME_STEP; 
        /// <summary>
        /// Run length in segments; it keeps its previous value when the Stream Length input is not
        /// positive.
        /// </summary>
        int tail;        
        int speed_tag_count;
        double text_height;
          
        public time_streamline_plotter()
            : base("Streamline Animator", "sla", "Draw streamlines over time", "pelreRia", "Tools")
        {
            time_step = 0;
            MAX_TIME_STEP = 0;
            tail = 10;
            speed_tag_count = 0;
            text_height = 0.1; 
        }

        /// <summary>
        /// The button text is Reset; SolveInstance reads a press through GetUpdateButtonClick,
        /// which casts m_attributes back to this type.
        /// </summary>
        public override void CreateAttributes()
        {
            AttributesWithButtons newAtt = new AttributesWithButtons(this, attribType.a_None);
            newAtt.btnText = "Reset";
            m_attributes = newAtt;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Make Gradient", MakeGradient);
        }

        void MakeGradient(object sender, EventArgs e)
        {
            controlMaker cm = new controlMaker(this);

            List<double> mvals = new List<double>();
            List<System.Drawing.Color> mclrs = new List<System.Drawing.Color>();

            ColorScale.MinAbsoluteVal = 0;
            ColorScale.MaxAbsoluteVal = 1;
            ColorScale.MIN_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(0, 0, 0);
            ColorScale.MAX_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(255, 255, 255);

            int n = 15;

            for (int i = 0; i < n; i++)
            {
                double val = ColorScale.MinAbsoluteVal + i * (ColorScale.MaxAbsoluteVal - ColorScale.MinAbsoluteVal) / (n - 1);

                mvals.Add(val);
                mclrs.Add(ColorScale.GetColor(val));
            }

            cm.AddGradientPanel(this, mvals, mclrs);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Streamline Data", "SLD", "Streamline data records", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Stream Length", "sl", "Streamline length", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Speed Tag", "st", "Speed text info", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Text Size", "ts", "Speed text height", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Min Speed", "min", "Min speed in m/s", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Speed", "max", "Max speed in m/s", GH_ParamAccess.item);
        }

        private bool GetUpdateButtonClick()
        {
            AttributesWithButtons attr = (AttributesWithButtons)m_attributes;
            return attr.Execute();
        }
       
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.DisableGapLogic();

            int in_streamL = 0;
            DA.GetData<int>(1, ref in_streamL);
           
            if (in_streamL > 0) 
                tail = in_streamL; 

            DA.GetData<int>(2, ref speed_tag_count);
            DA.GetData<double>(3, ref text_height);      

            // Reset reads the stream input again and puts the animation back at step 0.
            if (GetUpdateButtonClick())
                mstream = null;

            // While the input holds the same stream, each solve only moves the animation on by one
            // step; new stream data is read and starts over.
            cfd_stream in_stream = null;
            DA.GetData<cfd_stream>(0, ref in_stream);
            if (mstream != null && mstream == in_stream)//have results, animate it!
            {
                DA.SetData(0, mstream.minU);
                DA.SetData(1, mstream.maxU);

                // time_step only grows here; DrawViewportWires turns it into a position within
                // each run through time_step % tail_l.
                time_step++; 
                Grasshopper.Kernel.GH_PreviewUtil u = new Grasshopper.Kernel.GH_PreviewUtil();//Refresh the display
                u.Redraw();
                return;
            }

            mstream = new cfd_stream();
            if (!DA.GetData<cfd_stream>(0, ref mstream))//parse cfd result
            {
                mstream = null; 
                return;
            }

            DA.SetData(0, mstream.minU);
            DA.SetData(1, mstream.maxU);

            time_step = 0;
            int n = 0;
            foreach(cfd_streamline s in mstream.mStreams)
            {
                n += s.mData.Count;
            }

            // An empty stream list divides by 1 instead of 0.
            int t = mstream.mStreams.Count > 0 ? mstream.mStreams.Count : 1;
            MAX_TIME_STEP = n / t;
        }
        
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            if (mstream == null) return;

            ColorScale.MinAbsoluteVal = mstream.minU;
            ColorScale.MaxAbsoluteVal = mstream.maxU;
            ColorScale.MIN_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(0, 0, 0);
            ColorScale.MAX_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(255, 255, 255);

            Color clr;

            int speed_tag_interval = 0;
            int n = mstream.mStreams.Count;
            // Uses the same integer-division tag spacing as the static plotter: asking for 3 tags
            // on 20 streams tags every 6th stream.
            if (speed_tag_count > 0)
                speed_tag_interval = n / speed_tag_count;

            int count = 0;

            foreach (cfd_streamline stream in mstream.mStreams)
            {
                int tail_l = tail > 0 ? tail : 10;
                           
                // A stream of k data records has k - 1 segments between consecutive points of
                // mPoly, so mPoly needs at least k points.
                int nBlocks = stream.mData.Count - 1;
                if (nBlocks == 0) continue;

                // Each stream is cut into runs of tail_l segments, the last run taking what is left;
                // a stream shorter than one run is drawn as a single run of all its segments.
                int nSeries = (nBlocks + tail_l - 1) / tail_l;
                if (nBlocks < tail_l)
                {
                    tail_l = nBlocks;
                    nSeries = 1;
                }

                // Worked case: 25 segments, tail 10 and time_step 13 give runs [0,10), [10,20) and
                // [20,25) with start_diff 3, so segments 0-2, 10-12 and 20-22 are drawn, the third
                // of each as an arrow. When time_step is a multiple of tail_l, start_diff is 0 and
                // that stream draws nothing in that frame; at most tail_l - 1 segments of a run
                // are ever shown.
                int start_diff = time_step % tail_l;

                for (int j = 0; j < nSeries; j++)
                {                    
                    int start = j * tail_l;
                    int end = (j + 1) * tail_l;
                    if (end > nBlocks) end = nBlocks;                    
                    int end_by_step = start + start_diff;
                    // Clamping keeps a short last run from drawing past its own end.
                    if (end_by_step > end) end_by_step = end;                    

                    for (int i = start; i < end_by_step; i++)
                    {
                        Line new_line = new Line(stream.mPoly[i], stream.mPoly[i + 1]);
                        clr = ColorScale.GetColor(stream.mU[i]);

                        // Only the last segment drawn in a run becomes an arrow, so the arrow
                        // marks the head of the moving window; tags sit at these heads.
                        if (i < end_by_step - 1)
                            args.Display.DrawLine(new_line, clr);
                        else
                        {
                            args.Display.DrawArrow(new_line, clr, 0.0, 0.5);
                            if (speed_tag_interval > 0 && count % speed_tag_interval == 0)//add speed tag
                            {
                                string tag = string.Format("{0:0.00}", stream.mU[i]);
                                args.Display.Draw3dText(tag, clr, stream.GetUpPlane(new_line), text_height, "Arial", false, false);
                            }
                        }
                    }
                } 
                // Streams skipped by the continue above are not counted, so the tag interval
                // counts only streams that have segments.
                count++;
            }
         }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.stream_timer;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component by this id in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("282731d4-db44-436d-9f24-2baf197dabdb"); }
        }

    }

}
