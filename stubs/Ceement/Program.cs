// Stand-in for Ceement's program, file version 6.0.2.0: setup reads only its version; it does nothing.
namespace Ceement
{
    static class Program
    {
        static void Main()
        {
        }
    }
}
