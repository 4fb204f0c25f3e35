// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy (Unity engine): there is no Java VM here,
// so these are plain stand-ins: calls are logged with their arguments and return default values (a Java object asked for is
// an inert stand-in object of the class "null"), and no Java code ever calls a proxy back.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string javaClass;

        public AndroidJavaObject(string className, params object[] args)
        {
            javaClass = className;
        }

        // An object returned by a call: of no known class.
        internal AndroidJavaObject() : this("null")
        {
        }

        static T Default<T>(string what)
        {
            Debug.Log("AndroidJava (no Java VM): " + what);
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject();
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass("null");
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Default<object>(javaClass + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Default<T>(javaClass + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Default<object>(javaClass + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Default<T>(javaClass + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Get<T>(string fieldName)
        {
            return Default<T>(javaClass + "." + fieldName);
        }

        public void Set<T>(string fieldName, T val)
        {
            Default<object>(javaClass + "." + fieldName + " =");
        }

        public T GetStatic<T>(string fieldName)
        {
            return Default<T>(javaClass + "." + fieldName);
        }

        public void SetStatic<T>(string fieldName, T val)
        {
            Default<object>(javaClass + "." + fieldName + " =");
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    // A C# object that implements a Java interface; with no Java VM nothing calls it.
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        // Calls the C# method of that name, as Java calling the interface would.
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (method == null) throw new Exception("No such proxy method: " + methodName);
            var result = method.Invoke(this, args);
            return result as AndroidJavaObject;
        }
    }
}
