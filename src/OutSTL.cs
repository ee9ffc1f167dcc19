/*
 * A Grasshopper component that writes STL files when its Write button is pressed. It asks the CFD
 * model input to write the mesh list input to the named file. CreateAttributes installs button
 * attributes. SolveInstance gathers the three inputs in registration order and checks the button
 * through GetUpdateButtonClick. The component has no outputs, so writing the file is its only
 * effect.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace torneRio
{
    public class OutSTL : GH_Component
    {       
        public OutSTL()
            : base("Write STL", "wstl", "Write a stl file with same transformation as CFD model", "pelreRia", "Tools")
        { 
        }

        /// <summary>
        /// Casts m_attributes to AttributesWithButtons, so this relies on CreateAttributes having
        /// installed that type; any other attributes object makes the cast throw.
        /// </summary>
        private bool GetUpdateButtonClick()
        {
            AttributesWithButtons attr = (AttributesWithButtons)m_attributes;
            return attr.Execute();
        }

        public override void CreateAttributes()
        {
            AttributesWithButtons newAtt = new AttributesWithButtons(this, attribType.a_None);
            newAtt.btnText = "Write";
            m_attributes = newAtt;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddTextParameter("FileName", "Fn", "Stl file name ", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "Mesh object to export", GH_ParamAccess.list);
            pManager.AddGenericParameter("CFD Model", "CFDm", "CFD model", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // _i steps through 0, 1 and 2 in the order the inputs are registered; any missing
            // input ends the solve before the button is checked.
            int _i = 0;
            string file_name = string.Empty;
            if (!DA.GetData(_i++, ref file_name)) return;

            List<Mesh> in_meshes = new List<Mesh>();
            if (!DA.GetDataList(_i++, in_meshes)) return;

            CFD_Model in_model = new CFD_Model();
            if (!DA.GetData(_i++, ref in_model)) return;

            if (GetUpdateButtonClick())            
                in_model.WriteSTLFile(file_name, in_meshes);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.ksnapshot_2;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5D4CA77E-DC5E-4B62-B092-422922225248"); }
        }

    }

}
