/*
 * HTTP status codes referred to by name; only 426 Upgrade Required is defined.
 */
namespace Http
{
    public enum StatusCode
    {
        UpgradeRequired = 426,
    }
}
