// Stand-in for the disc in a drive of the maker's burning engine, read from the drive folder's medium file.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Adav2.Interop.Types
{
    /// The description is the name that the medium file uses.
    public enum MediumType
    {
        [Description("DVD-R")] ADAV_MDT_DVD_R,
        [Description("DVD-R DL")] ADAV_MDT_DVD_R_DL,
        [Description("DVD-RW")] ADAV_MDT_DVD_RW,
        [Description("DVD-RW DL")] ADAV_MDT_DVD_RW_DL,
        [Description("DVD+R")] ADAV_MDT_DVD_PLUS_R,
        [Description("DVD+R DL")] ADAV_MDT_DVD_PLUS_R_DL,
        [Description("DVD+RW")] ADAV_MDT_DVD_PLUS_RW,
        [Description("DVD+RW DL")] ADAV_MDT_DVD_PLUS_RW_DL,
        [Description("DVD-RAM")] ADAV_MDT_DVD_RAM,
        [Description("BD-R")] ADAV_MDT_BD_R,
        [Description("BD-R DL")] ADAV_MDT_BD_R_DL,
        [Description("BD-RE")] ADAV_MDT_BD_RE,
        [Description("BD-RE DL")] ADAV_MDT_BD_RE_DL
    }

    public enum DriveSpeedUnits
    {
        Drivespeedunits_x
    }

    /// A snapshot of the disc taken when Drive.Disc was read.
    public class Disc
    {
        internal Disc(DriveFolder drive, MediumType type, bool empty, bool erasable)
        {
            Drive = drive;
            MediumType = type;
            IsEmpty = empty;
            IsErasable = erasable;
        }

        internal DriveFolder Drive { get; private set; }

        public MediumType MediumType { get; private set; }

        public bool IsEmpty { get; private set; }

        public bool IsErasable { get; private set; }

        /// A blank disc can be written, an erasable one after erasing.
        public bool IsWritable
        {
            get { return IsEmpty || IsErasable; }
        }

        public long CapacityBytes
        {
            get
            {
                string name = Peru.Utils.MediumTypeToString(MediumType);
                bool doubleLayer = name.EndsWith(" DL");
                if (name.StartsWith("BD"))
                    return doubleLayer ? 50050629632L : 25025314816L;
                return doubleLayer ? 8547991552L : 4700372992L;
            }
        }

        /// The speeds that the drive can write this disc with; none when it cannot be written.
        public ReadOnlyCollection<double> GetWriteSpeeds(DriveSpeedUnits units)
        {
            string name = Peru.Utils.MediumTypeToString(MediumType);
            double[] speeds;
            if (!IsWritable)
                speeds = new double[0];
            else if (name.StartsWith("BD"))
                speeds = IsRewritable(MediumType) ? new[] { 2.0 } : new[] { 2.0, 4.0, 6.0 };
            else if (name.EndsWith(" DL"))
                speeds = new[] { 2.4, 4.0, 8.0 };
            else
                speeds = IsRewritable(MediumType) ? new[] { 2.0, 4.0 } : new[] { 4.0, 8.0, 16.0 };
            return new ReadOnlyCollection<double>(speeds);
        }

        public override string ToString()
        {
            return Peru.Utils.MediumTypeToString(MediumType) + (IsEmpty ? ", blank" : ", written") + (IsErasable ? ", erasable" : "");
        }

        /// The type whose name is given (case and spaces aside), or null.
        internal static MediumType? ParseMediumType(string name)
        {
            string wanted = name.Replace(" ", "").ToUpperInvariant();
            foreach (MediumType type in Enum.GetValues(typeof(MediumType)))
            {
                if (Peru.Utils.MediumTypeToString(type).Replace(" ", "") == wanted)
                    return type;
            }
            return null;
        }

        internal static bool IsRewritable(MediumType type)
        {
            string name = Peru.Utils.MediumTypeToString(type);
            return name.Contains("RW") || name.Contains("RE") || name.Contains("RAM");
        }
    }
}
