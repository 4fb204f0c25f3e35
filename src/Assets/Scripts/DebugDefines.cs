// Debug switches set by the build's scripting define symbols.
public static class DebugDefines
{
#if SKIP_WEBCONFIG_DOWNLOAD
    public const bool SkipWebConfigDownload = true;
#else
    public const bool SkipWebConfigDownload = false;
#endif
}
