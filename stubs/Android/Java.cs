// Stand-in of the Java binding types (Java.Lang, Java.Util, Android.Runtime) that the app calls; not the real Mono.Android.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
    /// <summary>Base of every bound Java object: a handle, and Dispose.</summary>
    public class Object : IDisposable
    {
        static int lastHandle;
        public IntPtr Handle { get; }
        public string PeerReference => "0x" + Handle.ToString("x");

        public Object() { Handle = (IntPtr)System.Threading.Interlocked.Increment(ref lastHandle); }
        public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { Handle = javaReference; }

        public void Dispose() { Dispose(true); }
        /// <summary>
        /// Dispose does nothing here; Mono.Android releases the object's Java reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public sealed class UUID
    {
        readonly string text;
        UUID(string text) { this.text = text.ToLowerInvariant(); }
        public static UUID FromString(string name) => new UUID(System.Guid.Parse(name).ToString());
        public override string ToString() => text;
    }

    public enum CalendarField { Hour = 10, Minute = 12, Second = 13 }

    public class Calendar
    {
        readonly DateTime time = DateTime.Now;
        public static Calendar Instance => new Calendar();

        public int Get(CalendarField field)
        {
            switch (field)
            {
                case CalendarField.Hour: return time.Hour % 12;
                case CalendarField.Minute: return time.Minute;
                // Other fields give the seconds here, while Java's Calendar.get returns the field
                // asked for.
                default: return time.Second;
            }
        }
    }
}
