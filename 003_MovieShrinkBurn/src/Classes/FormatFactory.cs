/*
 * Supplies the format list and a profile picker for whichever category the shared
 * MovieShrinkBurnObject (AppInfo.Instance.MSBObject) currently holds. GetFormatList maps that
 * category to one of four ProfileManager lists. GetProfileControl takes a chosen format and fills
 * a ProfileBaseControl with its profiles, so the category must be set before either call.
 */
using System;
using System.Collections.ObjectModel;

using Ash_Lang2.Interop;
using MovieStudio.Interop.Profile;

using static MovieShrinkBurn.Enumerations.Categories;

namespace MovieShrinkBurn.Classes {
    public class FormatFactory {

        public ObservableCollection<MediaFormat> GetFormatList() {

            // No category chosen yet gives null, as does any category the switch below does not
            // list.
            if (AppInfo.Instance.MSBObject.Category == Category.msb_None) {
                return null;
            }

            switch (AppInfo.Instance.MSBObject.Category) {
                case Category.msb_DVD_BluRay:
                    return AppInfo.Instance.ProfileManager.GetDvdBluRayFormats();

                case Category.msb_Devices:
                    return AppInfo.Instance.ProfileManager.GetDevicesFormats();

                case Category.msb_Upload:
                    return AppInfo.Instance.ProfileManager.GetUploadFormats();

                case Category.msb_Convert:
                    return AppInfo.Instance.ProfileManager.GetConvertFormats();

                default:
                    return null;
            }
        }

        public ProfileBaseControl GetProfileControl(MovieStudio.Interop.Profile.MediaFormat format) {

            if (format == null) {
                return null;
            }



            ProfileBaseControl profileControl = new ProfileBaseControl(format, AppInfo.Instance.MSBObject.Category);

            // A profile that throws is skipped and the rest still load, but each keeps its own
            // index: if profile 1 fails, profile 2 sits at list position 1 while carrying index 2.
            for (int index = 0; index < format.ProfileCount; index++) {

                try {
                    MovieStudio.Interop.Profile.Profile profile = format.GetProfile(index);
                    profileControl.AddProfile(profile.Text, profile.TranslatedText, profile.IconName, index, profile.ProfileType);
                    profile.Dispose();
                } catch (Exception) {
                }

            }

            return profileControl;
        }
    }
}
