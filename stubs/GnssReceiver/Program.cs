// Stand-in for the GNSS receiver device (see README).
namespace GnssReceiver
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
