using System.Resources;
using MovieShrinkBurn.Interfaces;

namespace MovieShrinkBurn.Enumerations
{
  public static class Categories
  {
    /// <summary>
    /// msb_None comes first, so a default-initialized Category is msb_None.
    /// </summary>
    public enum Category
    {
      msb_None,
      msb_DVD_BluRay,
      msb_Devices,
      msb_Upload,
      msb_Convert
    };

    /// <summary>
    /// choices for what is executed with the final artefacts produced by MSB
    /// </summary>
    public enum UploadType
    {
      /// <summary>
      /// Zero means no upload, so a default-initialized value only converts.
      /// </summary>
      msb_only_convert = 0,
      msb_upload_YouTube = 1,
      msb_upload_Dailymotion = 2
    }
  }
}
