/*
 * Encodes a set of movies to one target location and tracks their progress. The constructor adds a
 * row for each movie to the shared progress list. It also routes each row's abort query through
 * this object's IsProgressAbort event and keeps the last answer. Run converts every row in the
 * list with the profile and target, either up to four at a time when the boxed encoder is active
 * or one after another. Each row's RunFinish is marshalled onto the UI dispatcher.
 * CompleteProgress weights each row's progress by its duration.
 */
using System;
using System.Threading.Tasks;
using MovieStudio.Interop;
using Peru;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using MovieShrinkBurn.Interfaces;
using System.Collections.ObjectModel;

namespace MovieShrinkBurn.Classes {

	public class ProgressVideoEncoderProject : IProgressProject {

		public delegate bool ProgressAbortHandler();
		public event ProgressAbortHandler IsProgressAbort;

		private FormatProfile               m_Profile       = null;
		private ObservableCollection<IProgressBaseItem>     m_ProgressList  = null;
		private Peru.Uri                    m_TargetUri;
		private bool                        m_RunAbort      = false;

		public ProgressVideoEncoderProject(ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList, FormatProfile profile, Peru.Uri targetUri) {

			m_ProgressList = progressList;
			m_Profile = profile;

			this.m_TargetUri = targetUri;

			ProgressBaseItem newItem;

			foreach (MovieItem movieItem in movieItems) {

				newItem = new ProgressBaseItem(movieItem, 10);
				newItem.IsProgressAbort += new ProgressBaseItem.ProgressAbortHandler(item_IsProgressAbort);

				m_ProgressList.Add(newItem);
			}
		}

		private bool item_IsProgressAbort() {
			// The event is invoked directly, so a handler must be subscribed before any row or Run
			// asks; with none it throws NullReferenceException.
			m_RunAbort = IsProgressAbort();

			return m_RunAbort;
		}

		~ProgressVideoEncoderProject() {
			m_ProgressList = null;
		}

		public bool Run(DoWorkEventArgs e) {

			bool bResult = false;

			if (Moviestudio.Instance.IsBoxedEncoder) {				

				ParallelOptions parallelOptions = new ParallelOptions();
				parallelOptions.MaxDegreeOfParallelism = 4;

				Parallel.ForEach( m_ProgressList, parallelOptions, ( progress) => {

					// In the parallel branch a true answer skips only this row; every other row
					// still makes its own check.
					if (IsProgressAbort()) {
						e.Cancel = true;
					} else {

						// bResult is shared by all parallel bodies, so Run returns whichever
						// conversion wrote it last.
						bResult = progress.Convert(m_Profile, m_TargetUri);

						// Invoke blocks the worker until RunFinish has run on the UI thread.
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
							progress.RunFinish();
						}));
					}
				});

			} else {

				foreach(IProgressBaseItem progress in m_ProgressList) {
					if (IsProgressAbort()) {
						e.Cancel = true;
						// The break stops the sequential loop, so no later row is converted.
						break;					
					} else {
						bResult = progress.Convert(m_Profile, m_TargetUri);
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
							progress.RunFinish();
						}));
					}
				}
			}

			return bResult;
		}


		public double CompleteProgress {
			get {
				double result = -1D;
				double totalProgress = 0D;

                foreach(IProgressBaseItem progressItem in m_ProgressList) {
                    totalProgress += (progressItem.ItemDuration * progressItem.Progress);
				}

                // The initial -1 is always overwritten. Example: durations 60 and 30 at progress
                // 0.5 and 1.0 give 30 + 30 = 60, and 60 / 90 = 0.667. A CompleteDuration of 0
                // yields NaN or infinity, since the math is double.
                result = totalProgress / AppInfo.Instance.CompleteDuration;

				return result;
			}
		}
	}
}
