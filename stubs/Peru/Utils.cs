// Stand-in for the maker's Peru base library (not available here): conversions that the wrappers share.
namespace Peru
{
    public static class Utils
    {
        private static readonly global::System.DateTime Epoch = new global::System.DateTime(1970, 1, 1, 0, 0, 0, global::System.DateTimeKind.Utc);

        /// Peru times are milliseconds since 1970-01-01 UTC.
        public static global::System.DateTime getDateTimeFromPeruTime(long time)
        {
            return Epoch.AddMilliseconds(time).ToLocalTime();
        }

        /// The display name of a disc medium type: its Description, else made from its name, e.g.
        /// MediumType_DVD_DL_Plus_R gives "DVD+R DL".
        public static string MediumTypeToString(global::System.Enum mediumType)
        {
            string name = mediumType.ToString();
            global::System.Reflection.FieldInfo field = mediumType.GetType().GetField(name);
            object[] descriptions = field == null ? new object[0] : field.GetCustomAttributes(typeof(global::System.ComponentModel.DescriptionAttribute), false);
            if (descriptions.Length > 0)
                return ((global::System.ComponentModel.DescriptionAttribute)descriptions[0]).Description;
            foreach (string prefix in new[] { "MediumType_", "ADAV_MDT_" })
                if (name.StartsWith(prefix))
                    name = name.Substring(prefix.Length);
            string[] parts = name.Split('_');
            string result = parts[0];
            string sign = "-";
            bool dualLayer = false;
            for (int i = 1; i < parts.Length; i++)
            {
                string part = parts[i].ToUpperInvariant();
                if (part == "PLUS" || part == "MINUS")
                    sign = part == "PLUS" ? "+" : "-";
                else if (part == "SL" || part == "DL")
                    dualLayer |= part == "DL";
                else if (part.StartsWith("MINUS"))
                    result += "-" + parts[i].Substring(5);
                else if (part == "R" || part == "RW" || part == "RE" || part == "RAM")
                    result += sign + parts[i];
                else
                    result += " " + parts[i];
            }
            return dualLayer ? result + " DL" : result;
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
