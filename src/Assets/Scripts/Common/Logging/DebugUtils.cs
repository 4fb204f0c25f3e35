/*
 * Builds log lines prefixed with Game.Ticks and the calling type and method, found by walking the
 * stack; the Log methods do nothing when Game.IsProduction is true.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class DebugUtils
{
    public static void Log(params object[] messages)
    {
        if (Game.IsProduction) return;
            
        // Frame 2 skips Trace(int, ...) and Log themselves, so the method that called Log is the
        // one reported.
        Debug.Log(Trace(2, messages));
    }

    public static void LogColor(params object[] messages)
    {
        if (Game.IsProduction) return;
        
        Debug.LogFormat("<color=blue>{0}</color>",Trace(2, messages));
    }

    public static string Trace(params object[] messages)
    {
        return Trace(2, messages);
    }

    public static string Trace(int frameIndex, params object[] messages)
    {
        var st = new StackTrace();
        string typeName = "<Undefined type>";
        string methodName = "<Undefined method>";

        // If the stack is shallower than frameIndex, the "<Undefined ...>" placeholders stay in
        // the output.
        if (st.FrameCount > frameIndex)
        {
            MethodBase method = st.GetFrame(frameIndex).GetMethod();
            typeName = method.DeclaringType.ToString();
            methodName = method.Name;
        }

        if (messages == null)
        {
            messages = new[] {"<NULL>"};
        }

        // Null entries print as "null", and a null array prints "<NULL>".
        string message = string.Join(" ", (from c in messages select c == null ? "null" : c.ToString()).ToArray());
        return string.Format("[{0}] {1}.{2} {3}", Game.Ticks, typeName, methodName, message);
    }
}
