/*
 * Sorts the media formats found under the application's profile path into four collections (disc,
 * device, upload and convert), once, in the constructor. The getters hand out those same
 * collections after resetting each item's icon. The lists are filled only during construction, so
 * they never pick up formats added to the profile path later.
 */
using System;
using System.Text;
using MovieShrinkBurn.Classes;
using MovieStudio.Interop.Profile;
using System.Collections.ObjectModel;
using Peru;

namespace MovieShrinkBurn.Classes
{
  public  class FormatManager
  {
    /// <summary>
    /// Subtypes that count as disc output; a format whose subtype appears here goes into the disc
    /// list.
    /// </summary>
    private MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum[] dvdBluRayArray = 
    {
      MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Mp2Ac3Disc,
      MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.H264BlueRay
    };

    /// <summary>
    /// Filled only by the constructor; the getters return these very instances, so a caller that
    /// edits one changes what later callers see.
    /// </summary>
    ObservableCollection<MediaFormat> m_DvdBluRayFormats = new ObservableCollection<MediaFormat>();
    ObservableCollection<MediaFormat> m_DevicesFormats = new ObservableCollection<MediaFormat>();
    ObservableCollection<MediaFormat> m_UploadFormats = new ObservableCollection<MediaFormat>();
    ObservableCollection<MediaFormat> m_ConvertFormats = new ObservableCollection<MediaFormat>();
    public FormatManager()
    {
      // The format source is disposed when the loop ends, so every wrapper is built while it is
      // still open.
      using (MediaFormats formats = new MediaFormats(AppInfo.Instance.ProfileBasePath))
      {
        for (int i = 0; i < formats.FormatCount; i++)
        {
          MovieStudio.Interop.Profile.MediaFormat mediaFormat = formats.GetFormat(i);
          mediaFormat.IgnoreDefaultDestructorWarnings = true;

          for (int j = 0; j < dvdBluRayArray.Length; j++)
          {
            if (mediaFormat.MediaFormatSubType == dvdBluRayArray[j])
            {
              m_DvdBluRayFormats.Add(new MediaFormat(mediaFormat));
              // Stop at the first match so one format is added to the disc list at most once.
              break;
            }
          }

                // This chain runs independently of the disc check above; each format joins at most
                // one of these three lists, chosen by the first subtype it equals.
                if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Devices)
                    m_DevicesFormats.Add(new MediaFormat(mediaFormat));
                else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.VideoUpload)
                    m_UploadFormats.Add(new MediaFormat(mediaFormat));
                else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Convert)
                    m_ConvertFormats.Add(new MediaFormat(mediaFormat));
        }
      }
    }

    public ObservableCollection<MediaFormat> GetDvdBluRayFormats() { return getDefaultList(m_DvdBluRayFormats); }
    public ObservableCollection<MediaFormat> GetDevicesFormats() { return getDefaultList(m_DevicesFormats); }
    public ObservableCollection<MediaFormat> GetUploadFormats() { return getDefaultList(m_UploadFormats); }
      public ObservableCollection<MediaFormat> GetConvertFormats() { return getDefaultList(m_ConvertFormats); }

      /// <summary>
      /// Calls updateIcon(false) on every item and returns the list itself rather than a copy; an
      /// empty list comes back unchanged.
      /// </summary>
      private ObservableCollection<MediaFormat> getDefaultList(ObservableCollection<MediaFormat> list)
      {
          foreach (MediaFormat m in list)
              m.updateIcon(false);
          return list;
      }
    }
}
