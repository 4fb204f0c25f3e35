// Stand-in for Newtonsoft.Json.Utilities.AotHelper (Json.NET for Unity, the fork Unity ships; the NuGet Json.NET has no such
// class): asks an AOT compiler to keep the code for a generic list type. With a JIT there is nothing to keep.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }
    }
}
