// A platform's native crash: ends the app with a crash in native code, so that native crash reporting can be checked.
public interface INativeCrash
{
    void Crash();
}
