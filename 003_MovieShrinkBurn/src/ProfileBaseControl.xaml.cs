/*
 * Shows the profiles of one media format in a list box and tracks which one is picked.
 * FormatFactory creates it with the format and the current category and then calls AddProfile once
 * per profile. Every selection change, whether from the user, SelectedProfile or
 * SelectProfileIndex, passes through the SelectionChanged handler. That handler moves the
 * highlighted icon and asks the new profile for its size estimate against the stored format.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MovieShrinkBurn.Classes;
using static MovieShrinkBurn.Enumerations.Categories;

using MovieStudio.Interop.Profile;

namespace MovieShrinkBurn {
    /// <summary>
    /// Interaction logic for ProfileBaseControl.xaml
    /// </summary>
    public partial class ProfileBaseControl : UserControl {

        #region class members

        private FormatProfile m_selectedProfile;
        private Category m_category;
        private MovieStudio.Interop.Profile.MediaFormat m_Format;

        private ObservableCollection<FormatProfile> m_Profiles = new ObservableCollection<FormatProfile>();

        #endregion

        #region construcionts

        public ProfileBaseControl(MovieStudio.Interop.Profile.MediaFormat format, Category category) {
            this.InitializeComponent();

            // The list box shows m_Profiles directly, so profiles added later appear without
            // rebinding.
            this.profileListBox.ItemsSource = m_Profiles;
            this.profileListBox.SelectedIndex = -1;

            // Subscribing after the index is set to -1 keeps that first setting from reaching the
            // handler.
            profileListBox.SelectionChanged += new SelectionChangedEventHandler(profileListBox_SelectionChanged);

            m_category = category;
            m_Format = format;
        }

        #endregion

        #region methodis

        void profileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e){
        
            if (profileListBox.SelectedIndex > -1) {
                FormatProfile selectedProfile = profileListBox.SelectedItem as FormatProfile ;

                // A repeated event for the same profile does nothing, so the estimate is computed
                // only when the choice really changes.
                if (m_selectedProfile != selectedProfile) {

                    if (m_selectedProfile != null) {
                        m_selectedProfile.updateIcon(false);
                    }

                    selectedProfile.CalculateEstimateSize(m_Format);

                    m_selectedProfile = selectedProfile;
                    m_selectedProfile.updateIcon(true);
                }
            }
            else { 
                // unselect selected Profile
                if (m_selectedProfile != null) {
                    m_selectedProfile.updateIcon(false);
                }
                m_selectedProfile = null;
            }
        }

        public void AddProfile(string originalText, string translatedText, string iconName, int profileIndex, Profile.ProfileTypeEnum profileType) {

            // DVD and Blu-ray profiles get false as the last constructor argument, every other
            // category gets true, and all pass 1.0f as the fifth argument.
            if (m_category != Category.msb_DVD_BluRay) {
                m_Profiles.Add(new FormatProfile(originalText, translatedText, iconName, profileIndex, 1.0f, profileType,true ));
            }
            else {
                m_Profiles.Add(new FormatProfile(originalText, translatedText, iconName, profileIndex, 1.0f, profileType, false));
            }
        }

        #endregion

        #region property fue

        public FormatProfile SelectedProfile {
            get { return m_selectedProfile; }
            set
            {
                // The selection handler that follows sets the field, unmarks the old icon, marks
                // the new one and works out its size estimate.
                this.profileListBox.SelectedItem = value;
            }
        }

        #endregion

        /// <summary>
        /// Works on list positions, not on the profile index stored in each FormatProfile; -1
        /// clears the selection and lets the handler unmark the old icon.
        /// </summary>
        public void SelectProfileIndex(int index) {
            this.profileListBox.SelectedIndex = index;
        }
    }
}
