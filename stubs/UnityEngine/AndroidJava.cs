// Stand-in for the Unity engine's Java bridge (not Unity's code): a Java name such as
// "co/britenia/sdk/UnityInterface" finds the C# class co.britenia.sdk.UnityInterface among the native
// stand-ins, whose members are called by name and argument types. Raw handles are small numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct jvalue
    {
        public int i;
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// The object this stands for; a class's Type for an AndroidJavaClass.
        /// </summary>
        internal readonly object Target;

        public AndroidJavaObject(string className, params object[] args)
        {
            Target = Activator.CreateInstance(Jvm.FindClass(className), Jvm.Unwrap(args));
        }

        internal AndroidJavaObject(object target)
        {
            Target = target;
        }

        public void Call(string methodName, params object[] args)
        {
            Jvm.Invoke(Target, Target.GetType(), methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Jvm.Return<T>(Jvm.Invoke(Target, Target.GetType(), methodName, args));
        }

        public IntPtr GetRawObject()
        {
            return Jvm.Handle(Target);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base((object)Jvm.FindClass(className))
        {
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Jvm.Invoke(null, (Type)Target, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Jvm.Return<T>(Jvm.Invoke(null, (Type)Target, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Jvm.Return<T>(((Type)Target).GetField(fieldName).GetValue(null));
        }

        public IntPtr GetRawClass()
        {
            return Jvm.Handle(Target);
        }
    }

    /// <summary>
    /// A C# object that the native side holds as a Java object and calls back by method name.
    /// </summary>
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }

        /// <summary>
        /// Calls this proxy's public method of that name; an argument for an AndroidJavaObject
        /// parameter arrives wrapped, a Java null as a raw 0.
        /// </summary>
        public virtual object Invoke(string methodName, params object[] args)
        {
            var method = GetType().GetMethod(methodName);
            var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
            var values = args.Select((a, i) => types[i] == typeof(AndroidJavaObject) ? new AndroidJavaObject(a) : a).ToArray();
            return method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, values, null);
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static IntPtr ToFloatArray(float[] array)
        {
            return Jvm.Handle(array.Clone());
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            var method = (MethodInfo)Jvm.Get(methodID);
            var values = method.GetParameters().Select((p, n) => p.ParameterType == typeof(int) ? args[n].i : Jvm.Get(args[n].l)).ToArray();
            method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
            Jvm.Release(obj);
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic)
        {
            var flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            return Jvm.Handle(((Type)Jvm.Get(javaClass)).GetMethod(methodName, flags));
        }

        public static T ConvertFromJNIArray<T>(IntPtr array)
        {
            return (T)Jvm.Get(array);
        }
    }

    internal static class Jvm
    {
        private static readonly List<object> _byHandle = new List<object> { null };
        private static readonly Dictionary<object, IntPtr> _handles = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);

        internal static Type FindClass(string javaName)
        {
            return typeof(Jvm).Assembly.GetType(javaName.Replace('/', '.'), true);
        }

        internal static IntPtr Handle(object obj)
        {
            if (obj == null)
            {
                return IntPtr.Zero;
            }
            if (!_handles.TryGetValue(obj, out var handle))
            {
                handle = new IntPtr(_byHandle.Count);
                _byHandle.Add(obj);
                _handles[obj] = handle;
            }
            return handle;
        }

        /// <summary>
        /// Lets go of the object behind that handle; the handle then stands for nothing.
        /// </summary>
        internal static void Release(IntPtr handle)
        {
            _handles.Remove(Get(handle));
            _byHandle[handle.ToInt32()] = null;
        }

        internal static object Get(IntPtr handle)
        {
            return _byHandle[handle.ToInt32()];
        }

        internal static object[] Unwrap(object[] args)
        {
            return args.Select(a => a is AndroidJavaObject ajo ? ajo.Target : a).ToArray();
        }

        /// <summary>
        /// Picks the overload whose parameters take the arguments' types.
        /// </summary>
        internal static object Invoke(object target, Type type, string name, object[] args)
        {
            var values = Unwrap(args);
            var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == values.Length
                && m.GetParameters().Zip(values).All(p => p.Second == null ? !p.First.ParameterType.IsValueType : p.First.ParameterType.IsInstanceOfType(p.Second)));
            if (method == null)
            {
                throw new MissingMethodException(type.FullName, name);
            }
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        /// <summary>
        /// A Java object comes back wrapped, a Java null as null.
        /// </summary>
        internal static T Return<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return value == null ? default(T) : (T)(object)new AndroidJavaObject(value);
            }
            return (T)value;
        }
    }
}
