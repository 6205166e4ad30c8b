/*
 * Wizard page for picking a disc menu theme, or none, and a menu title, with a live rendered
 * preview. Each preview is built on a BackgroundWorker, and only the newest worker is kept in
 * m_backgroundPreviewUpdater. Each worker clears that field when it finishes, and
 * stopPreviewWorker waits for this. Finished images are cached per theme under a lock shared with
 * the worker thread. Edits to the title are debounced by a one-second timer, which stores the
 * title and clears the cache, because every preview contains the title. OnEnter and OnEntered
 * restore the saved state, CanLeavePage checks that a choice was made, and OnLeave stores it in
 * the burning data and the registry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using Adav2.Interop;
using MovieShrinkBurn.Classes;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.StillPreview;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;

namespace MovieShrinkBurn {
    /// <summary>
    /// Interaction logic for MenuThemePage.xaml
    /// </summary>
    public partial class MenuThemePage : UserControl, IWizardPage {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private string m_PageTitle = string.Empty;
        /// <summary>
        /// Null when the none option is checked or nothing is selected; CanLeavePage refuses to go
        /// forward in that case.
        /// </summary>
        private ThemeItem m_SelectedItem = null;

        /// <summary>
        /// Written by the worker thread and read and cleared on the UI thread, so every access
        /// takes a lock on the dictionary itself.
        /// </summary>
        private Dictionary<ThemeItem, ImageSource> m_mapImageSourceCache = new Dictionary<ThemeItem, ImageSource>();
        private BackgroundWorker m_backgroundPreviewUpdater = null;

        /// <summary>
        /// Kept in a field so that OnLeave can remove the same delegate instance that OnEnter adds.
        /// </summary>
        private TextChangedEventHandler m_textChangedEventHandler = null;
        private System.Windows.Threading.DispatcherTimer m_textChangeTimer;


        public MenuThemePage() {
            this.InitializeComponent();
            this.m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.MenuThemePage", "Select the menu theme");

            this.m_textChangeTimer = new System.Windows.Threading.DispatcherTimer();
            this.m_textChangeTimer.Interval = TimeSpan.FromSeconds(1.0);
            this.m_textChangeTimer.Tick += new EventHandler(m_textChangeTimer_Tick);

            this.m_textChangedEventHandler = new TextChangedEventHandler(TextBox_TextChanged);

            this.DataContext = AppInfo.Instance.ThemeManager;
        }

        ~MenuThemePage() {
            this.stopPreviewWorker(true);
        }

        /// <summary>
        /// Cancellation is cooperative: the worker clears m_backgroundPreviewUpdater itself when it
        /// returns (the completed handler does so for a worker that failed), and that is what this
        /// loop watches for.
        /// </summary>
        private void stopPreviewWorker(bool waitUntilStopped) {
            if(this.m_backgroundPreviewUpdater != null && !this.m_backgroundPreviewUpdater.CancellationPending) {
                this.m_backgroundPreviewUpdater.CancelAsync();
            }

            // 30 polls of 100 ms give up after about three seconds, leaving the worker running; a
            // later worker then takes its place in the field.
            int maxWait = 30;

            while(waitUntilStopped && this.m_backgroundPreviewUpdater != null) {
                Thread.Sleep(100);

                maxWait--;

                if(maxWait <= 0) {
                    return;
                }
            }
        }

        void m_textChangeTimer_Tick(object sender, EventArgs e) {
            // Stopping here makes the timer fire once for each burst of typing.
            this.m_textChangeTimer.Stop();

            string discTitleText = this.discTitleTextBox.Text;

            // The title is stored before rendering because the worker reads it from the burning
            // data, not from the text box.
            AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu = discTitleText;

            lock(this.m_mapImageSourceCache) {
                this.m_mapImageSourceCache.Clear();
            }

            this.updatedSelectedTheme();
        }

        private void MenuTheme_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.updatedSelectedTheme();
        }

        private void updatedSelectedTheme() {
            // Cancels without waiting, so the none and no-selection branches return at once; when
            // a theme is picked, updatePreviewTheme does the waiting.
            this.stopPreviewWorker(false);

            if(this.noneTheme.IsChecked == true) {
                this.previewThemeImage.Source = null;
                this.m_SelectedItem = null;

                this.BeginStoryboard((Storyboard)this.Resources["FadeInNoPreview"]);

                return;
            }

            // SelectedIndex is -1 when the list has no selection.
            int nSel = this.menuThemeListbox.SelectedIndex;

            if(nSel >= 0) {
                this.BeginStoryboard((Storyboard)this.Resources["FadeInLoadingPreview"]);

                this.m_SelectedItem = this.menuThemeListbox.SelectedItem as ThemeItem;

                this.updatePreviewTheme(this.m_SelectedItem);
            }
            else {
                this.previewThemeImage.Source = null;
                this.m_SelectedItem = null;
                this.BeginStoryboard((Storyboard)this.Resources["FadeInNoPreview"]);
            }
        }

        private void updatePreviewTheme(ThemeItem item) {
            // Waits for the previous worker to leave the field, so its completion does not
            // overwrite the preview of this item.
            this.stopPreviewWorker(true);

            lock(this.m_mapImageSourceCache) {
                // Cache hit: showing theme A, then B, then A again with the same title reuses A's
                // image without starting a worker.
                if(this.m_mapImageSourceCache.ContainsKey(item) == true) {
                    this.previewThemeImage.Source = this.m_mapImageSourceCache[item];

                    this.BeginStoryboard((Storyboard)this.Resources["FadeInPreview"]);

                    return;
                }
            }


            this.previewThemeImage.Source = null;

            // Putting the new worker in the field means an old, timed-out worker no longer matches
            // it, and its CompareExchange leaves the new one in place.
            this.m_backgroundPreviewUpdater = new BackgroundWorker();
            this.m_backgroundPreviewUpdater.WorkerSupportsCancellation = true;

            this.m_backgroundPreviewUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_backgroundPreviewUpdater_RunWorkerCompleted);
            this.m_backgroundPreviewUpdater.DoWork += new DoWorkEventHandler(m_backgroundPreviewUpdater_DoWork);
            this.m_backgroundPreviewUpdater.RunWorkerAsync(item);
        }

        void m_backgroundPreviewUpdater_DoWork(object sender, DoWorkEventArgs e) {
            if(sender == null) {
                return;
            }

            BackgroundWorker bgWorker = (BackgroundWorker)sender;

            ThemeItem backgroundThemeItem = (ThemeItem)e.Argument;

            // Cancellation is checked between each costly step: before building the item data,
            // after filling it, and after rendering.
            if(bgWorker.CancellationPending) {
                e.Cancel = true;
                // Clearing the field here is the signal stopPreviewWorker waits for, so every
                // return path must do it; a newer worker already in the field is left there.
                Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);

                return;
            }

            using(MenuLayerThemeItemData itemData = new MenuLayerThemeItemData()) {
                itemData.PageTitle = AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu;
                itemData.ThemeURI = backgroundThemeItem.ThemeUri;
                itemData.PrevButtonText = Lang._("MovieShrinkBurn.MenuThemePage.Preview.PrevButton", "Previous");
                itemData.NextButtonText = Lang._("MovieShrinkBurn.MenuThemePage.Preview.NextButton", "Next");

                if(bgWorker.CancellationPending) {
                    e.Cancel = true;
                    Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);

                    return;
                }

                int counter = 0;
                foreach(MovieItem movieItem in AppInfo.Instance.MSBObject.MovieItemList) {
                    using(MenuLayerThemeItemDataVideoItem videoItem = new MenuLayerThemeItemDataVideoItem()) {
                        // The label is the file name without its extension; a 34-character name is
                        // cut to its first 30 characters plus "...".
                        string text = movieItem.SourceUri.Filename.Substring(0, movieItem.SourceUri.Filename.Length - movieItem.SourceUri.FileExtension.Length);

                        if(text.Length > 30) {
                            text = text.Substring(0, 30) + "...";
                        }

                        videoItem.Title = text;
                        videoItem.VideoURI = movieItem.SourceUri;
                        // Only the first three movies fill video slots 0 to 2, whatever the length
                        // of the list.
                        itemData.SetVideoItemForIndex(counter, videoItem);

                        counter++;

                        if(counter >= 3) {
                            break;
                        }
                    }
                }

                if(bgWorker.CancellationPending) {
                    e.Cancel = true;
                    Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);

                    return;
                }

                using(VideoPicture picture = StillPreview.CreatePicture(
                    new ItemData[] { itemData },
                    0.0,
                    1280.0,
                    720.0)) {
                    if(bgWorker.CancellationPending) {
                        e.Cancel = true;
                        Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);

                        return;
                    }

                    e.Result = picture.CreateBitmapSource();

                    lock(this.m_mapImageSourceCache) {
                        // Dictionary.Add throws on a key that is already there, so the old entry
                        // is removed first, which turns Add into a replace.
                        this.m_mapImageSourceCache.Remove(backgroundThemeItem);
                        this.m_mapImageSourceCache.Add(backgroundThemeItem, (ImageSource)e.Result);
                    }
                }
            }

            Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so the
        /// image and storyboards can be touched directly.
        /// </summary>
        void m_backgroundPreviewUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            BackgroundWorker bgWorker = (BackgroundWorker)sender;
            // A worker that threw never reached its own clearing of the field.
            Interlocked.CompareExchange(ref this.m_backgroundPreviewUpdater, null, bgWorker);

            // A failed render is logged and shows no preview.
            if(e.Error != null) {
                log.Exception(e.Error);
            }

            // The none box is checked again because the user may have ticked it while the preview
            // was rendering. A worker asked to stop for a newer one shows nothing.
            if(e.Cancelled == false && bgWorker.CancellationPending == false) {
                if(this.noneTheme.IsChecked == false) {
                    this.previewThemeImage.Source = e.Error == null ? (ImageSource)e.Result : null;

                    if(this.previewThemeImage.Source == null) {
                        this.BeginStoryboard((Storyboard)this.Resources["FadeInNoPreview"]);
                    }
                    else {
                        this.BeginStoryboard((Storyboard)this.Resources["FadeInPreview"]);
                    }

                }
            }
        }

        #region IWizardPage Members

        /// <summary>
        /// Going back is always allowed; only going forward needs a theme or the none option.
        /// </summary>
        public bool CanLeavePage(bool nextPage) {
            if(nextPage == false) {
                return true;
            }

            if(this.noneTheme.IsChecked.Value == false && this.m_SelectedItem == null) {
                log.Info("NoMenuThemeSelected");

                Controls.Dialog.MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.MenuThemePage.Message.NoMenuThemeSelected", "Please select a menu theme."),
                    false);

                return false;
            }

            // Stops a pending title tick so it cannot rerender after the page is left, and empties
            // the cache to drop the rendered images.
            this.m_textChangeTimer.Stop();

            lock(this.m_mapImageSourceCache) {
                this.m_mapImageSourceCache.Clear();
            }

            return true;
        }

        public string HelpTopic {
            get { return GlobalDefines.HelpIDMenuThemePage; }
        }

        public IWizardPage Next {
            get;
            set;
        }

        public void OnEnter(bool nextPage) {
            // The handler is attached before the saved title is assigned below, so if that title
            // differs from the box's text, the debounce timer starts and a render follows a second
            // later.
            this.discTitleTextBox.TextChanged += this.m_textChangedEventHandler;

            lock(this.m_mapImageSourceCache) {
                this.m_mapImageSourceCache.Clear();
            }

            this.previewThemeImage.Source = null;

            AppInfo.Instance.MainWindowTitleControl.PageTitle = this.m_PageTitle;

            this.noneTheme.IsChecked = AppInfo.Instance.MSBObject.BurningData.IsNoneThemeChecked;
            this.discTitleTextBox.Text = AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu;

            // With the none option restored as checked, no preview is started.
            if(this.noneTheme.IsChecked != true) {
                this.updatedSelectedTheme();
            }
        }

        public void OnEntered( bool nextPage )
        {
            ThemeItem itemSaved = AppInfo.Instance.MSBObject.BurningData.SelectedMenuTheme;

            if( itemSaved != null )
            {
                // Setting SelectedItem raises SelectionChanged, which starts rendering the
                // restored theme's preview.
                this.menuThemeListbox.SelectedItem = itemSaved;
                this.menuThemeListbox.ScrollIntoView( itemSaved );
                this.menuThemeListbox.UpdateLayout();
            }
        }

        public void OnLeave(bool nextPage) {
            // Cancels without waiting; a running worker still clears its field and caches its
            // image on its own.
            this.stopPreviewWorker(false);

            this.discTitleTextBox.TextChanged -= this.m_textChangedEventHandler;

            AppInfo.Instance.MSBObject.BurningData.SelectedMenuTheme = this.m_SelectedItem;
            // CanLeavePage stopped the title timer, so the typed title is taken over here.
            AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu = this.discTitleTextBox.Text;

            if(this.m_SelectedItem != null) {
                log.Info("SelectedMenuTheme: " + this.m_SelectedItem.TextOriginal);
                utils.SetRegistryValue(GlobalDefines.REG_LASTMENUTHEMEN_TEXTID, this.m_SelectedItem.TextID);
                utils.SetRegistryValue(GlobalDefines.REG_LASTMENUTHEMEN_TEXTORIGINAL, this.m_SelectedItem.TextOriginal);
            }

            log.Info("IsNoneThemeChecked: " + this.noneTheme.IsChecked.ToString());
            // The cast assumes the checkbox is never in the indeterminate null state.
            AppInfo.Instance.MSBObject.BurningData.IsNoneThemeChecked = (bool)this.noneTheme.IsChecked;
            utils.SetRegistryValue(GlobalDefines.REG_LASTMENUTHEMEN_NONETHEME, this.noneTheme.IsChecked.ToString());
        }

        public IWizardPage Prev {
            get;
            set;
        }

        #endregion

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Restarting the timer on every keystroke delays the tick until one second after the
            // last change, so typing several characters quickly yields a single render.
            this.m_textChangeTimer.Stop();
            this.m_textChangeTimer.Start();
        }

        /// <summary>
        /// Both checking and unchecking the none option run the same update, which either hides the
        /// preview or renders the listed selection.
        /// </summary>
        private void NoMenuTheme_Clicked(object sender, RoutedEventArgs e) {
            this.updatedSelectedTheme();
        }
    }
}
