// Stand-in for the maker's Peru base library (not available here): conversions that the wrappers share.
namespace Peru
{
    public static class Utils
    {
        internal static readonly global::System.DateTime Epoch = new global::System.DateTime(1970, 1, 1, 0, 0, 0, global::System.DateTimeKind.Utc);

        /// Peru times are milliseconds since 1970-01-01 UTC.
        public static global::System.DateTime getDateTimeFromPeruTime(long time)
        {
            return Epoch.AddMilliseconds(time).ToLocalTime();
        }

        /// The display name of a disc medium type: its Description, else its name.
        public static string MediumTypeToString(global::System.Enum mediumType)
        {
            string name = mediumType.ToString();
            global::System.Reflection.FieldInfo field = mediumType.GetType().GetField(name);
            object[] descriptions = field == null ? new object[0] : field.GetCustomAttributes(typeof(global::System.ComponentModel.DescriptionAttribute), false);
            if (descriptions.Length > 0)
                return ((global::System.ComponentModel.DescriptionAttribute)descriptions[0]).Description;
            return name;
        }
    }

    public static class String
    {
        /// Copies a UTF-16 string that a native library handed over and frees it.
        public static string getString(global::System.IntPtr ptr)
        {
            string text = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            global::System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
            return text;
        }
    }

    /// A file system that a native library serves.
    public class FileSystem : BaseObject
    {
        public FileSystem(global::System.IntPtr instance) : base(instance) { }
    }
}
