/*
 * Prepares a wind-flow simulation case from Rhino meshes and maps its results back onto them.
 * Compute_Final_Meshes builds the exported mesh set from the inputs. WriteCFD_Model rotates and
 * scales that set into a metre frame with the wind along +X, exports STL files, merges a template
 * with computed entries into a .tcfd key file and writes Python scripts; Run_Processor then starts
 * the external processor. Read_Cp_SolutionData or Read_P_SolutionData loads sampled surface values
 * into an RTree in the user frame, and InterpolateSolutionData turns them into per-vertex lists in
 * each probed mesh's UserDictionary. The rotation centre fixed during writing is reused when
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rhino.Geometry;


namespace torneRio
{
    public class CFD_Model
    {
        /// <summary>
        /// Used as the first part of the .tcfd file name built by model_file_name.
        /// </summary>
        public string ProjectName = "Project";
        /// <summary>
        /// Meshes as supplied, in user units and orientation; their user strings cfd_name,
        /// cfd_probe, cfd_single_side, cfd_layers, cfd_min_refine and cfd_max_refine drive the
        /// setup, and interpolated results are stored back on them.
        /// </summary>
        public List<Mesh> i_meshes;
        /// <summary>
        /// Meshes that get exported, filled by Compute_Final_Meshes in the same order as i_meshes;
        /// entries that were not offset are the same objects as in i_meshes, so transforming this
        /// list also moves those inputs.
        /// </summary>
        public List<Mesh> meshes;
        /// <summary>
        /// Searched by GetMeshRelation, which matches on iSolidMesh with ==.
        /// </summary>
        public List<Mesh_Solid_Surface_Relation> mesh_relations;

        /// <summary>
        /// Supplies the tunnel margins and, through mProfile, the wind angle, rho, wind_vb and the
        /// list of H/vb samples.
        /// </summary>
        public WindTunnel wt;
        /// <summary>
        /// Case folder; the script and STL folders, the velocity CSV, the .tcfd file and the
        /// solution folder are all joined under it with backslashes.
        /// </summary>
        public string path;
        /// <summary>
        /// Source of 1_backgroundMeshSize through MeshParams_Meters.
        /// </summary>
        public cfd_BlockParams mpa;
        /// <summary>
        /// Config entries by key; each value is the raw text written after the quoted key, so
        /// MakeEntry values begin with a space and carry their own quotes. Rebuilt on each
        /// WriteCFD_Model call.
        /// </summary>
        Dictionary<string, string> mfile_dict;

        /// <summary>
        /// Filled by GetMeshNames_Probes with one entry per i_meshes item: cfd_name, a generated
        /// _component_N, or "null" for a null mesh.
        /// </summary>
        public List<string> mesh_names;
        /// <summary>
        /// Parallel to mesh_names: cfd_probe parsed as a bool, false when the key is absent or the
        /// mesh is null.
        /// </summary>
        public List<bool> mesh_probe;
        /// <summary>
        /// Point beyond the bodies' box, set in solver metres by MakeWindTunnel_Meters and written
        /// as 1_internalPoint.
        /// </summary>
        public Point3d mReferencePoint;

        /// <summary>
        /// Sample points in the user frame, index-aligned with myResultPressure; the RTree stores
        /// each point with its list index as id.
        /// </summary>
        public List<Point3d> myResultPoint;
        public List<double> myResultPressure;
        public double interpolation_factor;
        public string solution_name;
        
        /// <summary>
        /// Folder under which bin\CFDProcessor and bin\paraview-launcher.exe are started;
        /// GetParaViewPath returns it unchanged.
        /// </summary>
        public string TCFD_INSTALL_DIR;
        /// <summary>
        /// When false, MakeRefinementRegions writes a zero count and no boxes.
        /// </summary>
        public bool make_refinement_regions;
        public int refinement_level;
        /// <summary>
        /// Written as 1_iterations and also used as the name of the time folder the result readers
        /// open, so both must agree.
        /// </summary>
        public int num_iterations;
        /// <summary>
        /// Thickness given to single-sided meshes by Compute_Final_Meshes; it also sets the
        /// planeSearch tolerance (1% of it) and the back-side offset in
        /// InterpolateSurfaceDataWith_RTREE.
        /// </summary>
        public double _mesh_offset_distance;
        /// <summary>
        /// Pivot of the wind rotation; DefineRotationCenter sets it to the input box centre, and
        /// the read-back transforms reuse it, so it must not change between writing and reading.
        /// </summary>
        public Point3d _rotation_org;
        /// <summary>
        /// Null until a Read_*_SolutionData call; queried by the face and vertex interpolators.
        /// </summary>
        private RTree mResultTreeData;
        public double featureEdgesIncludedAngle;

        /// <summary>
        /// Seed count written into the streamline script.
        /// </summary>
        public int nbStreamLinePoints;
        /// <summary>
        /// Seed sphere in user coordinates; Circle.Unset makes WriteCFD_Model size one around the
        /// exported meshes. xFormObjects moves it together with the meshes.
        /// </summary>
        public Circle mStreamLineSphere;

        /// <summary>
        /// Sets defaults only; path, i_meshes and the wind profile must be filled before anything
        /// is written.
        /// </summary>
        public CFD_Model()
        {
            path = string.Empty;
            meshes = new List<Mesh>();
            i_meshes = new List<Mesh>();
            wt = new WindTunnel();
            mpa = new cfd_BlockParams();
            mReferencePoint = new Point3d();
            interpolation_factor = 1.0;
            solution_name = "gh_solution";
            TCFD_INSTALL_DIR = @"G:\TCFD\19.10\bin";
            make_refinement_regions = false;
            refinement_level = 1;
            num_iterations = 500;
            _mesh_offset_distance = 0.1;
            mesh_relations = new List<Mesh_Solid_Surface_Relation>();
            _rotation_org = new Point3d(0, 0, 0);
            featureEdgesIncludedAngle = 95.0;

            nbStreamLinePoints = 300;
            mStreamLineSphere = Circle.Unset;

        }
        /// <summary>
        /// True only after a Read_*_SolutionData call has loaded at least one sample.
        /// </summary>
        public bool HasTreeData()
        {
            if (mResultTreeData == null)
            {
                return false;
            }
            if (mResultTreeData.Count == 0) return false;
            return true;
        }

        /// <summary>
        /// Appends to meshes without clearing it, so a second call adds duplicates. Returns false
        /// as soon as one offset fails, and the meshes added before that stay in the list.
        /// </summary>
        public bool Compute_Final_Meshes() {
            for (int i = 0; i < i_meshes.Count; i++)
            {
                // Meshes without cfd_single_side are exported as they are; a value that is not
                // true/false text makes Convert.ToBoolean throw.
                var single_side = i_meshes[i].GetUserString("cfd_single_side");
                if (single_side != null)
                {
                    if (Convert.ToBoolean(single_side))
                    {
                        // Normals are unified first so the offset goes to one consistent side of
                        // the surface.
                        i_meshes[i].UnifyNormals();
                        // Solidify is true, so the open surface becomes a closed shell
                        // _mesh_offset_distance thick, 0.1 units by default; a null result aborts
                        // the whole call.
                        var mesh = i_meshes[i].Offset(_mesh_offset_distance, true);
                        if (mesh == null)
                        {
                            return false;
                        }
                        meshes.Add(mesh);
                        continue;
                    }
                }

                // Same object as the input, so later in-place transforms of meshes move it too.
                meshes.Add(i_meshes[i]);
            }
            return true;
        }
        /// <summary>
        /// Writes script\streamline.py and returns its full path. WriteCFD_Model passes the sphere
        /// in solver coordinates, and its centre and radius are written as given.
        /// </summary>
        public string Write_stream_line_func(Circle sphere, int nbPoints)
        {
            var script_path = path + @"\script";
            if (!Directory.Exists(script_path))
            {
                Directory.CreateDirectory(script_path);
            }

            var stream_file = script_path + @"\streamline.py";

            // Any earlier script is removed before rewriting.
            if (File.Exists(stream_file))
            {
                var file = new System.IO.FileInfo(stream_file);
                file.Delete();
            }

            // write the file here.....

            Point3d centerPoint = sphere.Center;
            // Invariant culture keeps a point as the decimal separator, e.g. centre (1.5, 0, 2)
            // gives centerPoint ='(1.5 0 2)'.
            string line0 = string.Format(CultureInfo.InvariantCulture, "centerPoint ='({0} {1} {2})'", centerPoint.X, centerPoint.Y, centerPoint.Z);
            string line1 = string.Format(CultureInfo.InvariantCulture, "radius ='{0}'", sphere.Radius);
            string line2 = string.Format("nPoints ='{0}'", nbPoints);

            using (StreamWriter writer = new StreamWriter(stream_file))
            {
                writer.WriteLine("# --- StreamLines Label (for more StremLines traces)");
                writer.WriteLine("label = '1'");
                writer.WriteLine();
                writer.WriteLine("# --- Seed Sample Set - Sphere - Parameters");
                writer.WriteLine(line0);
                writer.WriteLine(line1);
                writer.WriteLine(line2);
                writer.WriteLine();
                writer.WriteLine();

                writer.WriteLine("# --- Script for writing function object into the controlDict");
                // The generated Python calls SetEntry and WriteFile without defining them, so
                // whatever runs the script must provide both.
                writer.WriteLine("stremLinesName = 'streamLines-' + label");
                writer.WriteLine();
                // Every entry goes under functions/streamLines-1 in system/controlDict; label 1 is
                // why ReadStreamlines reads from streamLines-1.
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/libs', '(\"libfieldFunctionObjects.so\")')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/type', 'streamLine')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/writeControl', 'writeTime')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/setFormat', 'csv')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/direction', 'both')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/fields', '(p U)')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/lifeTime', '10000')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/nSubCycle', '5')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/cloudName', 'particleTracks')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/seedSampleSet/type', 'sphereRandom')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/seedSampleSet/centre', centerPoint)");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/seedSampleSet/radius', radius)");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/seedSampleSet/nPoints', nPoints)");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/' + stremLinesName + '/seedSampleSet/axis', 'x' 'y' 'z')");

                // controlDict is saved only after all entries are set.
                writer.WriteLine("WriteFile('system/controlDict')");
            }
            return stream_file;

        }
        /// <summary>
        /// Writes script\pressureCoeff.py for pressure coefficient sampling on probed meshes and
        /// returns its path, or an empty string when no mesh is probed. Needs mesh_names and
        /// mesh_probe from GetMeshNames_Probes.
        /// </summary>
        public string Write_cp_func()
        {
            var script_path = path + @"\script";
            if (!Directory.Exists(script_path))
            {
                Directory.CreateDirectory(script_path);
            }

            var script_file = script_path + @"\pressureCoeff.py";

            if (File.Exists(script_file))
            {
                var file = new System.IO.FileInfo(script_file);
                file.Delete();
            }

            // write the file here.....
         

            string line0 = string.Format(CultureInfo.InvariantCulture, "rhoInf ={0}", wt.mProfile.rho);
            // Free-stream velocity along +X only, matching the frame the meshes were rotated into.
            string line1 = string.Format(CultureInfo.InvariantCulture, "UInf = '({0} 0  0)'", wt.mProfile.wind_vb);
            string pline = string.Empty; 
            // Builds the patch list, e.g. probed meshes roof and wall at 30 degrees give
            // "bounding-box_roof_30_wall bounding-box_wall_30_wall ".
            for(int i=0; i<mesh_names.Count;i++) {
                if (mesh_probe[i])
                {
                    var aline = string.Format("bounding-box_{0}_wall ", STL_MeshName(i));
                    pline += aline;
                }
            }
            // With no probed mesh no script is written, and the empty result keeps
            // Write_config_file from adding userDefinedFunctions.
            if (pline == string.Empty) return string.Empty;

            string line2 = string.Format("patchNames = '{0}'", pline);
            using (StreamWriter writer = new StreamWriter(script_file))
            {
                writer.WriteLine("from shutil import copyfile");
                writer.WriteLine("pInf = 0");
                writer.WriteLine(line0);
                writer.WriteLine(line1);
                writer.WriteLine(line2);


                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/type', 'pressure')");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/libs', '(\"libfieldFunctionObjects.so\")')");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/calcTotal', 'no')");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/calcCoeff', 'yes')");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/writeControl', 'writeTime')");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/pInf', str(pInf))");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/rhoInf', str(rhoInf))");
                writer.WriteLine("SetEntry('system/pressure.fun', 'pressureCoeff/UInf', UInf)");
                writer.WriteLine("WriteFile('system/pressure.fun')");

                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/type', 'surfaces')");
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/libs', '(\"libsampling.so\")')");
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/writeControl', 'writeTime')");
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/surfaceFormat', 'raw')");
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/fields:0', 'static(p)_coeff')");
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/interpolationScheme', 'cellPoint')");
                // The probed patches are sampled as one surfaceSet; Read_Cp_SolutionData reads the
                // resulting static(p)_coeff_surfaceSet.raw.
                writer.WriteLine("SetEntry('system/sampleCp.fun', 'sampleCp/surfaces:0', 'surfaceSet{ type patch; patches (' + patchNames + '); interpolate true; }')");
                writer.WriteLine("WriteFile('system/sampleCp.fun')");


                // The two .fun files are pulled into controlDict through #include keys with empty
                // values.
                writer.WriteLine("SetEntry('system/controlDict', 'functions/#include \"pressure.fun\"', '')");
                writer.WriteLine("SetEntry('system/controlDict', 'functions/#include \"sampleCp.fun\"', '')");
                writer.WriteLine("WriteFile('system/controlDict')");
            }
            return script_file;

        }
        /// <summary>
        /// Box around the non-null input meshes in their current coordinates; stays
        /// BoundingBox.Empty when there are none.
        /// </summary>
        public BoundingBox GetUnmodifiedBoundingBox()
        {
            BoundingBox boundingBox = BoundingBox.Empty;
            foreach (var m in i_meshes)
            {
                if (m != null)
                {
                    BoundingBox local_bb = m.GetBoundingBox(true);
                    boundingBox.Union(local_bb);
                }
            }
            return boundingBox;
        }

        /// <summary>
        /// Same for the exported meshes, so the result depends on the frame xFormObjects last left
        /// them in.
        /// </summary>
        public BoundingBox GetBoundingBox()
        {
            BoundingBox boundingBox = BoundingBox.Empty;
            foreach (var m in meshes)
            {
                if (m != null)
                {
                    BoundingBox local_bb = m.GetBoundingBox(true);
                    boundingBox.Union(local_bb);
                }
            }
            return boundingBox;
        }

        /// <summary>
        /// User frame to solver frame: rotate by minus the wind angle about _rotation_org, then
        /// scale to metres (the right operand is applied first).
        /// </summary>
        public Transform GetScaleRotateXForm()
        {
            Transform rotXForm = Get_InvXForm();
            return Transform.Scale(new Point3d(0, 0, 0), RhinoUnits.user_to_meter())*rotXForm;
        }
        /// <summary>
        /// Inverse of GetScaleRotateXForm: scale back to user units first, then rotate by plus the
        /// wind angle.
        /// </summary>
        public Transform GetScaleRotate_InvXForm()
        {
            Transform rotXForm = GetXForm();
            return rotXForm * Transform.Scale(new Point3d(0, 0, 0), RhinoUnits.meter_to_user());
        }

        /// <summary>
        /// Rotation about the Z axis through _rotation_org; applied alone to direction vectors,
        /// where only the rotation matters.
        /// </summary>
        public Transform GetXForm()
        {
            return Transform.Rotation(wt.mProfile.angle_degrees * Math.PI / 180.0, _rotation_org);
        }
        public Transform Get_InvXForm()
        {
            return Transform.Rotation(-wt.mProfile.angle_degrees * Math.PI / 180.0, _rotation_org);
        }
        /// <summary>
        /// Transforms the exported meshes and the streamline sphere in place; i_meshes entries
        /// shared with meshes move too. Every caller pairs a call with its inverse.
        /// </summary>
        public void xFormObjects(Transform t)
        {
            foreach (var m in meshes)
            {
                if (m != null)
                {
                    m.Transform(t);
                }
            }

            if (mStreamLineSphere.IsValid) mStreamLineSphere.Transform(t);
        }
        /// <summary>
        /// Uses the input meshes so the pivot does not depend on the current frame of the exported
        /// set.
        /// </summary>
        public void DefineRotationCenter()
        {
            BoundingBox boundingBox = GetUnmodifiedBoundingBox();
            _rotation_org = boundingBox.Center;
        }

#region GetData
   

        /// <summary>
        /// Tunnel box in solver metres around the exported meshes, with margins from wt's *_meters
        /// methods; also sets mReferencePoint. Example: body box (0,0,0)-(10,4,6), front 20, back
        /// 30, side 5, top 8, bottom 0 gives reference (25,2,10) and tunnel (-20,-5,0)-(40,9,14).
        /// </summary>
        public BoundingBox MakeWindTunnel_Meters()
        {

            // The box is measured in the solver frame and the meshes are put straight back, so the
            // caller's frame is unchanged.
            xFormObjects(GetScaleRotateXForm());
            BoundingBox boundingBox = GetBoundingBox();
            xFormObjects(GetScaleRotate_InvXForm());


            Point3d pa = boundingBox.Min;
            Point3d pb = boundingBox.Max;

            
            // Half a back margin downstream of the bodies, half a top margin above them, and at
            // mid width.
            mReferencePoint.X = pb.X + wt.Back_meters() * 0.5;
            mReferencePoint.Y = (pb.Y + pa.Y) * 0.5;
            mReferencePoint.Z = pb.Z + wt.Top_meters() * 0.5;

            // The front margin extends toward -X, upstream of the bodies since the wind runs along
            // +X here.
            pa.X -= wt.Front_meters();
            pa.Y -= wt.Side_meters();
            pa.Z -= wt.Bottom_meters();

            pb.X += wt.Back_meters();
            pb.Y += wt.Side_meters();
            pb.Z += wt.Top_meters();


            boundingBox.Min = pa;
            boundingBox.Max = pb;
            return boundingBox;
        }

        /// <summary>
        /// Same margins taken from wt.front, wt.back and the like, measured in the rotated frame
        /// without scaling; no reference point is set, and the returned box is in that rotated
        /// frame.
        /// </summary>
        public BoundingBox MakeWindTunnel()
        {

            xFormObjects(Get_InvXForm());
            BoundingBox boundingBox = GetBoundingBox();
            xFormObjects(GetXForm());


            Point3d pa = boundingBox.Min;
            Point3d pb = boundingBox.Max;

            pa.X -= wt.front;
            pa.Y -= wt.side;
            pa.Z -= wt.bottom;

            pb.X += wt.back;
            pb.Y += wt.side;
            pb.Z += wt.top;


            boundingBox.Min = pa;
            boundingBox.Max = pb;
            return boundingBox;
        }

#endregion

#region WriteSTL

        /// <summary>
        /// Rebuilds both lists on each call. Unnamed meshes are numbered from 1 in order, so the
        /// second unnamed one becomes _component_2; named meshes take no number.
        /// </summary>
        void GetMeshNames_Probes()
        {
            int unnamedcount = 1;
            mesh_names = new List<string>();
            mesh_probe = new List<bool>();
            for (int i = 0; i < i_meshes.Count; i++)
            {
                bool probe = false;
                if (i_meshes[i] == null)
                {
                    mesh_names.Add("null");
                    mesh_probe.Add(false);
                    continue;
                }

                var cfd_name = i_meshes[i].GetUserString("cfd_name");
                var pprobe = i_meshes[i].GetUserString("cfd_probe");
                if (cfd_name == null)
                {
                    cfd_name = "_component_" + (unnamedcount++);
                }

                mesh_names.Add(cfd_name);
                if (pprobe != null)
                {
                    probe = Convert.ToBoolean(pprobe);
                }

                mesh_probe.Add(probe);
            }
        }
        /// <summary>
        /// Appends the wind angle rounded to an integer, e.g. roof at 45.0 gives roof_45;
        /// Convert.ToInt32 rounds halves to even, so 22.5 gives 22. The same name is used for the
        /// STL file, the patch keys and the pressure patches, which keeps them matched.
        /// </summary>
        string STL_MeshName(int index)
        {
            string rt = "_" + Convert.ToInt32(wt.mProfile.angle_degrees);
            return mesh_names[index] + rt;
        }
#endregion

#region WriteCFDConfig
        
        /// <summary>
        /// Every mesh name quoted and followed by two spaces, then the six tunnel boundary names.
        /// </summary>
        void MakePatchEntry(string key)
        { 
            string val = string.Empty;
            for (int i = 0; i < mesh_names.Count; i++)
            {
                val += "\""+ STL_MeshName(i)+ "\"  ";
            }
            val += " \"bb_inlet\"  \"bb_outlet\"  \"y_max\"   \"y_min\" \"z_max\"  \"z_min\"";
            mfile_dict[key] = val;                               
        }
        Point3d GetInternalPoint()
        {
            return mReferencePoint;
        }
        /// <summary>
        /// Point entries become three quoted invariant-culture numbers, e.g. (1.5, 0, 2) gives '
        /// "1.5" "0" "2"'.
        /// </summary>
        void MakeEntry(string key, Point3d p)
        {
            string val = " \"" + Convert.ToString(p.X, CultureInfo.InvariantCulture) + "\"";
            val = val + " \"" + Convert.ToString(p.Y, CultureInfo.InvariantCulture) + "\"";
            val = val + " \"" + Convert.ToString(p.Z, CultureInfo.InvariantCulture) + "\"";
            mfile_dict[key] = val;
        }
        void MakeEntry(string key, double d)
        {
            string val = " \"" + Convert.ToString(d, CultureInfo.InvariantCulture) + "\"";
            mfile_dict[key] = val;
        }
        void MakeEntry(string key, int d)
        {
            string val = " \"" + Convert.ToString(d) + "\"";
            mfile_dict[key] = val;
        }
        /// <summary>
        /// Two quoted integers, used for the min and max refinement pair, e.g. 1 and 3 give ' "1"
        /// "3"'.
        /// </summary>
        void MakeEntry(string key, int d, int k)
        {
            string val = " \"" + Convert.ToString(d) + "\"";
            val = val + " \"" + Convert.ToString(k) + "\"";
            mfile_dict[key] = val;
        }
        void MakeEntry(string key, Point2d p)
        {
            string val = " \"" + Convert.ToString(p.X, CultureInfo.InvariantCulture) + "\"";
            val = val + " \"" + Convert.ToString(p.Y, CultureInfo.InvariantCulture) + "\"";
            mfile_dict[key] = val;
        }
        void MakeEntry(string key, string sz)
        {
            string val = " \"" + sz + "\"";
            mfile_dict[key] = val;
        }
        /// <summary>
        /// Only the first mesh goes to the forces probe, prefixed with 1:; with no meshes the text
        /// 1:example is used.
        /// </summary>
        string GetPatchName_1()
        {
            if (mesh_names.Count > 0) return ( "1:"+STL_MeshName(0));
            return "1:example";
        }

        string GetProfileWindCSV() 
        {
            return WriteWindCSV();
        }
        /// <summary>
        /// Writes velocity-profile.csv with one line per profile sample: height converted to
        /// metres, speed as stored, then two zeros. Example: with a user_to_meter factor of 0.001,
        /// H 2000 and vb 5.5 give 2,5.5,0,0. Returns the full path, which goes into the config.
        /// </summary>
        string WriteWindCSV()
        {
            var velocity_profiles = path + @"\velocity-profile.csv";

            if (File.Exists(velocity_profiles))
            {
                var file = new System.IO.FileInfo(velocity_profiles);
                file.Delete();
            }

            // write the file here.....
            using (StreamWriter writer = new StreamWriter(velocity_profiles))
            {

                for (int i = 0; i < wt.mProfile.mProfile.Count; i++)
                {
                    var sp = wt.mProfile.mProfile[i];
                    writer.Write(Convert.ToString(sp.H*RhinoUnits.user_to_meter(), CultureInfo.InvariantCulture));
                    writer.Write(",");
                    writer.Write(Convert.ToString(sp.vb, CultureInfo.InvariantCulture));
                    writer.Write(",");
                    writer.Write(Convert.ToString(0));
                    writer.Write(",");
                    writer.Write(Convert.ToString(0));
                    writer.WriteLine();
                }

            }
            return velocity_profiles;
        }

        /// <summary>
        /// A missing key gives def_value; a present but non-numeric value makes Convert.ToInt32
        /// throw.
        /// </summary>
        int GetIntField(GeometryBase geom, string name, int def_value)
        {
            int rt = def_value;
            string att = geom.GetUserString(name);
            if (att != null)
            {
                rt = Convert.ToInt32(att);
            }
            return rt;
        }

        /// <summary>
        /// Loops over meshes but reads settings from i_meshes at the same index, so both lists must
        /// line up. Defaults are 1 layer and refinement 1 to 1.
        /// </summary>
        void MakeLayers()
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                string ffname1 = string.Format("1_patch-{0}-surfaceLayers", STL_MeshName(i));
                MakeEntry(ffname1, GetIntField(i_meshes[i], "cfd_layers", 1));
                ffname1 = string.Format("1_patch-{0}-refinementSurfaces", STL_MeshName(i));
                MakeEntry(ffname1, GetIntField(i_meshes[i], "cfd_min_refine", 1), GetIntField(i_meshes[i], "cfd_max_refine", 1));
            }
        }


        void MakeFeatureEdgesIncludedAngle()
        {
            MakeEntry("1_featureEdgesIncludedAngle", featureEdgesIncludedAngle);
        }
        /// <summary>
        /// Lists probed meshes as "1:name" items separated by spaces; with no probed mesh the
        /// patches value is empty. Indexes mesh_probe by meshes, so both must have the same length.
        /// </summary>
        void MakeSamplePatches()
        {
            string val = string.Empty;
            int count = 0;
            for (int i = 0; i < meshes.Count; i++)
            {
                if (mesh_probe[i])
                { 
                    count++;
                    val += "\"1:" + STL_MeshName(i) + "\" ";
                }
            }
            MakeEntry("numberOfSurfaceSamples", 1);
            MakeEntry("1_surfaceSample-fields", "p");
            // Stored without the leading space MakeEntry adds.
            mfile_dict["1_surfaceSample-patches"] = val;
        }
        /// <summary>
        /// One box per mesh, the mesh box in the solver frame enlarged by 0.05 m, at level 1;
        /// refinement_level is not used.
        /// </summary>
        void MakeRefinementRegions() 
        {
            int numRefinements = 0;
            if(!make_refinement_regions) 
            {
                MakeEntry("1_numberOfRefinementRegions", numRefinements);
                return;
            }
            int level = 1;
            xFormObjects(GetScaleRotateXForm());
            // Keys are numbered from 1, e.g. two meshes give 1_refinementRegion-1_... and
            // 1_refinementRegion-2_..., and the count written after the loop is 2.
            for(int i = 1; i <= (meshes.Count); i++) 
            {
                BoundingBox bb = meshes[i-1].GetBoundingBox(true);
                bb.Inflate(0.05);
                string localKey = "1_refinementRegion-" + i + "_box-max";
                MakeEntry(localKey, bb.Max);
                localKey = "1_refinementRegion-" + i + "_box-min";
                MakeEntry(localKey, bb.Min);
                localKey = "1_refinementRegion-" + i + "_level";
                MakeEntry(localKey, level);
                localKey = "1_refinementRegion-" + i + "_mode";
                MakeEntry(localKey, "inside");
                localKey = "1_refinementRegion-" + i + "_type";
                MakeEntry(localKey, "box");
            }
            xFormObjects(GetScaleRotate_InvXForm());
            MakeEntry("1_numberOfRefinementRegions", meshes.Count);
        }
        /// <summary>
        /// Calls MakeWindTunnel_Meters, which also sets mReferencePoint, so this must run before
        /// 1_internalPoint is written.
        /// </summary>
        void MakeWindTunnelBox()
        {
            var bb = this.MakeWindTunnel_Meters();
            MakeEntry("boundingBox", "yes");
            MakeEntry("boundingBox-point1", bb.Min);
            MakeEntry("boundingBox-point2", bb.Max);
        }
        /// <summary>
        /// All meshes plus the tunnel floor z_min are walls; the other tunnel sides are not listed.
        /// </summary>
        void MakeWalls()
        {
            string val = string.Empty;
            for (int i = 0; i < mesh_names.Count; i++)
            {
                val += "\"" + STL_MeshName(i) + "\"  ";
            }
            val += " \"z_min\"";
            mfile_dict["1_wall"] = val;
        }
        void MakeProbes()
        {
            MakeEntry("numberOfProbes", 0);
        }

        string GetSTL_Path()
        {
            return path + @"\STL";
        }
        void MakeSTL_Path()
        { 
            MakeEntry("1_filePath", GetSTL_Path());
        }
        /// <summary>
        /// Exports each valid mesh as stl_obj_N.stl, N counting from 1 by list position, skipping
        /// null or invalid meshes without stopping. Returns true in every case.
        /// </summary>
        bool Write_STL_Files(string stl_path, List<Mesh> st_meshes)
        {
            // make sure directory exists
            if (!Directory.Exists(stl_path))
            {
                Directory.CreateDirectory(stl_path);
            }

            // Export goes through the active Rhino document: each mesh is added, made the only
            // selection, exported by a scripted command, then deleted.
            var rObjects = Rhino.RhinoDoc.ActiveDoc.Objects;
            for (int i = 0; i < st_meshes.Count; i++)
            {
                if (st_meshes[i] == null || !st_meshes[i].IsValid) continue;

                string filename = stl_path + @"\" + string.Format("stl_obj_{0}.stl", i+1);   // just to make sure that we do not have space in the name
                System.Guid tag = rObjects.AddMesh(st_meshes[i]);
                rObjects.UnselectAll();
                rObjects.Select(tag);
                // The leading dash runs Export without dialogs and _Enter accepts its default
                // options; the quotes allow spaces in the path.
                Rhino.RhinoApp.RunScript("-_Export \"" + filename + "\" _Enter", false);
                rObjects.Delete(tag, true);
            }
            return true;
        }

        /// <summary>
        /// Exports the meshes in their current frame as STL_MeshName(i).stl after deleting earlier
        /// files whose names contain .stl. Stops with false at the first null or invalid mesh;
        /// files already written stay.
        /// </summary>
        bool Write_STL_Files()
        {
            string stl_path = GetSTL_Path();
           
            // make sure directory exists and clean out existing files....
            if (!Directory.Exists(stl_path))
            {
                Directory.CreateDirectory(stl_path);
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(stl_path);
                foreach (FileInfo file in di.GetFiles())
                {
                    if (file.Name.Contains(".stl"))
                        file.Delete();
                }
            }

            var rObjects = Rhino.RhinoDoc.ActiveDoc.Objects;
            for (int i = 0; i < meshes.Count; i++)
            {
                if (meshes[i] == null || !meshes[i].IsValid) return false;

                string filename = stl_path + @"\"  + STL_MeshName(i) + ".stl";
                System.Guid tag = rObjects.AddMesh(meshes[i]);
                rObjects.UnselectAll();
                rObjects.Select(tag);
                Rhino.RhinoApp.RunScript("-_Export \"" + filename + "\" _Enter", false);
                rObjects.Delete(tag, true); 
            }
            return true;
        }

        /// <summary>
        /// Example: ProjectName Project at 45 degrees gives path\Project_45.tcfd; the angle rounds
        /// as in STL_MeshName.
        /// </summary>
        public string model_file_name() 
        {
            return path + @"\" + string.Format("{0}_{1}.tcfd", ProjectName, Convert.ToInt32(wt.mProfile.angle_degrees));
        }

        /// <summary>
        /// Moves the given meshes into the solver frame in place and exports them; they are not
        /// moved back, and the export result is discarded.
        /// </summary>
        public void WriteSTLFile(string stl_path, List<Mesh> obj) 
        {
         
            var xform = GetScaleRotateXForm();
            foreach (var m in obj)
            {
                if (m != null)
                {
                    m.Transform(xform);
                }
            }
            Write_STL_Files(stl_path, obj);
        }

        /// <summary>
        /// Returns 0 on success, 1 when no template.tcfd is found, 2 when a mesh cannot be
        /// exported. The models are moved into the solver frame only for STL export, sizing the
        /// streamline sphere and the refinement boxes, and are moved back on every path.
        /// </summary>
        public int WriteCFD_Model()
        {
            // Pivot first, from the untouched inputs; names next, since STL file names and patch
            // keys come from them.
            DefineRotationCenter();
            GetMeshNames_Probes();
            // Everything up to the inverse transform below works in solver metres.
            xFormObjects(GetScaleRotateXForm());
            if (!Write_STL_Files())
            {
                xFormObjects(GetScaleRotate_InvXForm());
                return 2;
            }

            // Bounds of the exported meshes in solver metres.
            BoundingBox bb = GetBoundingBox();
            // Half the diagonal is used as the radius, so the sphere reaches every corner of the
            // box, e.g. a 6 by 8 by 0 box gives radius 5.
            double diameter = bb.Diagonal.Length * 0.5;
            // A preset sphere has already been moved into the solver frame by the transform above;
            // Circle is a struct, so this copy is unaffected when the field is moved back.
            var sphere = mStreamLineSphere;
            if(!sphere.IsValid)
                sphere = new Circle(bb.Center, diameter);

            string stream_file = Write_stream_line_func(sphere, nbStreamLinePoints);
            // From here the meshes are back in the user frame; later steps that need solver
            // coordinates transform again themselves.
            xFormObjects(GetScaleRotate_InvXForm());




            // The template is looked for under common application data first, then under the
            // user's roaming application data.
            string templateFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\ixCubeCFD\template.tcfd";

            if (!File.Exists(templateFile))
            {
                templateFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\ixCubeCFD\template.tcfd";
            }

            //*** LOAD TEMPLATE INTO DICTIONARY
            mfile_dict = new Dictionary<string, string>();
            string output_file = model_file_name();

            if (File.Exists(templateFile))
            {
                // Each non-blank line is a key then a value separated by a space; leading and
                // trailing spaces are trimmed.
                string[] allLines = File.ReadAllLines(templateFile);
                foreach (var line in allLines)
                {
                    string local_line = line.TrimEnd(' ');
                    local_line = local_line.TrimStart(' ');
                    if (local_line == string.Empty) continue;
                    // Rejoining the remaining tokens with single spaces restores the original
                    // spacing, since Split keeps empty tokens between repeated spaces.
                    string[] tokens = local_line.Split(' ');
                    if (tokens.Length >= 2)
                    {
                        // The first occurrence of a key wins; a one-word line is ignored.
                        if (!mfile_dict.ContainsKey(tokens[0]))
                        {
                            string local_str = tokens[1];
                            if (tokens.Length > 2)
                            {
                                for (int i = 2; i < tokens.Length; i++)
                                {
                                    local_str += (" " + tokens[i]);
                                }
                            }
                            mfile_dict[tokens[0]] = local_str;
                        }
                    }
                }
            }
            else
            {
                // The STL files and the streamline script are already written when this is
                // returned.
                return 1;
            }

            //*** WIND TUNNEL
            MakeWindTunnelBox();
            // Reads mReferencePoint, which MakeWindTunnelBox has just set.
            MakeEntry("1_internalPoint", GetInternalPoint());

            //*** GATHER MESH NAMES
            MakePatchEntry("1_1_patchFrame");

            // *** mesh params....
            MakeEntry("1_backgroundMeshSize", mpa.MeshParams_Meters());

            MakeEntry("1_forcesProbe-patches", GetPatchName_1());

            // Writes the CSV now and stores its path as the inlet profile file.
            MakeEntry("1_inletBoundaryCondition-velocityProfileFile", GetProfileWindCSV());

            // layers
            MakeLayers();
            MakeFeatureEdgesIncludedAngle();

            // Like every Make* call, these replace template values under the same keys and add the
            // rest.
            MakeSamplePatches();
            MakeWalls();
            MakeProbes();
            // Transforms the meshes again internally, so it relies on the user frame restored
            // earlier.
            MakeRefinementRegions();

            MakeSTL_Path();
            MakeEntry("1_iterations", num_iterations);

            // Initial velocity along +X only, consistent with the rotated solver frame.
            MakeEntry("1_initialVelocity", new Point3d(wt.mProfile.wind_vb, 0, 0));
            MakeEntry("1_forcesProbe-referenceVelocity", wt.mProfile.wind_vb);

            // writing compute pressure script here......
            var cp_script = Write_cp_func();

            //*** WRITE OUT
            Write_config_file(output_file, cp_script, stream_file);

            return 0;
        }

        /// <summary>
        /// Writes one line per entry as "key" value in dictionary enumeration order; the
        /// userDefinedFunctions line, with both scripts marked afterWrite, is appended only when
        /// both paths are non-empty and ends without a newline.
        /// </summary>
        void Write_config_file(string output_file, string script_1, string script_2)
        {
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(output_file))
            {
                foreach (KeyValuePair<string, string> kvp in mfile_dict)
                {
                    string p = "\"" + kvp.Key + "\"";
                    writer.Write(p);
                    writer.Write(" ");
                    writer.Write(kvp.Value);
                    writer.WriteLine();
                }

                if (script_1 != string.Empty && script_2 != string.Empty)
                {
                    string s1 = string.Format(" \"{0}\" ", script_1);
                    string s2 = string.Format(" \"{0}\" ", script_2);
                    writer.Write("userDefinedFunctions ");
                    writer.Write(s1);
                    writer.Write("  \"afterWrite\" ");
                    writer.Write(s2);
                    writer.Write("  \"afterWrite\" ");
                }
            }
        }
        /// <summary>
        /// Starts the processor on the model file with the solver folder path\solution_name and
        /// -allrun, without waiting; results appear later under that folder.
        /// </summary>
        public void Run_Processor() 
        {
            string cfdProcessorPath = GetParaViewPath() + @"\bin\CFDProcessor";
            string dir = path + @"\" + solution_name;
            string arguments = "-setup \"" + model_file_name() + "\" -dir \"" + dir + "\" -allrun ";
            
            System.Diagnostics.Process.Start(cfdProcessorPath, arguments);
        }

        string GetParaViewPath()
        {
            return TCFD_INSTALL_DIR;
        }

        /// <summary>
        /// Opens the model file through the launcher in the install folder, without waiting.
        /// </summary>
        public void Call_TCFD()
        {
            string paraViewPath = GetParaViewPath();

            string appPath = paraViewPath + @"\bin\paraview-launcher.exe";
            string arg = "-application paraview.exe -- " + " \"" + model_file_name() + "\"";
            System.Diagnostics.Process.Start(appPath, arg);
        }

#endregion 

#region DataInterpolation
        /// <summary>
        /// Adds an arrowhead at the end of l: two points half len above and below a point len back
        /// from the tip, joined to each other and to the tip, in the vertical plane through the
        /// line. Example: tip (10,0,5), len 1, direction +X gives b (9,0,5.5) and d (9,0,4.5).
        /// </summary>
        void AddArrow(LineCurve l, List<Curve> w_profile, double len)
        {
            Vector3d dir_up = new Vector3d(0, 0, 1);
            Vector3d dir = l.PointAtEnd - l.PointAtStart;
            dir.Unitize();
            var a = l.PointAtEnd;
            var c = a - len * dir;
            var b = c + len * 0.5 * dir_up;
            var d = c - len * 0.5 * dir_up;

            w_profile.Add(new LineCurve(b, d));
            w_profile.Add(new LineCurve(b, a));
            w_profile.Add(new LineCurve(d, a));
        }
        /// <summary>
        /// Draws the wind profile in front of the tunnel: one arrowed line per sample, vb times
        /// wind_scale_factor long at height H, with the tips joined into a polyline; the set is
        /// then copied across the tunnel width. Expects the last sample to be the top one, and
        /// returns nothing for an empty profile.
        /// </summary>
        public void MakeWindProfile(BoundingBox windTunnel, double wind_scale_factor, List<Curve> wind_profile, List<Curve> wind_lines)
        {
            int num_elems = wt.mProfile.mProfile.Count;
            if(num_elems==0) return;

            // The top sample sets the reference length and the 1/5 gap, e.g. vb 10 and factor 2
            // give len 20, gap 4 and lines starting 24 before Min.X.
            double len = wt.mProfile.mProfile[num_elems-1].vb* wind_scale_factor;
            double shift_len = len * (1.0 / 5.0);
            double xval = windTunnel.Min.X - (shift_len + len);
            double miny = windTunnel.Min.Y;
            double maxy = windTunnel.Max.Y;

            // Heights are used as stored, without unit conversion.
            double maxdz = wt.mProfile.mProfile[num_elems - 1].H;
            

            int iterate = 10;
            // Ten copies shifted by width/10 each, from miny+dy up to maxy, plus the original at
            // miny: 11 rows.
            double dy = (maxy - miny) / iterate;

            Point3d pb = new Point3d(xval, miny, maxdz);
            Point3d pc = new Point3d(xval + len, miny, maxdz);
            

            List<Curve> w_profile = new List<Curve>();
            double arrow_len = len / 20.0;
            LineCurve l = new LineCurve(pb, pc);
            w_profile.Add(l);
            // wind_lines gets only the unshifted lines, without arrowheads or the tip polyline.
            wind_lines.Add(l.DuplicateCurve());
            AddArrow(l, w_profile, arrow_len);


            // Walks downward from the second-highest sample, each tip linked to the one above.
            for (int i = num_elems-2; i >= 0; i--)
            {
                double zval = wt.mProfile.mProfile[i].H;
                double vb = wt.mProfile.mProfile[i].vb * wind_scale_factor;
                Point3d p1 = new Point3d(xval + vb, miny, zval);
                LineCurve l1 = new LineCurve(new Point3d(xval, miny, zval), p1);
                w_profile.Add(l1);
                wind_lines.Add(l1.DuplicateCurve());
                AddArrow(l1, w_profile, arrow_len);

                LineCurve l2 = new LineCurve(pc, p1);
                w_profile.Add(l2);
                pc = p1;

            }
   
            wind_profile.AddRange(w_profile);
            //xform
            for (int i = 0; i < iterate; i++)
            {
                // The offset is applied along Y.
                double zval = (i + 1) * dy;
                Transform xForm = Transform.Translation(0.0, zval, 0.0);
                foreach(var curve in w_profile)
                {
                    // Copies, so w_profile keeps its original positions for the next shift.
                    var dc = (Curve)curve.Duplicate();
                    dc.Transform(xForm);
                    wind_profile.Add(dc);
                }
            }
        }
        /// <summary>
        /// Reads the streamline CSV from the last line back to line 1, skipping the header. A line
        /// with fewer than 6 fields ends the current trace and starts a new one. Points are taken
        /// back from solver metres into the user frame; velocities stay in m/s and are only
        /// turned back by the wind angle.
        /// </summary>
        public void ReadStreamlines(ref cfd_stream mstream) 
        {
            mstream.InitMinMax();
            string iter = Convert.ToString(num_iterations);
            // The file sits in the time folder named after num_iterations, under streamLines-1,
            // matching the label in the script.
            string readfile = path + @"\" + solution_name + @"\postProcessing\sets\streamLines-1\" + iter + @"\track0_U.csv";
            if (File.Exists(readfile))
            {
                var inv_xform = GetScaleRotate_InvXForm();
                var xform = GetXForm();
                cfd_streamline strm = new cfd_streamline();
                bool first = true;
                Point3d e_org = Point3d.Origin;
                Point3d e_dest = Point3d.Origin;
                string[] allLines = File.ReadAllLines(readfile);
                // The first line is the header and is never read.
                for (int i = allLines.Length-1; i >= 1; i--)
                {
                    string[] tokens = allLines[i].Split(',');
                    if (tokens.Length < 6)
                    {
                        if (strm != null)
                        {
                            if (strm.mData.Count > 0)
                            {
                                // Compared in solver coordinates, where the flow runs along +X: a
                                // trace whose first point read has larger X than its last point
                                // read is flipped.
                                if (e_org.X > e_dest.X)
                                {
                                    strm.flip();
                                }
                                mstream.mStreams.Add(strm);
                            }
                        }

                        strm = new cfd_streamline();
                        first = true;
                        continue;
                    }

                    // Columns 0 to 2 hold the point in solver metres and 3 to 5 the velocity.
                    Point3d pt = new Point3d(Convert.ToDouble(tokens[0], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[1], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[2], CultureInfo.InvariantCulture));
                    if (first)
                    {
                        first = false;
                        e_org = pt;
                    }
                    else
                    {
                        e_dest = pt;
                    }

                    // Undoes the scale, the rotation and the pivot.
                    pt.Transform(inv_xform);

                    Vector3d vel = new Vector3d(Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[4], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[5], CultureInfo.InvariantCulture));
                    // Velocity needs only the rotation; the speed used for the min and max is
                    // unchanged by it.
                    vel.Transform(xform);

                    double speed = vel.Length;
                    mstream.MinMax(speed);
                    strm.mPoly.Add(pt);
                    strm.mData.Add(vel);
                    strm.mU.Add(speed);
                }
                if (strm != null)
                {
                    if (strm.mData.Count > 0)
                    {
                        if (e_org.X > e_dest.X)
                        {
                            strm.flip();
                        }
                        mstream.mStreams.Add(strm);
                    }
                }
            }
        }

        /// <summary>
        /// Loads pressure coefficient samples into myResultPoint, myResultPressure and the RTree in
        /// the user frame. The lists and tree are reset even when the file is missing, and false is
        /// returned then.
        /// </summary>
        public  bool Read_Cp_SolutionData() 
        {
            mResultTreeData = new RTree();

            myResultPoint = new List<Point3d>();
            myResultPressure = new List<double>();
            var inv_xform = GetScaleRotate_InvXForm();
            string iter = Convert.ToString(num_iterations);
            // The path matches the sampleCp function written by Write_cp_func and the time folder
            // named after num_iterations.
            string readfile = path+@"\" + solution_name + @"\postProcessing\sampleCp\"+ iter + @"\static(p)_coeff_surfaceSet.raw";
            if (File.Exists(readfile))
            {
                    string[] allLines = File.ReadAllLines(readfile);
                    foreach (var line in allLines)
                    {
                        // Any line containing # is skipped as a comment.
                        if (line.Contains("#"))
                        {
                            continue;
                        }

                        // Fields must be separated by single spaces: x, y, z, then the value;
                        // shorter lines are skipped.
                        string[] tokens = line.Split(' ');
                        if (tokens.Length < 4)
                        {
                            continue;
                        }
                        Point3d pt = new Point3d(Convert.ToDouble(tokens[0], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[1], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[2], CultureInfo.InvariantCulture));
                        pt.Transform(inv_xform);

                        double pressure = Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture);
                        // The tree id is the index the value gets in the lists just below.
                        mResultTreeData.Insert(pt, myResultPressure.Count);
                        myResultPressure.Add(pressure);
                        myResultPoint.Add(pt);
                    }
                    return true;
                }
            return false;
        }


        /// <summary>
        /// Same as Read_Cp_SolutionData but for the surfaceSample-0 pressure output, with each
        /// value multiplied by 1.25.
        /// </summary>
        public bool Read_P_SolutionData()
        {
            mResultTreeData = new RTree();

            myResultPoint = new List<Point3d>();
            myResultPressure = new List<double>();
            var inv_xform = GetScaleRotate_InvXForm();
            string iter = Convert.ToString(num_iterations);
            string readfile = path + @"\" + solution_name + @"\postProcessing\surfaceSample-0\" + iter + @"\p_surfacesSet.raw";
            if (File.Exists(readfile))
            {
                string[] allLines = File.ReadAllLines(readfile);
                foreach (var line in allLines)
                {
                    if (line.Contains("#"))
                    {
                        continue;
                    }

                    string[] tokens = line.Split(' ');
                    if (tokens.Length < 4)
                    {
                        continue;
                    }

                    Point3d pt = new Point3d(Convert.ToDouble(tokens[0], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[1], CultureInfo.InvariantCulture), Convert.ToDouble(tokens[2], CultureInfo.InvariantCulture));
                    pt.Transform(inv_xform);

                    double pressure = Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture);
                    pressure *= 1.25;
                    mResultTreeData.Insert(pt, myResultPressure.Count);
                    myResultPressure.Add(pressure);
                    myResultPoint.Add(pt);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Barycentric coordinates of Q in the 2D triangle s1 s2 s3; false when det, twice the
        /// signed area, is near zero. Example: s1 (0,0), s2 (1,0), s3 (0,1), Q (0.25,0.25) give det
        /// 1 and e1 0.5, e2 0.25, e3 0.25, summing to 1.
        /// </summary>
        private bool BaricentricCoords(double s1x, double s1y, double s2x, double s2y, double s3x, double s3y,
                                double Qx, double Qy,
                                ref double e1, ref double e2, ref double e3)
        {
            double det = (s2x - s1x) * s3y + (s1y - s2y) * s3x + s1x * s2y - s1y * s2x;
            if (Math.Abs(det) < 1e-10)  return false;
            e1 = ((s2x - Qx) * s3y + (Qy - s2y) * s3x + Qx * s2y - Qy * s2x) / det;

            det = (s2x - s1x) * s3y + (s1y - s2y) * s3x + s1x * s2y - s1y * s2x;
            if (Math.Abs(det) < 1e-10) return false;
            e2 = -((s1x - Qx) * s3y + (Qy - s1y) * s3x + Qx * s1y - Qy * s1x) / det;

            det = (s2x - s1x) * s3y + (s1y - s2y) * s3x + s1x * s2y - s1y * s2x;
            if (Math.Abs(det) < 1e-10) return false;
            e3 = ((s1x - Qx) * s2y + (Qy - s1y) * s2x + Qx * s1y - Qy * s1x) / det;

            return true;
        }

        /// <summary>
        /// Frame matrix from three points: origin pa, X along pa to pb, Z along the triangle
        /// normal, Y as Z cross X; its columns map local coordinates to world. Returns
        /// Transform.Unset when points coincide or are collinear.
        /// </summary>
        private Transform GetXForm(Point3d pa, Point3d pb, Point3d pc) 
        {
            Transform xInit = Transform.Unset;
            double toll = 1e-12;
            Vector3d bc = new Vector3d(pb - pa);
            Vector3d ac = new Vector3d(pc - pa);
            Vector3d cross_p = Vector3d.CrossProduct(bc, ac);
            // Replaces ac by a vector in the plane perpendicular to bc, making the three axes
            // orthogonal.
            ac = Vector3d.CrossProduct(cross_p, bc);
            if (bc.Length < toll) return xInit;
            if (ac.Length < toll) return xInit;
            if (cross_p.Length < toll) return xInit;
            bc.Unitize();
            ac.Unitize();
            cross_p.Unitize();

            Transform p = new Transform(1.0);
            p[0, 0] = bc.X;
            p[1, 0] = bc.Y;
            p[2, 0] = bc.Z;
            p[3, 0] = 0.0;

            p[0, 1] = ac.X;
            p[1, 1] = ac.Y;
            p[2, 1] = ac.Z;
            p[3, 1] = 0.0;

            p[0, 2] = cross_p.X;
            p[1, 2] = cross_p.Y;
            p[2, 2] = cross_p.Z;
            p[3, 2] = 0.0;


            p[0, 3] = pa.X;
            p[1, 3] = pa.Y;
            p[2, 3] = pa.Z;
            p[3, 3] = 1.0;

            return p;
        }

        /// <summary>
        /// First relation whose iSolidMesh equals solid_mesh under ==, or null.
        /// </summary>
        private Mesh_Solid_Surface_Relation GetMeshRelation(Mesh solid_mesh) 
        {

            foreach (var mesh in mesh_relations)
            {
                if (mesh.iSolidMesh == solid_mesh)
                {
                    return mesh;
                }
            }
            return null;
        }

        private double DistanceSquared(Point3d pv, Point3d pa)
        {
            double xv = pa.X - pv.X;
            double yv = pa.Y - pv.Y;
            double zv = pa.Z - pv.Z;

            return (xv * xv + yv * yv + zv * zv);
        }
        /// <summary>
        /// Fills vertices that got no samples (count 0) from neighbouring face corners that did:
        /// each such corner adds its mean to the sum and 1 to the count, once per shared face, e.g.
        /// a corner with sum 6 and count 2 adds 3. Vertices filled earlier in the loop already
        /// count for later ones; an error leaves that vertex as it was.
        /// </summary>
        void SpreadValues(Mesh m, List<double> mParams, List<int> mCount)
        {
            for (int i = 0; i < mParams.Count; i++)
            {
                if (mCount[i] == 0)
                {
                    try
                    {
                        int[] faces = m.Vertices.GetVertexFaces(i);
                        for (int j = 0; j < faces.Length; j++)
                        {
                            var f = m.Faces[faces[j]];
                            if (mCount[f.A] > 0)
                            {
                                mParams[i] += (mParams[f.A] / mCount[f.A]);
                                mCount[i]++;
                            }
                            if (mCount[f.B] > 0)
                            {
                                mParams[i] += (mParams[f.B] / mCount[f.B]);
                                mCount[i]++;
                            }
                            if (mCount[f.C] > 0)
                            {
                                mParams[i] += (mParams[f.C] / mCount[f.C]);
                                mCount[i]++;
                            }
                            if (f.IsQuad && mCount[f.D] > 0)
                            {
                                mParams[i] += (mParams[f.D] / mCount[f.D]);
                                mCount[i]++;
                            }
                        }

                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Turns sums into means where the count is positive; zero-count entries keep their value.
        /// </summary>
        void ComputeMeanValues(List<double> mParams, List<int> mCount)
        {
            for (int i = 0; i < mParams.Count; i++)
            {
                if (mCount[i] > 0)
                {
                    mParams[i] = mParams[i] / mCount[i];
                }
            }

        }
        /// <summary>
        /// For each sample within toll of the mesh, adds its value to the sums and counts of the
        /// vertices of the component hit; mParams and mCount need one entry per mesh vertex, and
        /// ComputeMeanValues then gives the means.
        /// </summary>
        void InterpolateDataWithSearchMin(Mesh m, List<double> mParams, List<int> mCount,double toll)
        {
            for (int i = 0; i < myResultPoint.Count; i++)
            {
                // Null when no point of the mesh lies within toll, and the sample is skipped.
                MeshPoint c_point = m.ClosestMeshPoint(myResultPoint[i], toll);
                if (c_point != null)
                {
                    switch (c_point.ComponentIndex.ComponentIndexType)
                    {
                        case ComponentIndexType.MeshVertex:
                            mParams[c_point.ComponentIndex.Index] += myResultPressure[i];
                            mCount[c_point.ComponentIndex.Index]++;
                            break;

                        // A topology vertex can stand for several coincident mesh vertices; each
                        // gets the sample.
                        case ComponentIndexType.MeshTopologyVertex:
                            int[] vertex_indices = m.TopologyVertices.MeshVertexIndices(c_point.ComponentIndex.Index);
                            for(int j=0; j< vertex_indices.Length; j++)
                            {
                                mParams[vertex_indices[j]] += myResultPressure[i];
                                mCount[vertex_indices[j]]++;
                            }
                            break;

                        // An edge hit feeds every mesh vertex at both of its ends.
                        case ComponentIndexType.MeshTopologyEdge:
                            var top_edge = m.TopologyEdges.GetTopologyVertices(c_point.ComponentIndex.Index);
                            int[] vertex_ind_I = m.TopologyVertices.MeshVertexIndices(top_edge.I);
                            for (int j = 0; j < vertex_ind_I.Length; j++)
                            {
                                mParams[vertex_ind_I[j]] += myResultPressure[i];
                                mCount[vertex_ind_I[j]]++;
                            }

                            int[] vertex_ind_j = m.TopologyVertices.MeshVertexIndices(top_edge.J);
                            for (int j = 0; j < vertex_ind_j.Length; j++)
                            {
                                mParams[vertex_ind_j[j]] += myResultPressure[i];
                                mCount[vertex_ind_j[j]]++;
                            }
                            break;

                        // A face hit feeds all three or four corners.
                        case ComponentIndexType.MeshFace:
                            var face = m.Faces[c_point.ComponentIndex.Index];
                            mParams[face.A] += myResultPressure[i];
                            mCount[face.A]++;

                            mParams[face.B] += myResultPressure[i];
                            mCount[face.B]++;

                            mParams[face.C] += myResultPressure[i];
                            mCount[face.C]++;

                            if (face.IsQuad)
                            {
                                mParams[face.D] += myResultPressure[i];
                                mCount[face.D]++;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Plane-to-world matrix with the axes as columns and the origin as translation; its
        /// inverse gives plane coordinates in which Z is the distance from the plane.
        /// </summary>
        private Transform MakeXFormFromPlane(Plane p)
        {
            Transform xForm = Transform.Identity;
            xForm.M03 = p.Origin.X; xForm.M13 = p.Origin.Y; xForm.M23 = p.Origin.Z;
            xForm.M00 = p.XAxis.X; xForm.M10 = p.XAxis.Y; xForm.M20 = p.XAxis.Z;
            xForm.M01 = p.YAxis.X; xForm.M11 = p.YAxis.Y; xForm.M21 = p.YAxis.Z;
            xForm.M02 = p.ZAxis.X; xForm.M12 = p.ZAxis.Y; xForm.M22 = p.ZAxis.Z;
            return xForm;
        }
        /// <summary>
        /// Accumulator shared by treeSearch and planeSearch and reset by their callers, so only one
        /// search may run on an instance at a time.
        /// </summary>
        private double _m_value;
        private int _m_counter;
        /// <summary>
        /// RTree callback: adds the found sample's value to the sum and counts it.
        /// </summary>
        public  void treeSearch(Object sender, EventArgs e)
        {
            int localIndex = ((RTreeEventArgs)e).Id;

            _m_value += myResultPressure[localIndex];
            _m_counter++;
        }

        /// <summary>
        /// Search plane for a face: normal from (pb-pa) cross (pc-pa), origin moved from the face
        /// centre by boffset along it, normal reversed when boffset is negative. The radius is the
        /// shortest distance from the centre to the three points, e.g. 1.0, 0.8 and 1.2 give 0.8.
        /// </summary>
        private cfd_search_plane MakePlane(Point3d center, Point3d pa, Point3d pb, Point3d pc, double boffset)
        {

            Vector3d ab = pb - pa;
            Vector3d ac = pc - pa;
            Vector3d normal = Vector3d.CrossProduct(ab, ac);

            normal.Unitize();

            Vector3d disp = normal * boffset;

            double flip = boffset < 0.0 ? -1.0 : 1.0;

            Point3d pnew = center + disp;
            
            cfd_search_plane search_plane = new cfd_search_plane();
            search_plane.plane = new Plane(pnew, normal*flip);
            double len_a = center.DistanceTo(pa);
            double len_b = center.DistanceTo(pb);
            double len_c = center.DistanceTo(pc);
            search_plane.radius = len_a > len_b ? len_b : len_a;
            search_plane.radius = search_plane.radius > len_c ? len_c : search_plane.radius;

            return search_plane;
        }
        /// <summary>
        /// Builds the search plane and the face outline in that plane's coordinates, closed by
        /// repeating the first corner; a quad's plane comes from corners A, C and D. When the plane
        /// matrix cannot be inverted the outline is not filled in.
        /// </summary>
        private cfd_search_plane GetFacePlane(Mesh m, int faceIndex, double boffset)
        {
            cfd_search_plane search_plane;
            Point3d center = m.Faces.GetFaceCenter(faceIndex);
            

            MeshFace face = m.Faces[faceIndex];

            Point3d pA = new Point3d(m.Vertices[face.A]);
            Point3d pB = new Point3d(m.Vertices[face.B]);
            Point3d pC = new Point3d(m.Vertices[face.C]);

            if (face.IsQuad)
            {
                Point3d pD = new Point3d(m.Vertices[face.D]);
                search_plane = MakePlane(center, pA, pC, pD, boffset);
                Transform xForm = MakeXFormFromPlane(search_plane.plane);

                // inv_t is kept so planeSearch can map samples into the same coordinates as the
                // outline.
                if (xForm.TryGetInverse(out search_plane.inv_t))
                {
                    search_plane.mpoly = new Point3d[5];
                    pA.Transform(search_plane.inv_t);
                    search_plane.mpoly[0] = pA;
                    pB.Transform(search_plane.inv_t);
                    search_plane.mpoly[1] = pB;
                    pC.Transform(search_plane.inv_t);
                    search_plane.mpoly[2] = pC;
                    pD.Transform(search_plane.inv_t);
                    search_plane.mpoly[3] = pD;
                    search_plane.mpoly[4] = search_plane.mpoly[0];
                }
            }
            else
            {
                search_plane = MakePlane(center, pA, pB, pC, boffset);
                Transform xForm = MakeXFormFromPlane(search_plane.plane);

                if (xForm.TryGetInverse(out search_plane.inv_t))
                {
                    search_plane.mpoly = new Point3d[4];
                    pA.Transform(search_plane.inv_t);
                    search_plane.mpoly[0] = pA;
                    pB.Transform(search_plane.inv_t);
                    search_plane.mpoly[1] = pB;
                    pC.Transform(search_plane.inv_t);
                    search_plane.mpoly[2] = pC;
                    search_plane.mpoly[3] = search_plane.mpoly[0];
                }
            }

            return search_plane;

        }

        /// <summary>
        /// Even-odd crossing test in X and Y only; Z is ignored. A ray toward +X toggles the result
        /// at each edge it crosses, e.g. the closed unit square with (0.5, 0.5) is crossed once, at
        /// the edge X = 1, so the point is inside.
        /// </summary>
        private bool PolyInside(Point3d[] xp, Point3d x )
        {

            int polySides = xp.Length;
            bool inside = false;

            for (int i = 0, j = polySides - 1; i < polySides; j = i++)
            {
                // The half-open Y test skips horizontal edges, including the closing repeat of the
                // first corner, so the division never sees equal Y values.
                if (((xp[i].Y <= x.Y && x.Y < xp[j].Y) ||
                    (xp[j].Y <= x.Y && x.Y < xp[i].Y)) &&
                    (x.X < (xp[j].X - xp[i].X) * (x.Y - xp[i].Y) / (xp[j].Y - xp[i].Y) + xp[i].X))
                {
                    inside = !inside;
                }
            }

            return inside;
        }


        /// <summary>
        /// RTree callback for face sampling: accepts a sample only if it lies within 1% of
        /// _mesh_offset_distance of the plane and inside the face outline, and keeps the accepted
        /// value of largest magnitude, e.g. -0.4 over 0.3.
        /// </summary>
        public void planeSearch(Object sender, EventArgs e)
        {
            double toll = _mesh_offset_distance * 0.01;
            var args = (RTreeEventArgs)e;
            var search_plane = (cfd_search_plane)args.Tag;
            if (search_plane.mpoly == null) return;
            Point3d pOnPlane = myResultPoint[args.Id];
            if (Math.Abs(search_plane.plane.DistanceTo(pOnPlane)) < toll)
            {
                // Into plane coordinates so PolyInside can compare X and Y with the outline.
                pOnPlane.Transform(search_plane.inv_t);
                if (PolyInside(search_plane.mpoly, pOnPlane))
                {
                    
                    _m_value = Math.Abs(myResultPressure[args.Id])> Math.Abs(_m_value) ? myResultPressure[args.Id] : _m_value;
                    // The count stays 1, so the later division leaves the kept value as it is.
                    _m_counter = 1;
                }
            }
        }
        /// <summary>
        /// Value on one face: 0 when no sample falls on it, otherwise the largest-magnitude sample
        /// found in the sphere around the plane origin.
        /// </summary>
        private double InterpolateDataOnFaces(Mesh m, int faceIndex, double toll, double boffset)
        {
            _m_value = 0.0;
            _m_counter = 0;
            cfd_search_plane search_plane = GetFacePlane(m, faceIndex, boffset);

            Sphere sp = new Sphere(search_plane.plane.Origin, search_plane.radius);
            mResultTreeData.Search(sp, planeSearch, search_plane);

            if (_m_counter > 0)
            {
                _m_value /= _m_counter;
            }

            
            return _m_value;
        }

        /// <summary>
        /// Mean of all samples within toll of the vertex and of each connected vertex, each point
        /// pushed by boffset along its vertex normal; a sample near two of those points counts
        /// twice. Needs vertex normals.
        /// </summary>
        private double InterpolateDataOnVertices(Mesh m, int vertex, double toll, double boffset)
        {
            _m_value = 0.0;
            _m_counter = 0;
            Point3d vp = new Point3d(m.Vertices[vertex]);
            var normal = new Vector3d(m.Normals[vertex]) * boffset;
            var pnt_offset = vp + normal;

            Sphere sp = new Sphere(pnt_offset, toll);
            mResultTreeData.Search(sp, treeSearch);
            var connectedVertices = m.Vertices.GetConnectedVertices(vertex);
            for(int i=0; i< connectedVertices.Length; i++)
            {
                var connectVertex = new Point3d(m.Vertices[connectedVertices[i]]);
                normal = new Vector3d(m.Normals[connectedVertices[i]]) * boffset;
                pnt_offset = connectVertex + normal;
                sp = new Sphere(pnt_offset, toll);
                mResultTreeData.Search(sp, treeSearch);

            }
            if (_m_counter > 0)
            {
                _m_value /= _m_counter;
            }
            return _m_value; 
        }

        /// <summary>
        /// One value per face, sampled on the face's own plane and multiplied by scale_factor;
        /// mParams needs one entry per face.
        /// </summary>
        void InterpolateDataWith_RTREE(Mesh m, List<double> mParams, double toll, double scale_factor)
        {
            m.Normals.ComputeNormals();
            m.FaceNormals.ComputeFaceNormals();
            for (int i = 0; i < m.Faces.Count; i++)
            {
                double val = InterpolateDataOnFaces(m, i, toll, 0.0);
                mParams[i] = val * scale_factor;
            }
        }

        /// <summary>
        /// Mean of the nonzero values over faces connected within 90 degrees. When all of them are
        /// zero it recurses into those neighbours and returns the first nonzero value. Each face is
        /// entered once per search, so a region with no values at all gives 0.
        /// </summary>
        private double SpreadDataOverFace(Mesh m, int faceIndex, List<double> mParams, HashSet<int> visited)
        {
            // visited blocks re-entry, which also ends the recursion around closed loops of faces.
            if (!visited.Add(faceIndex)) return 0.0;
            double toll = 1e-16;
            double radians = 90 * (Math.PI/180.0);
            int[] faces_index = m.Faces.GetConnectedFaces(faceIndex, radians, false);
            double mean = 0.0;
            int counter = 0;
            for (int i = 0; i < faces_index.Length; i++)
            { 
                double val = mParams[faces_index[i]];
                if (Math.Abs(val) > toll)
                {
                    mean += val;
                    counter++;
                }
            }
            if (counter > 0)
            {
                return mean / counter;
            }
            else
            {

                for (int i = 0; i < faces_index.Length; i++)
                {
                    double val = SpreadDataOverFace(m, faces_index[i], mParams, visited);
                    if (Math.Abs(val) > toll)
                    {
                        return val;
                    }
                }
            }

            return 0.0;
        }
        /// <summary>
        /// Field for a closed mesh: face values sampled on the faces, gaps filled from neighbours,
        /// then each vertex given the mean of its nonzero adjacent faces. The result, one double
        /// per vertex, goes into the mesh's UserDictionary under field_name.
        /// </summary>
        void InterpolateSolidSolutionData(Mesh m, string field_name, double scale_factor)
        {

            double offset_toll = 1e-16;
            double toll = _mesh_offset_distance * 0.5;
            int NP = m.Vertices.Count;
            int NM = m.Faces.Count;

            var pt_values = new List<double>();
            var mValues = new List<double>();
            for (int i = 0; i < NM; i++) mValues.Add(0.0);

            InterpolateDataWith_RTREE(m, mValues, toll, scale_factor);

            // Faces filled here feed later faces in the same pass, since mValues is updated in
            // place.
            for (int i = 0; i < NM; i++)
            {
                if (Math.Abs(mValues[i]) < offset_toll)
                {
                    double val = SpreadDataOverFace(m, i, mValues, new HashSet<int>());
                    mValues[i] = val;
                }

            }

            // Example: a vertex on faces holding 2, 0 and 4 gets 3; all zero gives 0.
            for (int i = 0; i < NP; i++)
            {
                double val = 0.0;
                int counter = 0;
                int[] faces_index = m.Vertices.GetVertexFaces(i);
                for (int j = 0; j < faces_index.Length; j++)
                {
                    if (Math.Abs(mValues[faces_index[j]]) > offset_toll)
                    {
                        val += mValues[faces_index[j]];
                        counter++;
                    }
                }
                if (counter > 0)
                {
                    val /= counter;
                }
                pt_values.Add(val);
            }

            // Replaces any earlier list under the same name.
            m.UserDictionary.Set(field_name, pt_values);

        }
        /// <summary>
        /// For single-sided surfaces: the value on the face minus the value on a parallel plane
        /// _mesh_offset_distance behind it against the corner normal, the thickness
        /// Compute_Final_Meshes gives these meshes. Example: 0.6 on the face and -0.2 behind give
        /// 0.8 before scaling.
        /// </summary>
        void InterpolateSurfaceDataWith_RTREE(Mesh m, List<double> mParams, double toll, double scale_factor)
        {
            double offset_toll = 0.1;
            m.Normals.ComputeNormals();
            m.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < m.Faces.Count; i++)
            {
                double val_pos = InterpolateDataOnFaces(m, i, offset_toll, 0.0);
                double val_neg = InterpolateDataOnFaces(m, i, offset_toll, -_mesh_offset_distance);
                mParams[i] = (val_pos - val_neg) * scale_factor;

            }
        }
        /// <summary>
        /// Same three stages as InterpolateSolidSolutionData, with the two-sided difference as face
        /// values.
        /// </summary>
        void InterpolateSurfaceSolutionData(Mesh m, string field_name, double scale_factor)
        {

            double offset_toll = 1e-16;
            double toll = _mesh_offset_distance * 0.1;
            int NP = m.Vertices.Count;
            int NM = m.Faces.Count;

            var pt_values = new List<double>();
            var mValues = new List<double>();
            for (int i = 0; i < NM; i++) mValues.Add(0.0);

            InterpolateSurfaceDataWith_RTREE(m, mValues, toll, scale_factor);

            for (int i = 0; i < NM; i++)
            {
                if (Math.Abs(mValues[i]) < offset_toll)
                {
                    double val = SpreadDataOverFace(m, i, mValues, new HashSet<int>());
                    mValues[i] = val;
                }

            }

            for (int i = 0; i < NP; i++)
            {
                double val = 0.0;
                int counter = 0;
                int[] faces_index = m.Vertices.GetVertexFaces(i);
                for (int j = 0; j < faces_index.Length; j++)
                {
                    if (Math.Abs(mValues[faces_index[j]]) > offset_toll)
                    {
                        val += mValues[faces_index[j]];
                        counter++;
                    }
                }
                if (counter > 0)
                {
                    val /= counter;
                }
                pt_values.Add(val);
            }

            m.UserDictionary.Set(field_name, pt_values);

        }
        /// <summary>
        /// Fills field_name on every probed input mesh; single-sided ones take the two-sided
        /// difference, the others the directly sampled values. Needs a Read_*_SolutionData call
        /// first and the meshes in the user frame.
        /// </summary>
        public void InterpolateSolutionData(string field_name, double scale_factor)
        {


            for (int i = 0; i < i_meshes.Count; i++) 
            {
                bool probe = false;
                var pprobe = i_meshes[i].GetUserString("cfd_probe");
                if (pprobe != null)
                {
                    probe = Convert.ToBoolean(pprobe);
                }

                bool single_side = false;
                var psingle_side = i_meshes[i].GetUserString("cfd_single_side");
                if (psingle_side != null)
                {
                    single_side = Convert.ToBoolean(psingle_side);
                }

                if (probe)
                {
                    if (single_side)
                    {
                        InterpolateSurfaceSolutionData(i_meshes[i], field_name, scale_factor);
                    }
                    else
                    {
                        InterpolateSolidSolutionData(i_meshes[i], field_name, scale_factor);
                    }
                }

            }
        }

        /// <summary>
        /// Returns reference_val over the stored value at the first probed-mesh vertex within 0.01
        /// of pnt (squared distance below 0.0001) whose value is nonzero, e.g. 1.0 over -0.5 gives
        /// -2. Returns 1 when no such vertex is found or the field is missing.
        /// </summary>
        public double DetectScaleFactor(string field_name, Point3d pnt,  double reference_val)
        {
            double toll =  0.0001;
            double scale_factor = 1.0;
            for (int i = 0; i < i_meshes.Count; i++)
            {
                bool probe = false;
                var pprobe = i_meshes[i].GetUserString("cfd_probe");
                if (pprobe != null)
                {
                    probe = Convert.ToBoolean(pprobe);
                }

                if (probe)
                {

                    Object temp;
                    // Expects the List<double> stored by InterpolateSolutionData, one entry per
                    // vertex.
                    i_meshes[i].UserDictionary.TryGetValue(field_name, out temp);
                    var pt_values = (List<double>)temp;
                    if (pt_values != null)
                    {
                        for (int j = 0; j < i_meshes[i].Vertices.Count; j++)
                        {
                            Point3d mP = new Point3d(i_meshes[i].Vertices[j]);
                            double val = pt_values[j];
                            if (pnt.DistanceToSquared(mP) < toll)
                            {
                                if (Math.Abs(val) > 0.0)
                                {
                                    scale_factor = reference_val / val;
                                    return scale_factor;
                                }
                            }
                        }
                    }
                }
            }
            return scale_factor;
        }

#endregion
    }
}
