// Stand-in for Unity's Java bridge (UnityEngine): AndroidJavaObject/AndroidJavaClass call the static members of a stand-in registered with EngineHost.RegisterJavaClass.
using System;

namespace UnityEngine
{
    /// <summary>Reaches the registered stand-in's static methods and fields by name.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly Type type;

        /// <summary>Throws for a class that has no registered stand-in, as Unity does off-device.</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (!EngineHost.javaClasses.TryGetValue(className, out type))
                throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public void Call(string methodName, params object[] args) { CallStatic(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)type.GetMethod(methodName).Invoke(null, args); }
        public void CallStatic(string methodName, params object[] args) { type.GetMethod(methodName).Invoke(null, args); }
        public T GetStatic<T>(string fieldName) { return (T)type.GetField(fieldName).GetValue(null); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
