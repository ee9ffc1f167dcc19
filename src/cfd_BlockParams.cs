namespace torneRio
{
    /// <summary>
    /// The background mesh cell size, in model units.
    /// </summary>
    public class cfd_BlockParams
    {
        public double cell_size = 1.0;

        public double MeshParams_Meters()
        {
            return cell_size * RhinoUnits.user_to_meter();
        }
    }
}
