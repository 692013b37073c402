// Stand-in for the Java.* part of Mono.Android: only the members that the app calls.
using System.Reflection;

namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public Class Class => new Class(GetType());

        public void Dispose()
        {
        }
    }

    public class Class : Object
    {
        private readonly System.Type _type;

        internal Class(System.Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Finds the stand-in's member that carries the Java name.
        /// </summary>
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            // parameterTypes is ignored: the instance method with this name is taken, where Java's
            // getDeclaredMethod matches the parameter types too.
            var method = _type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }
            return new Reflect.Method(method);
        }
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);
        private readonly bool _value;

        private Boolean(bool value)
        {
            _value = value;
        }

        public static Boolean ValueOf(bool value) => value ? True : False;

        public bool BooleanValue() => _value;
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message)
        {
        }

        public void PrintStackTrace() => System.Console.Error.WriteLine(this);
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public Object Invoke(Object receiver, params Object[] args)
        {
            var result = _method.Invoke(receiver, args);
            return result is bool value ? Boolean.ValueOf(value) : (Object)result;
        }
    }
}

namespace Java.Net
{
    public class URLEncoder : Java.Lang.Object
    {
        /// <summary>
        /// enc is ignored; the text is always encoded as UTF-8.
        /// </summary>
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}
