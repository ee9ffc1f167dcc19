/*
 * A Grasshopper component that previews and bakes CFD streamline data as speed-coloured line
 * segments or speed-coloured points, with optional speed text tags. SolveInstance stores the style
 * code and stream data in fields, and the viewport draw and both bake overloads read those fields
 * later. Each drawing pass first sets the shared ColorScale range to the stream's minimum and
 * maximum speed, then maps each point's speed to a colour. A freshly placed component gets a style
 * drop-down through controlMaker, and a context menu item builds a gradient legend.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace torneRio
{
    public class streamline_plotter : GH_Component
    {
        /// <summary>
        /// Set by Read, so a component restored from a saved file does not add a second style
        /// drop-down in AddedToDocument.
        /// </summary>
        bool bserialized; 
        cfd_stream mstream;    
        /// <summary>
        /// 1 draws polylines and 2 draws points; any other value leaves preview and bake empty.
        /// </summary>
        int style;
        int speed_tag_count;
        /// <summary>
        /// Fixed at 50 by the constructor: along a stream, tags go only on points whose index is a
        /// multiple of it (0, 50, 100, ...).
        /// </summary>
        int point_interval;
        double text_height;

        public streamline_plotter()
            : base("Streamline Plotter", "slp", "Draw streamlines", "pelreRia", "Tools")
        {
            mstream = null;
            style = 0;
            bserialized = false;
            speed_tag_count = 0;
            text_height = 0.1;
            point_interval = 50;
        }

        /// <summary>
        /// Declaring the component bakeable lets Grasshopper offer Bake, which calls the
        /// BakeGeometry overloads below.
        /// </summary>
        public override bool IsBakeCapable
        {
            get { return true; }
        }

        /// <summary>
        /// Bakes with the caller's attributes and changes them in place. In polyline style the
        /// object colour is set per segment, so each segment becomes a separate curve and each tag
        /// takes its segment's colour.
        /// </summary>
        public override void BakeGeometry(Rhino.RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (mstream == null) return;

            ColorScale.MinAbsoluteVal = mstream.minU;
            ColorScale.MaxAbsoluteVal = mstream.maxU;
            ColorScale.MIN_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(0, 0, 0);
            ColorScale.MAX_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(255, 255, 255);
            
            // Integer division picks every speed_tag_interval-th stream for tags. Asking for 3
            // tags on 20 streams gives 20 / 3 = 6, so streams 0, 6, 12 and 18 are tagged; asking
            // for more tags than there are streams gives 0 and no tags.
            int speed_tag_interval = 0;
            int n = mstream.mStreams.Count;
            if (speed_tag_count > 0) 
                speed_tag_interval = n / speed_tag_count;
            
            int count = 0;
             
            if (style == 1)//polylines
            {   
                foreach(cfd_streamline stream in mstream.mStreams)
                {
                    // Stops one short of the last point because each segment runs to point i + 1.
                    // Colour and tag use the speed at the segment's start point, so mU needs an
                    // entry for each point.
                    for (int i = 0; i < stream.mPoly.Count - 1; i++)
                    {
                        att.ColorSource = ObjectColorSource.ColorFromObject;
                        att.ObjectColor = ColorScale.GetColor(stream.mU[i]);
                        Line new_line = new Line(stream.mPoly[i], stream.mPoly[i + 1]);
                        var poly = new PolyCurve();
                        poly.Append(new_line);
                        Guid obj_id = doc.Objects.Add(poly, att);
                        obj_ids.Add(obj_id);

                        if (speed_tag_interval > 0 && count % speed_tag_interval == 0 && i % point_interval == 0)//add speed tag
                        {
                            string tag = string.Format("{0:0.00}", stream.mU[i]);
                            Guid text_id = doc.Objects.AddText(tag, stream.GetUpPlane(new_line), text_height, "Arial", false, false, att);
                            obj_ids.Add(text_id);
                        }
                    }
                    // count numbers the streams, so the tag interval test picks whole streams.
                    count++;
                }
            }
            else if (style == 2)//points cloud
            {
                PointCloud pc = new PointCloud();
                foreach (cfd_streamline stream in mstream.mStreams)
                {
                    for (int i = 0; i < stream.mPoly.Count ; i++)
                    {
                        PointCloudItem pci = pc.AppendNew();
                        pci.Color = ColorScale.GetColor(stream.mU[i]) ; 
                        pci.Location = stream.mPoly[i];

                        // The i < Count - 1 test keeps the tag's segment, which ends at point i +
                        // 1, inside the polyline.
                        if (speed_tag_interval > 0 && count % speed_tag_interval == 0 && i % point_interval == 0 && i < stream.mPoly.Count - 1)
                        {
                            Line new_line = new Line(stream.mPoly[i], stream.mPoly[i + 1]);                            
                            string tag = string.Format("{0:0.00}", stream.mU[i]);
                            Guid text_id = doc.Objects.AddText(tag, stream.GetUpPlane(new_line), text_height, "Arial", false, false, att);
                            obj_ids.Add(text_id);
                        }
                    }
                    count++;
                }

                // All streams go into one point cloud object, which is baked once after the loop.
                Guid obj_id = doc.Objects.Add(pc, att);
                obj_ids.Add(obj_id);
            }
        }

        /// <summary>
        /// This overload takes no attributes. Polyline style bakes each stream as one uncoloured
        /// PolylineCurve with no tags, while point style still colours each point. The ColorScale
        /// end colours are left as another method last set them.
        /// </summary>
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            if (mstream == null) return;

            ColorScale.MinAbsoluteVal = mstream.minU;
            ColorScale.MaxAbsoluteVal = mstream.maxU;
            if (style == 1)//polylines
            {
                foreach (cfd_streamline stream in mstream.mStreams)
                {
                    Polyline poly = new Polyline(stream.mPoly);
                    Guid obj_id = doc.Objects.Add(new PolylineCurve(poly));
                    obj_ids.Add(obj_id);
                }
            }
            else if (style == 2)//points cloud
            {
                PointCloud pc = new PointCloud();
                foreach (cfd_streamline stream in mstream.mStreams)
                {
                    for (int i = 0; i < stream.mPoly.Count; i++)
                    {
                        PointCloudItem pci = pc.AppendNew();
                        pci.Color = ColorScale.GetColor(stream.mU[i]); 
                        pci.Location = stream.mPoly[i];
                    }
                }
                Guid obj_id = doc.Objects.Add(pc);
                obj_ids.Add(obj_id);
            }
        }
        
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Make Gradient", MakeGradient);
        }

        /// <summary>
        /// Builds a 15-step legend from 0 to 1, where value i is i / 14, so i = 7 gives 0.5. This
        /// overwrites the shared ColorScale range; the draw and bake paths set it again from the
        /// stream before use.
        /// </summary>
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

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bserialized = true;
            return base.Read(reader);
        }

        /// <summary>
        /// Only a freshly placed component gets the drop-down; its values 1 and 2 are the style
        /// codes that drawing and baking test for.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            if (bserialized) return;

            controlMaker cm = new controlMaker(this);
            List<string> nicknames = new List<string>();
            List<string> values = new List<string>();

            nicknames.Add("PolyLines");
            nicknames.Add("Dots");
            values.Add("1");
            values.Add("2");

            int index_selected = 0;

            cm.AddValueList(document, 0, Grasshopper.Kernel.Special.GH_ValueListMode.DropDown, nicknames, values, index_selected);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {          
            pManager.AddIntegerParameter("Style", "Style", "Stream line plot style", GH_ParamAccess.item);            
            pManager.AddGenericParameter("Streamline Data", "SLD", "Streamline data records", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Speed Tag", "st", "Speed text info", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Text Size", "ts", "Speed text height", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Min Speed", "min", "Min speed in m/s", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Speed", "max", "Max speed in m/s", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Nothing is drawn or baked until both Style and stream data arrive.
            mstream = null;
            style = 0;
            if (!DA.GetData(0, ref style)) return;
             
            mstream = new cfd_stream();
            // On failure mstream is cleared again, so preview and bake do not use an empty
            // cfd_stream.
            if (!DA.GetData(1, ref mstream))
            {
                mstream = null;
                return;
            }
            
            // Both inputs have defaults (0 tags, height 0.1); if a read failed, the field would
            // keep its previous value.
            DA.GetData<int>(2, ref speed_tag_count);
            DA.GetData<double>(3, ref text_height);  

            DA.SetData(0, mstream.minU);
            DA.SetData(1, mstream.maxU);
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
  
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            if (mstream == null) return;

            ColorScale.MinAbsoluteVal = mstream.minU;
            ColorScale.MaxAbsoluteVal = mstream.maxU;
            ColorScale.MIN_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(0, 0, 0);
            ColorScale.MAX_MEMBRANE_COLOR = System.Drawing.Color.FromArgb(255, 255, 255);

            int speed_tag_interval = 0;
            int n = mstream.mStreams.Count;
            if (speed_tag_count > 0)
                speed_tag_interval = n / speed_tag_count;

            int count = 0;

            // Uses the same segment, colour and tag rules as the attributed bake, drawn straight
            // to the viewport on each redraw.
            if (style == 1)//polylines
            {
                foreach (cfd_streamline stream in mstream.mStreams)
                {
                    for (int i = 0; i < stream.mPoly.Count - 1; i++)
                    {
                        System.Drawing.Color clr = ColorScale.GetColor(stream.mU[i]); 
                        Line new_line = new Line(stream.mPoly[i], stream.mPoly[i + 1]);

                        args.Display.DrawLine(new_line, clr);

                        if (speed_tag_interval > 0 && count % speed_tag_interval == 0 && i % point_interval == 0)//add speed tag
                        {
                            string tag = string.Format("{0:0.00}", stream.mU[i]);

                            // The text stands in the plane whose normal is Z crossed with the
                            // segment; a vertical segment, where that is zero, takes the up plane.
                            Vector3d textNormal = Vector3d.CrossProduct(Vector3d.ZAxis, new_line.Direction);
                            // The plane's origin is the segment's end point, mPoly[i + 1].
                            Plane textPlane = textNormal.IsZero ? stream.GetUpPlane(new_line) : new Plane(stream.mPoly[i + 1], textNormal);

                            args.Display.Draw3dText(tag, clr, textPlane, text_height, "Arial", false, false);
                        }
                    }
                    count++;
                }
            }
            else if (style == 2)//points cloud
            {
                // Dot size is speed * 0.5 / maxU, so the fastest point gets 0.5; with maxU = 4 and
                // a speed of 2, the size is 2 * 0.125 = 0.25. A maxU of zero or below is replaced
                // by 1 to avoid dividing by zero.
                double maxU = mstream.maxU > 0.0 ? mstream.maxU : 1;
                double dot_scale = 0.5 / maxU;
                Rhino.Display.PointStyle pStyle = Rhino.Display.PointStyle.RoundSimple;

                foreach (cfd_streamline stream in mstream.mStreams)
                {
                    for (int i = 0; i < stream.mPoly.Count; i++)
                    {
                        System.Drawing.Color clr = ColorScale.GetColor(stream.mU[i]);
                        args.Display.DrawPoint(stream.mPoly[i], pStyle, (float)(stream.mU[i] * dot_scale), clr);

                        if (speed_tag_interval > 0 && count % speed_tag_interval == 0 && i % point_interval == 0 && i < stream.mPoly.Count - 1)
                        {
                            Line new_line = new Line(stream.mPoly[i], stream.mPoly[i + 1]);
                            string tag = string.Format("{0:0.00}", stream.mU[i]);
                            // Point style tags always use GetUpPlane, unlike the polyline preview
                            // above.
                            args.Display.Draw3dText(tag, clr, stream.GetUpPlane(new_line), text_height, "Arial", false, false);
                        }
                    }
                    count++;
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.plot_stream_lines;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component by this id in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("721bdb7c-d748-458b-8e9c-6c1e928ed9ea"); }
        }
       
    }

}
