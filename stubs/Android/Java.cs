// Stand-in for Mono.Android's Java bindings (not available here): the Java types the app names.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Dispose does nothing here. In Mono.Android it releases the object's reference to its
        /// Java peer.
        /// </summary>
        public virtual void Dispose() { }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly string value;
        internal UUID(string value) => this.value = value;
        public override string ToString() => value;
    }
}

namespace Java.Util.Jar
{
    public sealed class Attributes : Java.Lang.Object { }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) => Path = pathname;
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
    }
}

namespace Java.Interop
{
    public static class JniEnvironment { }
}
