using System.IO;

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
    }
}
