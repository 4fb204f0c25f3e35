// Stand-in for SimpleJSON (namespace SimpleJSON): src/ only imports the namespace (Client/.../Menus/Shop.cs) and calls none of
// its members, so only the node type is here.
namespace SimpleJSON
{
    public abstract class JSONNode
    {
    }
}
