namespace SELVEREN.GnssNav
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
        }
    }
}
