/*
 * Holds the CFD meshing settings for one mesh, which are later written onto meshes as user
 * strings. Fields start at fixed values and are set either directly or through SetParams.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace torneRio
{
  public class cfd_Component_Params
  {
    public bool bSurfaceMesh;
    public bool bComputeCp;
    public int nbLayers;
    public int minRefine;
    public int maxRefine;

    public cfd_Component_Params()
    {
      bSurfaceMesh = false;
      bComputeCp = false;
      nbLayers = 3;
      minRefine = 3;
      maxRefine = 4;
    }

    public void SetParams(string quality, bool bsurface, bool bprobe)
    {
      bSurfaceMesh = bsurface;
      bComputeCp = bprobe;
      // The match is exact and case-sensitive. Any other string leaves nbLayers, minRefine and
      // maxRefine unchanged, while the two flags are still set.
      switch(quality)
      {
        case "coarse":      
          nbLayers = (bSurfaceMesh)?0:3;
          minRefine = 1;
          maxRefine = 3;
          break;

        case "fine":
          nbLayers = (bSurfaceMesh) ? 0 : 3;
          minRefine = (bSurfaceMesh) ? 1 : 3;
          maxRefine = 6;
          break;

        case "super-fine":
          nbLayers = (bSurfaceMesh) ? 0 : 3;
          minRefine = (bSurfaceMesh) ? 1 : 4;
          maxRefine = 8;
          break;
      }
    }
  }
}
