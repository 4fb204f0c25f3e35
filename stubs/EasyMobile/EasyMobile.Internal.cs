// Stand-in for EasyMobile.Internal (Easy Mobile plugin): src imports the namespace but calls nothing in it; this type makes it exist.
namespace EasyMobile.Internal
{
    public static class RuntimeHelper
    {
    }
}
