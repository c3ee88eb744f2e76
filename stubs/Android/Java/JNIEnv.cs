// Stand-in for Xamarin's JNI surface (Android.Runtime): a handle table that maps each handle to its
// object, and each method id to a method of the stand-in Java class registered under that class name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// The connector argument is dropped in this stub, while Xamarin's attribute keeps it as
        /// its Connector property.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; }
        public string Name { get; private set; }
        public string Signature { get; private set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged. Xamarin wraps it so that managed exceptions thrown
        /// during a Java callback are routed to its unhandled-exception handling.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) { return dlg; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub, while Xamarin updates the Resource ids from the app assembly.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    /// <summary>
    /// This stub's JValue carries only an object handle, while Xamarin's JValue can also carry each
    /// primitive type.
    /// </summary>
    public struct JValue
    {
        internal IntPtr l;
        public JValue(IntPtr value) { l = value; }
        public JValue(IJavaObject value) { l = value == null ? IntPtr.Zero : JNIEnv.ToLocalJniHandle(value); }
    }

    public static class JNIEnv
    {
        class Entry { public object Java; public Java.Lang.Object Peer; }
        sealed class ClassRef { public string Name; public Type JavaType; }

        static readonly object lockM = new object();
        static readonly Dictionary<IntPtr, Entry> entries = new Dictionary<IntPtr, Entry>();
        static readonly Dictionary<object, IntPtr> handlesOf = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);
        static readonly List<Tuple<string, string, string>> methodIds = new List<Tuple<string, string, string>>();
        static long nextHandleM = 0x1000;

        /// <summary>The Java classes that have a stand-in, by their JNI name.</summary>
        static readonly Dictionary<string, Type> javaClasses = new Dictionary<string, Type>
        {
            { "com/google/ads/mediation/admob/AdMobAdapter", typeof(Com.Google.Ads.Mediation.Admob.AdMobAdapterJavaSide) },
        };

        internal static IntPtr newHandle(object java)
        {
            lock (lockM)
            {
                var handle = new IntPtr(nextHandleM++);
                entries[handle] = new Entry { Java = java, Peer = java as Java.Lang.Object };
                handlesOf[java] = handle;
                return handle;
            }
        }

        internal static void setPeer(IntPtr handle, Java.Lang.Object peer)
        {
            lock (lockM)
            {
                Entry entry;
                if (!entries.TryGetValue(handle, out entry))
                    throw new ArgumentException("Invalid JNI handle " + handle);
                entry.Peer = peer;
            }
        }

        internal static object getObject(IntPtr handle, Type type)
        {
            if (handle == IntPtr.Zero) return null;
            Entry entry;
            lock (lockM)
                if (!entries.TryGetValue(handle, out entry)) throw new ArgumentException("Invalid JNI handle " + handle);
            if (type.IsInstanceOfType(entry.Peer)) return entry.Peer;
            if (type.IsInstanceOfType(entry.Java)) return entry.Java;
            // A Java object of the class the managed type is registered for gets a new wrapper.
            var register = type.GetCustomAttribute<RegisterAttribute>(false);
            Type javaType;
            if (register != null && entry.Peer == null && javaClasses.TryGetValue(register.Name, out javaType) && javaType.IsInstanceOfType(entry.Java))
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                    new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
            return null;
        }

        static object javaOf(IntPtr handle)
        {
            lock (lockM)
            {
                Entry entry;
                if (!entries.TryGetValue(handle, out entry)) throw new ArgumentException("Invalid JNI handle " + handle);
                return entry.Java;
            }
        }

        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
            {
                Type javaType;
                if (!javaClasses.TryGetValue(classname, out javaType))
                    throw new TypeLoadException("java.lang.NoClassDefFoundError: " + classname);
                cachedJniClassHandle = newHandle(new ClassRef { Name = classname, JavaType = javaType });
            }
            return cachedJniClassHandle;
        }

        /// <summary>
        /// Hands out a new id on every call without checking that the method exists. JNI's
        /// GetMethodID fails with NoSuchMethodError for an unknown method.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            var classRef = (ClassRef)javaOf(kls);
            lock (lockM)
            {
                methodIds.Add(Tuple.Create(classRef.Name, name, signature));
                return new IntPtr(methodIds.Count);
            }
        }

        static Tuple<string, string, string> method(IntPtr id) { lock (lockM) return methodIds[(int)id - 1]; }

        /// <summary>
        /// This stub ignores the constructor id and its arguments and builds the Java object
        /// through its parameterless constructor, and FinishCreateInstance does nothing. Real JNI
        /// runs the named constructor with the given arguments.
        /// </summary>
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] parms)
        {
            return newHandle(Activator.CreateInstance(((ClassRef)javaOf(jclass)).JavaType));
        }

        /// <summary>A Java object for a managed subclass: of the nearest registered Java class above it.</summary>
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] parms)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var register = t.GetCustomAttribute<RegisterAttribute>(false);
                Type javaType;
                if (register != null && javaClasses.TryGetValue(register.Name, out javaType))
                    return newHandle(Activator.CreateInstance(javaType));
            }
            throw new TypeLoadException("No Java class for " + type.FullName);
        }

        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] parms) { }
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] parms) { }

        static int argCount(string signature)
        {
            int count = 0;
            for (int i = signature.IndexOf('(') + 1; signature[i] != ')'; i++)
            {
                while (signature[i] == '[') i++;
                if (signature[i] == 'L') i = signature.IndexOf(';', i);
                count++;
            }
            return count;
        }

        /// <summary>Runs the Java method the id names on the Java object behind the handle.</summary>
        static unsafe object invoke(IntPtr handle, IntPtr methodId, JValue* args)
        {
            var m = method(methodId);
            var target = javaOf(handle);
            int n = argCount(m.Item3);
            // Chooses a method only by name and argument count. JNI tells overloads apart by the
            // full signature.
            var info = target.GetType().GetMethods().First(x => x.Name == m.Item2 && x.GetParameters().Length == n);
            var parms = info.GetParameters();
            var values = new object[n];
            for (int i = 0; i < n; i++)
                values[i] = parms[i].ParameterType == typeof(string) ? GetString(args[i].l, JniHandleOwnership.DoNotTransfer) : getObject(args[i].l, parms[i].ParameterType);
            try { return info.Invoke(target, values); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        static IntPtr toHandle(object value)
        {
            if (value == null) return IntPtr.Zero;
            var javaObject = value as Java.Lang.Object;
            if (javaObject != null) return javaObject.ensureHandle();
            lock (lockM)
            {
                IntPtr handle;
                if (handlesOf.TryGetValue(value, out handle)) return handle;
            }
            return newHandle(value);
        }

        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) { return toHandle(invoke(jobject, jmethod, null)); }
        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { return toHandle(invoke(jobject, jmethod, parms)); }
        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { return toHandle(invoke(jobject, jmethod, null)); }
        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) { return toHandle(invoke(jobject, jmethod, parms)); }
        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod) { invoke(jobject, jmethod, null); }
        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { invoke(jobject, jmethod, parms); }
        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { invoke(jobject, jmethod, null); }
        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) { invoke(jobject, jmethod, parms); }

        /// <summary>A call from the Java side into a Java interface method that managed code implements.</summary>
        internal static void callJava(object target, string javaName, params object[] args)
        {
            var javaArgs = args.Select(a =>
            {
                lock (lockM)
                {
                    IntPtr handle;
                    return a != null && handlesOf.TryGetValue(a, out handle) && entries.ContainsKey(handle) && entries[handle].Peer != null ? entries[handle].Peer : a;
                }
            }).ToArray();
            var info = target.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
                .First(x => x.GetCustomAttribute<RegisterAttribute>() != null && x.GetCustomAttribute<RegisterAttribute>().Name == javaName && x.GetParameters().Length == args.Length);
            info.Invoke(target, javaArgs);
        }

        public static IntPtr NewString(string text) { return text == null ? IntPtr.Zero : newHandle(new Java.Lang.String(text)); }

        /// <summary>
        /// The ownership argument is ignored in this stub. Xamarin deletes the reference when it is
        /// told ownership is transferred.
        /// </summary>
        public static string GetString(IntPtr value, JniHandleOwnership transfer) { return value == IntPtr.Zero ? null : javaOf(value).ToString(); }

        /// <summary>
        /// This stub drops the handle's mapping to its object entirely. JNI frees only that local
        /// reference, and the object stays reachable through its other references.
        /// </summary>
        public static void DeleteLocalRef(IntPtr jobject)
        {
            lock (lockM)
            {
                Entry entry;
                if (entries.TryGetValue(jobject, out entry))
                {
                    entries.Remove(jobject);
                    handlesOf.Remove(entry.Java);
                }
            }
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value) { return value == null ? IntPtr.Zero : toHandle(value); }
    }
}
