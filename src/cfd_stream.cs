/*
 * Data holders for streamline work: cfd_streamline keeps points, vectors and scalars in lists that
 * are reversed or extended together. cfd_stream collects streamlines, joins a new one onto a
 * stored one whose end meets its start, and tracks the scalar range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

//
// Calculation support data for this project
//

///
/// The following are classes to facilitate the streamline computation
/// 

namespace torneRio
{
  public class cfd_streamline
  {
    public List<Point3d> mPoly;
    public List<Vector3d> mData;
    public List<double> mU;

    public cfd_streamline()
    {
      mPoly = new List<Point3d>();
      mData = new List<Vector3d>();
      mU = new List<double>();
    }

    public void flip()
    {
      mPoly.Reverse();
      mData.Reverse();
      mU.Reverse();
    }

    public Plane GetUpPlane(Line xaxis)
    {
      // Crossing with world Z gives a horizontal normal. For direction (1,0,0) this is (0,-1,0),
      // which is kept because cross(ry, direction) is (0,0,1). A vertical direction gives a zero
      // vector and falls back to world XY.
      Vector3d ry = Vector3d.CrossProduct(xaxis.Direction, Vector3d.ZAxis);
      if(ry.Length > 0.0)
      {
        if(Vector3d.CrossProduct(ry, xaxis.Direction).Z < 0)
          ry.Reverse();

        return new Plane(xaxis.To, ry);
      }
         
      return new Plane(xaxis.To, Vector3d.XAxis, Vector3d.YAxis);
    }
  }

  public class cfd_stream
  {
    public List<cfd_streamline> mStreams;
    public double minU, maxU;

    public cfd_stream()
    {
      mStreams = new List<cfd_streamline>();
    }

    public bool AppendData(cfd_streamline other)
    {
      double tolerance = 0.0001;

      for(int k = 0; k < this.mStreams.Count; k++)
      {
        // Squared distance is compared, so the points must lie within 0.01; both polylines need at
        // least one point, and the joint point is kept twice.
        if(mStreams[k].mPoly[mStreams[k].mPoly.Count - 1].DistanceToSquared(other.mPoly[0]) < tolerance)
        {
          this.mStreams[k].mPoly.AddRange(other.mPoly);
          this.mStreams[k].mData.AddRange(other.mData);
          this.mStreams[k].mU.AddRange(other.mU);
          return true;
        }
      }

      return false;
    }

    public void InitMinMax()
    {
      // Call this before MinMax: the sentinel values make the first value set both bounds.
      minU = 1.0e20;
      maxU = -minU;
    }

    public void MinMax(double u)
    {
      minU = Math.Min(minU, u);
      maxU = Math.Max(maxU, u);
    }
  }

  public class cfd_search_plane
  {
    public Plane plane;
    public double radius;
    public Point3d[] mpoly;
    public Transform inv_t;

    public cfd_search_plane() 
    {
      plane = Plane.Unset;
      radius = 0.0;
      mpoly = null;
    }
  }
}
