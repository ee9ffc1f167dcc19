using System;
using System.Globalization;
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

        /// <summary>Runs a test where the decimal separator is a comma.</summary>
        public static void InCommaCulture(Action test)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
