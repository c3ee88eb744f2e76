// Stand-in for Java.Lang.Object (Xamarin's Mono.Android): the peer of a Java object, found through
// the JNI handle table of Android.Runtime.JNIEnv.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
}
