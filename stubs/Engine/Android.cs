// Stand-in for Unity's Java bridge (UnityEngine): AndroidJavaObject/AndroidJavaClass call a stand-in registered with EngineHost.RegisterJavaClass.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Wraps a stand-in object; Call/Get reach its members (static or instance) by name through reflection.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly object target;

        /// <summary>Throws for a class that has no registered stand-in, as Unity does off-device.</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (!EngineHost.javaClasses.TryGetValue(className, out Func<object> factory))
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            target = factory();
        }
        internal AndroidJavaObject(object target) { this.target = target; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T GetStatic<T>(string fieldName) { return Wrap<T>(GetMember(fieldName)); }
        public void Dispose() { }

        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        object Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            foreach (MethodInfo m in target.GetType().GetMethods(Members).Where(m => m.Name == methodName))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                object[] converted = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < args.Length && ok; i++)
                {
                    object a = args[i];
                    if (a is AndroidJavaObject j && !ps[i].ParameterType.IsInstanceOfType(a)) a = j.target;
                    if (a == null || ps[i].ParameterType.IsInstanceOfType(a)) converted[i] = a;
                    else if (a is IConvertible && typeof(IConvertible).IsAssignableFrom(ps[i].ParameterType))
                        converted[i] = Convert.ChangeType(a, ps[i].ParameterType, CultureInfo.InvariantCulture);
                    else ok = false;
                }
                if (!ok) continue;
                try { return m.Invoke(m.IsStatic ? null : target, converted); }
                catch (TargetInvocationException e) { throw new Exception(e.InnerException?.Message ?? e.Message); }
            }
            throw new Exception("java.lang.NoSuchMethodError: " + methodName);
        }

        object GetMember(string name)
        {
            Type t = target.GetType();
            FieldInfo f = t.GetField(name, Members);
            if (f != null) return f.GetValue(f.IsStatic ? null : target);
            PropertyInfo p = t.GetProperty(name, Members);
            if (p != null) return p.GetValue(p.GetGetMethod(true).IsStatic ? null : target);
            throw new Exception("java.lang.NoSuchFieldError: " + name);
        }

        static T Wrap<T>(object value)
        {
            if (value == null) return default(T);
            if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject)) return (T)(object)new AndroidJavaObject(value);
            if (value is T t) return t;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
