/*
 * Holds the user's current choices for one job: category, media format, profile, movie items,
 * target location, burning data, upload type and whether a disc is burned. Other code reads and
 * writes these through plain properties, and FormatFactory reads Category to pick formats and
 * build profile lists. Clear resets the job by running through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using MovieShrinkBurn.Classes.Adav;
using static MovieShrinkBurn.Enumerations.Categories;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using Peru;

namespace MovieShrinkBurn.Classes {

    public class MovieShrinkBurnObject {

        #region class members

        private Category m_Category;
        private MovieStudio.Interop.Profile.MediaFormat m_Format;
        private FormatProfile m_Profile;
        private Peru.Uri m_TargetUri;
        private BurningData m_burningData;
        private UploadType m_UploadType;
        /// <summary>
        /// Created once per instance; Clear empties it in place, but the setter can swap in another
        /// collection, after which Clear and DeleteMovieItem act on the new one.
        /// </summary>
        private ObservableCollection<MovieItem> m_MovieItemList = new ObservableCollection<MovieItem>();

        private bool m_IsBurnDvd = true;

        #endregion

        #region constructionis

        public MovieShrinkBurnObject() { }

        #endregion

        #region methodis

        /// <summary>
        /// Deletes a MovieItem from MovieItemCollection
        /// </summary>
        /// <param name="deleteItem"></param>
        public void DeleteMovieItem(MovieItem deleteItem) {
            // Only the first matching item is removed; an item not in the list is ignored.
            m_MovieItemList.Remove(deleteItem);
        }

        /// <summary>
        /// Clears the all data
        /// </summary>
        public void Clear() {
            // Invoke blocks until the reset has run on the dispatcher thread, so a caller on
            // another thread sees every field reset once Clear returns.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                this.m_Category = Category.msb_None;
                this.m_Format = null;
                this.m_Profile = null;
                this.m_MovieItemList.Clear();
                this.m_TargetUri = null;
                // BurningData gets its own Clear before the reference is dropped.
                if (m_burningData != null) {
                    m_burningData.Clear();
                }
                m_burningData = null;
                // UploadType is not touched here and keeps its last value.
                m_IsBurnDvd = true;
            }));
        }

        #endregion

        #region property fue

        public Category Category {
            get { return m_Category; }
            set { m_Category = value; }
        }

        public MovieStudio.Interop.Profile.MediaFormat Format {
            get { return m_Format; }
            set { m_Format = value; }
        }

        public FormatProfile Profile {
            get { return m_Profile; }
            set { m_Profile = value; }
        }

        public ObservableCollection<MovieItem> MovieItemList {
            get { return m_MovieItemList; }
            set { m_MovieItemList = value; }
        }

        public Peru.Uri TargetUri {
            get { return m_TargetUri; }
            set { m_TargetUri = value; }
        }

        public BurningData BurningData {
            get { return m_burningData; }
            set { m_burningData = value; }
        }

        public bool IsBurnDvd {
            get {return m_IsBurnDvd;}
            set { m_IsBurnDvd = value; }
        }

        public UploadType UploadType {
            get { return m_UploadType; }
            set {m_UploadType = value; }
        }

        #endregion
    }
}
