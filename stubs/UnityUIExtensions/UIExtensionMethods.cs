// Stand-in for Unity UI Extensions (namespace UnityEngine.UI.Extensions): src/ only imports the namespace
// (BusSlotMachine/HorizontalLines.cs, DiagonalLines.cs) and calls none of its members.
namespace UnityEngine.UI.Extensions
{
    public static class UIExtensionMethods
    {
    }
}
