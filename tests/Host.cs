using System;
using System.IO;
using Rhino;

namespace torneRio.Tests
{
    static class Host
    {
        public static string TempDir()
        {
            var d = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Runs a test in a millimetre document and puts the document back in metres.</summary>
        public static void InMillimetres(Action test)
        {
            RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Millimeters;
            try
            {
                test();
            }
            finally
            {
                RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Meters;
            }
        }
    }
}
