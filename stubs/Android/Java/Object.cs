// Stand-in for Java.Lang.Object and the few java.* types the project calls (Xamarin's Mono.Android):
// an object is the peer of a Java object, found through the JNI handle table of Android.Runtime.JNIEnv.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        IntPtr handleM;
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) SetHandle(handle, transfer); }
        public IntPtr Handle { get { return handleM; } }
        /// <summary>
        /// The transfer argument is ignored and the handle is kept as given. Xamarin's Object takes
        /// a global reference of its own and deletes a transferred local reference.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handleM = value;
            JNIEnv.setPeer(value, this);
        }
        internal IntPtr ensureHandle()
        {
            if (handleM == IntPtr.Zero) handleM = JNIEnv.newHandle(this);
            return handleM;
        }
        protected virtual IntPtr ThresholdClass { get { return IntPtr.Zero; } }
        protected virtual System.Type ThresholdType { get { return GetType(); } }
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            return GetObject<T>(handle, transfer);
        }
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            return (T)JNIEnv.getObject(handle, typeof(T));
        }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { if (handleM != IntPtr.Zero) JNIEnv.DeleteLocalRef(handleM); handleM = IntPtr.Zero; }
    }

    public interface ICharSequence : IJavaObject { }

    /// <summary>A java.lang.String: the value a JNI string handle stands for.</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string valueM;
        public String(string value) { valueM = value; }
        public override string ToString() { return valueM; }
    }

    public sealed class Class : Object
    {
        public Class(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return "class " + Name; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Resolves the path against the current directory when the File is made. java.io.File
        /// keeps the path as given and resolves it only when getAbsolutePath is called.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; private set; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class JavaTypeParametersAttribute : Attribute
    {
        public JavaTypeParametersAttribute(string[] typeParameters) { }
    }

    public static class JavaObjectExtensions
    {
        /// <summary>The Java object behind the value, as TResult; throws when it is not one.</summary>
        public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject
        {
            if (instance == null || instance is TResult) return (TResult)instance;
            var target = JNIEnv.getObject(instance.Handle, typeof(TResult)) as TResult;
            if (target == null)
                throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.", instance.GetType().FullName, typeof(TResult).FullName));
            return target;
        }
    }
}
