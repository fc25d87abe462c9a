// Stand-in for Java.Lang.Object (Mono.Android): the base of every Java-backed object in the bindings.
namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Runtime
{
    // Stand-in for Android.Runtime.IJavaObject, the mark of a Java-backed object.
    public interface IJavaObject
    {
    }
}
