// Stand-in for java.lang as Xamarin.Android binds it (Java.Lang): the base object every Android
// type derives from, the char sequences text listeners receive, the runtime that runs programs and
// the Java exceptions the Android stand-in throws where Android throws them.
using System;

namespace Java.Lang
{
    /// <summary>Java.Lang.Object: the base of the bound Android types; disposable like the binding.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }

    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }

    /// <summary>java.lang.String: the char sequence Android hands to text listeners.</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value) => this.value = value ?? "";

        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    /// <summary>
    /// java.lang.Runtime: runs programs on the phone. The phone is a stock, unrooted device with no
    /// programs the app may start (no su, no pm for apps), so Exec fails the way Android fails for a
    /// missing binary.
    /// </summary>
    public sealed class Runtime : Object
    {
        static readonly Runtime current = new Runtime();

        Runtime()
        {
        }

        public static Runtime GetRuntime() => current;

        public Process Exec(string[] cmdarray)
        {
            if (cmdarray == null || cmdarray.Length == 0)
                throw new IndexOutOfBoundsException("cmdarray is empty");
            Android.Phone.Log("exec", string.Join(" ", cmdarray));
            throw new Java.IO.IOException("Cannot run program \"" + cmdarray[0] + "\": error=2, No such file or directory");
        }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    /// <summary>java.lang.Process: a started program. Exec never starts one on this phone.</summary>
    public abstract class Process : Object
    {
        public abstract int WaitFor();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}
