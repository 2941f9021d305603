// Stand-in for Unity's Android JNI bridge (AndroidJavaClass/Object, AndroidJNI, AndroidJNIHelper): no Java VM here; calls are logged and return defaults.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("[AndroidJNI absent] new " + className + "(" + Join(args) + ")");
        }

        public void CallStatic(string methodName, params object[] args) => Log(methodName, args);
        /// <summary>
        /// Raw handles are always IntPtr.Zero here, where Unity returns live JNI references; the
        /// AndroidJNI calls below likewise do nothing and return zero.
        /// </summary>
        public IntPtr GetRawClass() => IntPtr.Zero;
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }

        void Log(string methodName, object[] args) =>
            Debug.Log("[AndroidJNI absent] " + className + "." + methodName + "(" + Join(args) + ")");

        internal static string Join(object[] args) =>
            args == null ? "" : string.Join(", ", Array.ConvertAll(args, a => a is AndroidJavaObject o ? o.className : Convert.ToString(a)));
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

#pragma warning disable CS8981 // Unity's own lower-case name
    public struct jvalue { }
#pragma warning restore CS8981

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => IntPtr.Zero;
        public static jvalue[] CreateJNIArgArray(object[] args) => new jvalue[args?.Length ?? 0];
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => IntPtr.Zero;
    }
}
