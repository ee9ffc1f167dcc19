using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Windows.Forms;

namespace torneRio
{
  public class cfd_result_data
  {
    public double p; //pressure
    public double cp; //index of pressure

    public cfd_result_data()
    {
      p = 0;
      cp = 0;
    }
  }

  /// <summary>
  /// This is to keep information for the relation
  /// of indexes between the surface mesh, that
  /// describes the wall, and the solid mesh
  /// </summary>
  public class Mesh_Relation
  {
    public Int32 wh; //0 for surf, 1 for solid
    public Int32 i; //index on the surface mesh
    public Int32 j; //index on the solid mesh.

    public Mesh_Relation(Int32 II, Int32 JJ)
    {
      i = II;
      j = JJ;
    }
  }

  /// <summary>
  /// A class to relate surface mesh to the solid mesh
  /// for cfd computation
  /// </summary>
  public class Mesh_Solid_Surface_Relation
  {
    public List<Mesh_Relation> solid_node_index;
    public Mesh iSurfMesh;
    public Mesh iSolidMesh;

    public double _mesh_offset_distance;
    private Mesh_Relation _temp_mr;

    public Mesh_Solid_Surface_Relation(double mo, Mesh isurf, Mesh iSolid)
    {
      iSurfMesh = isurf;
      iSolidMesh = iSolid;
      _mesh_offset_distance = mo;
    }

    public void treeSearch(Object sender, EventArgs e)
    {
      // Called once for each RTree hit; the last hit found overwrites the earlier ones.
      Int32 id = ((RTreeEventArgs)e).Id;
      if(0 == _temp_mr.wh) //Surface mesh search
      { 
        _temp_mr.i = id;
      }
      else //solid mesh search
      {
        _temp_mr.j = id;
      }
    }

    public bool Relate()
    {
      solid_node_index = new List<Mesh_Relation>();

      // The search radius is a quarter of the offset distance, for example 0.05 when the offset is
      // 0.2.
      double tol = _mesh_offset_distance * 0.25;
      // Surface normals are scaled by the negative offset, so the matching solid node is looked
      // for on the side opposite the normal.
      double normal_scale = -_mesh_offset_distance;
      
      RTree rt = new RTree();
      // Only solid-mesh vertices go into the tree, so both searches below return solid-mesh
      // indexes.
      for(int k = 0; k < iSolidMesh.Vertices.Count; k++ )
      {
        Point3d pp = new Point3d(iSolidMesh.Vertices[k]);
        rt.Insert(pp, k);
      }

      //for each node on surface mesh
      for(int k = 0; k < iSurfMesh.Vertices.Count; k++)
      {
        // Changes the surface mesh's own normals in place.
        Vector3f normal = iSurfMesh.Normals[k];
        normal.Unitize();
        iSurfMesh.Normals[k] = normal;

        Point3d pi = new Point3d(iSurfMesh.Vertices[k]);
        Point3d pik1 = new Point3d(iSurfMesh.Normals[k].X * normal_scale, iSurfMesh.Normals[k].Y * normal_scale, iSurfMesh.Normals[k].Z * normal_scale); //normal scaled to offset distance
        Point3d pjx = pi + pik1;
        // A new relation object is made for each node, because the added entries are stored by
        // reference.
        _temp_mr = new Mesh_Relation(-1, -1);

        //search in surface mesh
        _temp_mr.wh = 0;
        rt.Search(new Sphere(pi, tol), new EventHandler<RTreeEventArgs>(treeSearch));

        //search in solid mesh
        _temp_mr.wh = 1;
        rt.Search(new Sphere(pjx, tol), new EventHandler<RTreeEventArgs>(treeSearch));

        // A node is kept only if both searches hit something.
        if((_temp_mr.i >= 0) && (_temp_mr.j >= 0))
        {
          solid_node_index.Add(_temp_mr);
        }
      }

      // Succeeds only if every surface node found a pair; any unmatched node makes the whole
      // relation fail.
      if(solid_node_index.Count != iSurfMesh.Vertices.Count) //we should have found the corresponing indexes
      {
        return false;
      }

      return true;
    }

    private double distanceSquared(Point3f a, Point3f b)
    {
      return Math.Pow(b.X - a.X, 2.0) + Math.Pow(b.Y - a.Y, 2.0) + Math.Pow(b.Z - a.Z, 2.0);
    }

    private bool GetPointsOnSolid(Point3f pnt, out int i, out int j)
    {
      double f = 0.001;
      // Squared distance cutoff. The offset is padded by 0.001; for example an offset of 0.2 gives
      // 0.201² = 0.040401.
      double _md_2 = Math.Pow(_mesh_offset_distance + f, 2.0); 
      i = j = -1;
 
      for(int k = 0; k < iSolidMesh.Vertices.Count; k++)
      {
        double dist = distanceSquared(pnt, iSolidMesh.Vertices[k]);
        if(dist <= _md_2)
        {
          // Returns the first two solid vertices within range, in index order.
          if(i < 0)
          {
            i = k;
          }
          else
          {
            j = k;
            return true;
          }
        }
      }
      return false;
    }
  }
}
