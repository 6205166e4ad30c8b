/*
 * Collects the video files for a wizard step. Paths from the file dialog, the folder dialog or
 * drag-and-drop all go to addMovieItems, which loads them through a background worker while a
 * status window shows progress and lets the user abort. The completed handler appends the loaded
 * items to the observable list bound to contentList and reports any failures in one message box.
 * m_UpdateJustDvdBluryPanels, set in OnEnter from the category, gates the quality-bar and
 * move-button updates. OnEntered clears the list on forward arrival, and OnLeave sums the
 * durations and hands the list to the shared MSBObject.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Logging.Classes;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Controls;
using MovieShrinkBurn.Controls.Dialog;
using MovieShrinkBurn.Enumerations;
using Common;
using Common.Logging.Interfaces;
using MovieShrinkBurn.Controls.Dialog.PopupWindow;
using System.IO;
using Peru;
using Ash_Lang2.Interop;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using MovieStudio.Interop.Video;

namespace MovieShrinkBurn
{
	public partial class ContentPage : System.Windows.Controls.UserControl, IWizardPage
	{
		#region private member
		/// <summary>
		/// Static, so one logger serves every instance of the page.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Bound as contentList's ItemsSource in the constructor, so each Add, Remove or Insert
		/// here shows up in the list box at once.
		/// </summary>
		private ObservableCollection<Classes.MovieItem> m_MovieItems = new ObservableCollection<Classes.MovieItem>();
		/// <summary>
		/// Replaced on every import and reset to null at the end of DoWork only when the run was
		/// not cancelled; the abort handler checks it for null before cancelling.
		/// </summary>
		private AshBackgroundWorker m_Worker;
		/// <summary>
		/// Created for each import and cleared in the completed handler; DoWork sets its Value once
		/// per processed file.
		/// </summary>
		private StatusWindow m_statusWin;
		/// <summary>
		/// True only for the DVD/Blu-ray category once OnEnter has run; it starts true so the
		/// constructor's updateMoveUpDown(-1) can disable both move buttons.
		/// </summary>
		private bool m_UpdateJustDvdBluryPanels = true;
		/// <summary>
		/// Remembers which item was last marked IsSelected so it can be unmarked when another item
		/// is selected.
		/// </summary>
		private MovieItem m_selectedMovieItem;
		/// <summary>
		/// Filled with the localized title in the constructor and pushed to the title control in
		/// OnEnter.
		/// </summary>
		private string m_PageTitle = "";
		#endregion

		#region private type definitions

		/// <summary>
		/// Carries both lists from DoWork to the completed handler through e.Result.
		/// </summary>
		class BackgroundWorkerResult
		{
			/// <summary>
			/// Native path strings of the files whose load returned false.
			/// </summary>
			public List<string> failedItem = new List<string>();
			public List<MovieItem> movieItems = new List<MovieItem>();
		}

		#endregion

		public ContentPage()
		{
			InitializeComponent();

			m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.SelectFilesPage", "Select video files");
			DescriptionBoxLabel.Content = Lang._("MovieShrinkBurn.ContentPage.DescriptionBoxLabel", "Please add the video files");
			
			this.contentList.ItemsSource = this.m_MovieItems;
			this.contentList.AllowFileDrop = true;

			// Nothing is selected yet, so both move buttons end up disabled.
			this.updateMoveUpDown(-1);
		}


		#region private functions

		/// <summary>
		/// Hides the description box, sizes the status window to the file count, wires the abort
		/// and worker events, starts the worker with the path array as its argument, and only then
		/// shows the status window.
		/// </summary>
		private void addMovieItems(string[] files)
		{
			log.Info("Start - addMovieItems_count:" + files.LongLength);

			// hide description box
			if (DescriptionBox.Visibility != Visibility.Collapsed)
			{
				Storyboard sb = (Storyboard)this.Resources["fadeOutDescriptionBox"];
				BeginStoryboard(sb);
			}

			// start import via backgroundworker
			// create window
			m_statusWin = new StatusWindow(AppInfo.Instance.MainWindow);
			m_statusWin.Owner = Application.Current.MainWindow;
			// Matches the counter in DoWork, so three files move Value through 1, 2 and 3.
			m_statusWin.Maximum = files.Length;
			m_statusWin.ProgressAbort += new StatusWindow.ProgressAbortHandler(statusWin_ProgressAbort);

			m_Worker = new AshBackgroundWorker();
			m_Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(m_Worker_DoWork);
			m_Worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_Worker_RunWorkerCompleted);
			m_Worker.WorkerSupportsCancellation = true;
			m_Worker.RunWorkerAsync(files);

			m_statusWin.ShowWindow();
		}

		/// <summary>
		/// Only a true flag counts as an abort; CancelAsync just raises CancellationPending, which
		/// DoWork checks before each file and once more after the loop.
		/// </summary>
		void statusWin_ProgressAbort(bool isAbort)
		{
			if (isAbort == true)
			{
				log.Info("User has abort the thread - AddMoviesItems");

				// thread has not finished, so stop it
				if (m_Worker != null)
				{
					m_Worker.CancelAsync();
				}
			}
		}

		/// <summary>
		/// When the run was cancelled the items loaded so far are dropped. Result is read only in
		/// the not-cancelled branch, because RunWorkerCompletedEventArgs.Result throws when
		/// Cancelled is true.
		/// </summary>
		private void m_Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// close statuswindow
			m_statusWin.HideWindow();
			m_statusWin = null;

			if (e.Cancelled == false)
			{
				BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;
				log.Info("Failed - MovieItems_count:" + result.failedItem.Count);
				log.Info("LoadOK - MovieItems_count:" + result.movieItems.Count);

				if (result.failedItem.Count > 0)
				{
					string msg = Lang._("MovieShrinkBurn.CodecNotSupported.Message", "Could not open %NUM% video files.\nThe format is not supported because the codec is missing on your system or the file is corrupted.");
					// With two failed files the message reads "Could not open 2 video files...".
					msg = msg.Replace("%NUM%", result.failedItem.Count.ToString());

					MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
						Lang._("MovieShrinkBurn.CodecNotSupported.Caption", "Could not open video file"),
						msg,
						false);

					foreach (string item in result.failedItem)
					{
						log.Info("Can't load Movie: " + item);
					}
				}

				// New items are appended after the existing ones, in the order of the input array.
				foreach (MovieItem item in result.movieItems)
				{
					log.Info("Add result.movieItems to MovieItems");
					m_MovieItems.Add(item);
				}
			}

			// After a cancel, or when every file failed, the list may still be empty, so the
			// description box fades back in.
			if (contentList.Items.Count == 0)
			{
				Storyboard sb = (Storyboard)this.Resources["fadeInDescriptionBox"];
				BeginStoryboard(sb);
			}

			// Quality bars are always recalculated here, but the move buttons are refreshed only
			// when something is selected.
			if (m_UpdateJustDvdBluryPanels == true)
			{
				this.updateDiscQuality();
				
				if (this.contentList.SelectedIndex >= 0)
				{
					this.updateMoveUpDown(this.contentList.SelectedIndex);
				}
			}
		}

		/// <summary>
		/// Stores the result object in e.Result first, then loads each path as a MovieItem through
		/// its Uri form and sorts it into the loaded or failed list.
		/// </summary>
		private void m_Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			BackgroundWorkerResult result = new BackgroundWorkerResult();
			e.Result = result;

			string[] fileList = e.Argument as string[];
			int cnt = 0;

			foreach (string str in fileList)
			{
				// Checked before each file, so an abort stops the import before the next file
				// begins.
				if (m_Worker.CancellationPending == true)
				{
					e.Cancel = true;
					return;
				}

				Uri uri = Pathes.NativePathToUri(str);

				MovieItem item = new MovieItem();
				if (item.load(uri) == true)
				{
					result.movieItems.Add(item);
				}
				else
				{
					result.failedItem.Add(str);
				}

				// show status
				m_statusWin.Value = (++cnt);
			}

			// thread has not finished, so stop it
			if (m_Worker.CancellationPending == true)
			{
				// An abort that arrives after the last file still marks the run cancelled, so the
				// completed handler discards every item.
				e.Cancel = true;
				return;
			}

			// Reached only by an uncancelled run, so a later abort click finds null and does
			// nothing.
			m_Worker = null;
		}

		/// <summary>
		/// Update DVD/Blu-Ray quality indicators
		/// </summary>
		private void updateDiscQuality()
		{
			// With no movies all four bars drop to zero and lose their tooltips.
			if (m_MovieItems.Count == 0)
			{
				this.qualityDvd4_7.Value = 0;
				this.qualityDvd8_5.Value = 0;
				this.qualityBluray_720.Value = 0;
				this.qualityBluray_1080.Value = 0;

				// remove tooltips too
				this.qualityDvd4_7.ToolTip = null;
				this.qualityDvd8_5.ToolTip = null;
				this.qualityBluray_720.ToolTip = null;
				this.qualityBluray_1080.ToolTip = null;
			}
			else
			{
				// calculate
				DiscQualityCalculator calc = new DiscQualityCalculator(this.m_MovieItems,
					AppInfo.Instance.MSBObject.BurningData.SelectedMenuTheme,
					AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu);

				// The DVD bars use the single-layer and dual-layer media sizes; for Blu-ray, true
				// feeds the 720 bar and false the 1080 bar. The values are read against the 0.75
				// and 0.4 thresholds in QualityValueChanged.
				this.qualityDvd4_7.Value = calc.GetDVDQuality(VideoEncoder.DVDMediaSize.DVDSize);
				this.qualityDvd8_5.Value = calc.GetDVDQuality(VideoEncoder.DVDMediaSize.DLDVDSize);
				this.qualityBluray_720.Value = calc.GetBlurayQuality(true);
				this.qualityBluray_1080.Value = calc.GetBlurayQuality(false);

				// Disposed only after all four values have been read from it.
				calc.Dispose();
			}
		}

		#endregion



		#region IWizardPage Members

		/// <summary>
		/// Stops forward navigation only while the list is empty; going back is always allowed.
		/// </summary>
		public bool CanLeavePage(bool nextPage)
		{
			// there must be at least one movie
			if (nextPage == true && m_MovieItems.Count == 0)
			{
				MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
					Lang._("MovieShrinkBurn.ContentPage.NoneMovieItem.Caption2", "No movie added"),
					Lang._("MovieShrinkBurn.ContentPage.NoneMovieItem.Message", "Please add at least one movie"),
					false);

				return false;
			}

			return true;
		}

		public string HelpTopic
		{
			get
			{
				return GlobalDefines.HelpIDContentPage;
			}
		}

		public IWizardPage Next { get; set; }

		public void OnEnter(bool nextPage)
		{
			// set default header
			AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;
			AppInfo.Instance.Wizard.ShowNavigationControl(false);
			AppInfo.Instance.MainWindowTitleControl.IsHelpButtonEnabled = true;
			AppInfo.Instance.MainWindowTitleControl.IsHomeButtonEnabled = true;

			// Only the DVD/Blu-ray category shows the move and quality panels and turns on their
			// updates; both branches leave drag reordering off.
			if (AppInfo.Instance.MSBObject.Category == Categories.Category.msb_DVD_BluRay)
			{
				this.moveUpDownPanel.Visibility = Visibility.Visible;
				this.qualityPanel.Visibility = Visibility.Visible;

				this.m_UpdateJustDvdBluryPanels = true;
				this.contentList.AllowReorder = false;
			}
			else
			{
				this.moveUpDownPanel.Visibility = Visibility.Collapsed;
				this.qualityPanel.Visibility = Visibility.Collapsed;

				this.m_UpdateJustDvdBluryPanels = false;
				this.contentList.AllowReorder = false;
			}
		}

		public void OnEntered(bool nextPage)
		{
			if (nextPage == true)
			{
				// Items from an earlier visit are discarded whenever the page is reached going
				// forward.
				m_MovieItems.Clear();
			}
		}

		public void OnLeave(bool nextPage)
		{
			// if go forward save complete Duration
			if (nextPage == true)
			{
				// Adds up MovieItem.Duration, so movies of 90.5 and 30 give 120.5 in the same
				// unit.
				double completeDuration = 0;
				foreach (MovieItem mi in m_MovieItems)
				{
					completeDuration += mi.Duration;
				}

				AppInfo.Instance.CompleteDuration = completeDuration;
				// Assigns this page's collection to MovieItemList.
				AppInfo.Instance.MSBObject.MovieItemList = m_MovieItems;

				log.Info("CompleteDuration: " + completeDuration);
				log.Info("Movies count: " + m_MovieItems.Count);
			}
		}

		public IWizardPage Prev { get; set; }

		#endregion
		
		#region Eventhandling
		/// <summary>
		/// Builds a filter from the movie extensions: .avi, .m2ts and .mp4 give
		/// "Movies|*.avi;*.mp4". The separator is added only once the filter is non-empty, so it
		/// never starts with ';'.
		/// </summary>
		private void AddFileButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog fChooser = new System.Windows.Forms.OpenFileDialog();

			// get available movie extensions
			string filter = "";
			// The using block disposes the extension collection after the loop.
			using (var exts = Moviestudio.Instance.GetFileExtensions(Filetypes.Movie))
			{
				foreach (string ext in exts)
				{
					// don't show .m2ts extensions because they might be item split parts
					if (ext.Equals(".m2ts") == true)
					{
						continue;
					}

					if (filter.Length > 0)
					{
						filter += ";";
					}
					filter += "*" + ext;
				}
			}

			fChooser.Filter = "Movies|" + filter;
			fChooser.Multiselect = true;
			fChooser.Title = Lang._("MovieShrinkBurn.ContentPage.ExplorerFile", "Select movies");

			if (fChooser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				log.Info("Add movies via 'Add File'");
				string[] fileList = fChooser.FileNames;
				addMovieItems(fileList);
			}
		}

		private void AddFolderButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fChooser = new System.Windows.Forms.FolderBrowserDialog();

			// The stored value is the URI string written below; the dialog gets it as a native path.
			Uri lastDir = new Uri(utils.GetRegistryStringValue(GlobalDefines.REG_LAST_ADD_FOLDER, ""));
			// The dialog opens at the folder used last time.
			fChooser.SelectedPath = Pathes.UriToNativePath(lastDir);

			fChooser.ShowNewFolderButton = false;
			fChooser.Description = Lang._("MovieShrinkBurn.ContentPage.SelectFolder", "Select folder");
			if (fChooser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string path = fChooser.SelectedPath;
				if (path != null)
				{
					log.Info("Add movies via 'Add Folder'");
					// The chosen folder becomes a one-element array that FileListManager expands
					// into a list of files.
					string[] files = new string[] { path };

					// save folder for later time
					utils.SetRegistryValue(GlobalDefines.REG_LAST_ADD_FOLDER, Pathes.NativePathToUri(path).ToString());

					FileListManager flManager = new FileListManager(files);
					List<string> fileList = flManager.GetFilelist();

					// Unlike the drop handlers, this calls addMovieItems even when the folder
					// yields no files.
					addMovieItems(fileList.ToArray());
				}
			}
		}

		/// <summary>
		/// Drops reported by the list box are expanded the same way, and nothing happens when no
		/// files result.
		/// </summary>
		private void MovieListBox_OnFileDrop(object sender, MovieListBox.FileDropRoutedEventArgs e)
		{
			string[] files = e.DroppedPaths;

			FileListManager flManager = new FileListManager(files);
			List<string> fileList = flManager.GetFilelist();

			if (fileList.Count > 0)
			{
				log.Info("Add movies via 'Drag&Drop'");
				addMovieItems(fileList.ToArray());
			}
		}

		/// <summary>
		/// Refreshes the move buttons, then moves the IsSelected mark to the newly selected item.
		/// When the selection is cleared (index -1), the old item keeps its mark.
		/// </summary>
		private void MovieListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_UpdateJustDvdBluryPanels == true)
			{
				this.updateMoveUpDown(this.contentList.SelectedIndex);
			}

			// send selected item to other components
			if (this.contentList.SelectedIndex >= 0 && this.m_selectedMovieItem != (this.contentList.SelectedItem as MovieItem))
			{
				// deselect old item
				if (this.m_selectedMovieItem != null)
				{
					this.m_selectedMovieItem.IsSelected = false;
				}

				// set new selected item
				this.m_selectedMovieItem = (this.contentList.SelectedItem as MovieItem);
				this.m_selectedMovieItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Handles raw WPF drops by reading the FileDrop paths from the drag data.
		/// </summary>
		private void onDrop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

			FileListManager flManager = new FileListManager(files);
			List<string> fileList = flManager.GetFilelist();
			if (fileList.Count > 0)
			{
				log.Info("Add movies via 'Drag&Drop'");
				addMovieItems(fileList.ToArray());
			}
		}

		/// <summary>
		/// Removes the item and reinserts it one slot higher: selected index 2 ends up at 1. The up
		/// button is disabled at index 0, so the insert index stays at 0 or above. Removing the
		/// item drops the selection, so it is set again afterwards.
		/// </summary>
		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			// get selected MovieItem
			MovieItem mi = this.contentList.SelectedItem as MovieItem;
			int selIdx = this.contentList.SelectedIndex;

			// move item upwards
			this.m_MovieItems.RemoveAt(selIdx);
			this.m_MovieItems.Insert(selIdx - 1, mi);

			// restore selected item
			this.contentList.SelectedItem = mi;
		}

		/// <summary>
		/// After removal the list is one shorter, so inserting at selIdx + 1 moves the item down
		/// one place: with 4 items, index 1 goes to 2. The down button is disabled for the last
		/// index.
		/// </summary>
		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			// get selected MovieItem
			MovieItem mi = this.contentList.SelectedItem as MovieItem;
			int selIdx = this.contentList.SelectedIndex;

			// move item downwards
			this.m_MovieItems.RemoveAt(selIdx);
			this.m_MovieItems.Insert(selIdx + 1, mi);

			// restore selected item
			this.contentList.SelectedItem = mi;
		}

		/// <summary>
		/// Update state of MoveUp/Down buttons
		/// </summary>
		/// <param name="selectedIndex">is selected item index</param>
		private void updateMoveUpDown(int selectedIndex)
		{
			// Outside the DVD/Blu-ray category the buttons are left as they are.
			if (m_UpdateJustDvdBluryPanels == true)
			{
				bool enableUp = true;
				bool enableDown = true;

				// update disable state
				if (selectedIndex >= 0)
				{
					// can't move first item up
					if (selectedIndex == 0)
					{
						enableUp = false;
					}

					// can't move last item down
					if (selectedIndex == (m_MovieItems.Count - 1))
					{
						enableDown = false;
					}
				}
				else
				{
					// no item selected so disable both buttons
					enableUp = false;
					enableDown = false;
				}

				// update button state
				this.upButton.IsEnabled = enableUp;
				this.downButton.IsEnabled = enableDown;
			}
		}

		/// <summary>
		/// Removes the item passed as the command parameter, brings back the description box when
		/// the list is empty, and refreshes the DVD/Blu-ray panels.
		/// </summary>
		private void DeleteItemClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// get movie item to delete
			MovieItem itemToRemove = e.Parameter as MovieItem;
			if (itemToRemove == null)
			{
				return;
			}

			// remove Movie-Item
			this.m_MovieItems.Remove(itemToRemove);

			// show description box
			if (contentList.Items.Count == 0)
			{
				Storyboard sb = (Storyboard)this.Resources["fadeInDescriptionBox"];
				BeginStoryboard(sb);
			}

			if (m_UpdateJustDvdBluryPanels == true)
			{
				this.updateDiscQuality();
				
				if (this.contentList.SelectedIndex >= 0)
				{
					this.updateMoveUpDown(this.contentList.SelectedIndex);
				}
				else
				{
					// no item selected so update button state
					this.updateMoveUpDown(-1);
				}
			}
		}

		/// <summary>
		/// Delete is always executable.
		/// </summary>
		private void DeleteItemClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		private void PlayMovieClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// get movie item to play
			MovieItem itemToPlay = e.Parameter as MovieItem;
			if (itemToPlay == null)
			{
				return;
			}

			// show Preview Window in modal mode
			MoviePreviewWindow previewWindow = new MoviePreviewWindow(itemToPlay);
			previewWindow.Owner = Application.Current.MainWindow;
			previewWindow.ShowDialog();
		}

		private void PlayMovieClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		/// <summary>
		/// A click on an empty list opens the Add File dialog; once the list has items the click is
		/// left unhandled.
		/// </summary>
		private void ContentListBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// don't pass event to parent item
			if (contentList.HasItems == true)
				return;

			e.Handled = true;

			//start add file dialog
			AddFileButton_Click(null, null);
		}

		/// <summary>
		/// Colors a quality bar with semi-transparent (alpha 100) brushes: 0.75 and up is green,
		/// 0.4 and up orange, anything above 0 red. For example, 0.5 shows orange "Medium quality".
		/// At 0 only the tooltip is removed, and the previous color stays.
		/// </summary>
		private void QualityValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			e.Handled = true;

			// The cast expects the sender to be one of the ProgressBar quality bars.
			ProgressBar bar = sender as ProgressBar;
			double val = bar.Value;
			if (val >= 0.75)
			{
				// good
				bar.Foreground = new SolidColorBrush(Color.FromArgb(100, 0, 255, 0));
				bar.ToolTip = Lang._("MovieShrinkBurn.ContentPage.QualityGood", "Good quality");
			}
			else if (val >= 0.4)
			{
				// medium
				bar.Foreground = new SolidColorBrush(Color.FromArgb(100, 255, 127, 0));
				bar.ToolTip = Lang._("MovieShrinkBurn.ContentPage.QualityMedium", "Medium quality");
			}
			else
				if (val > 0.0)
				{
					// bad
					bar.Foreground = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
					bar.ToolTip = Lang._("MovieShrinkBurn.ContentPage.QualityBad", "Bad quality");
				}
				else
				{
					// no tooltip
					bar.ToolTip = null;
				}

		}

		#endregion
	}
}
