/*
 * Tracks one MovieItem through encoding and burning as a bindable progress entry. Convert reads
 * the chosen profile, sizes the output between the bitrate calculator's limits and runs the
 * MovieStudio encoder. During encoding the encoder calls encoder_VideoEncoderCallback, which
 * pushes Progress and ProgressPicture and asks IsProgressAbort whether to stop. The m_RunAbort
 * flag links the two: once the callback sets it, the callback returns false to the encoder and
 * Convert reports false. StartBurnPhase and RunFinish move the item on afterwards, and every
 * setter except those of Label and MovieItem raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using static MovieShrinkBurn.Enumerations.EncoderPhases;
using System.Windows.Media.Imaging;
using MovieShrinkBurn.Interfaces;

namespace MovieShrinkBurn.Classes
{
	public class ProgressBaseItem : IProgressBaseItem, INotifyPropertyChanged
	{
		/// <summary>
		/// Handlers return true to request an abort. The callback invokes the event without a null
		/// check, so a handler must be attached before Convert runs.
		/// </summary>
		public delegate bool ProgressAbortHandler();
		public event ProgressAbortHandler IsProgressAbort;

		protected double m_Progress;
		/// <summary>
		/// Starts as "Active", and RunFinish changes it to "Finishing".
		/// </summary>
		private string m_ItemFinished = "Active";

		/// <summary>
		/// movie must not be null, because its Label is copied here. The other constructor takes
		/// the label separately and never dereferences movie.
		/// </summary>
		public ProgressBaseItem(MovieItem movie, int indexPriority = 10)
		{
			IsProgressIndeterminate = false;

			this.MovieItem = movie;
			this.Label = movie.Label;
			Progress = 0;
			ProgressPicture = null;
			Phase = EncoderPhase.Waiting;
			IsActiveProgress = false;

			IndexPriority = indexPriority;
		}

		public ProgressBaseItem(MovieItem movie, string label, int indexPriority)
		{
			IsProgressIndeterminate = false;

			this.MovieItem = movie;
			Label = label;
			Progress = 0;
			ProgressPicture = null;
			Phase = EncoderPhase.Waiting;
			IsActiveProgress = false;

			IndexPriority = indexPriority;
		}

		/// <summary>
		/// Current percentage of encoding.
		/// </summary>
		public double Progress
		{
			get { return m_Progress; }
			set
			{
				m_Progress = value;
				OnPropertyChanged("Progress");
			}
		}
		/// <summary>
		/// Label name of the video.
		/// </summary>
		public string Label
		{
			get;
			set;
		}
		/// <summary>
		/// Returns 0 when no MovieItem is attached, which keeps this property usable when the
		/// second constructor was given a null movie.
		/// </summary>
		public double ItemDuration
		{
			get
			{
				if (this.MovieItem == null)
					return 0;

				return this.MovieItem.Duration;
			}
		}
		public BitmapSource ProgressPicture
		{
			get { return m_ProgressPicture; }
			set
			{
				m_ProgressPicture = value;
				OnPropertyChanged("ProgressPicture");
			}
		}
		private BitmapSource m_ProgressPicture;
		private MovieShrinkBurn.Enumerations.EncoderPhases.EncoderPhase m_Phase;
		/// <summary>
		/// Current phase of encoding.
		/// </summary>
		public MovieShrinkBurn.Enumerations.EncoderPhases.EncoderPhase Phase
		{
			get { return m_Phase; }
			set
			{
				m_Phase = value;
				OnPropertyChanged("Phase");
			}
		}
		private bool m_IsActiveProgress;
		public bool IsActiveProgress
		{
			get { return m_IsActiveProgress; }
			set
			{
				m_IsActiveProgress = value;
				OnPropertyChanged("IsActiveProgress");
			}
		}
		private bool m_IsProgressIndeterminate;
		public bool IsProgressIndeterminate
		{
			get { return m_IsProgressIndeterminate; }
			set
			{
				m_IsProgressIndeterminate = value;
				OnPropertyChanged("IsProgressIndeterminate");
			}
		}

		public string ItemFinished
		{
			get { return m_ItemFinished; }
			set
			{
				// A null value is stored as an empty string, and assigning the current value again
				// raises no event. Every assignment, including an unchanged one, is echoed to the
				// console.
				string locVal = (value == null) ? "" : value;

				Console.WriteLine("-> ItemFinished = " + value + " (" + locVal + " / " + m_ItemFinished + ")");

				if (m_ItemFinished == locVal)
					return;

				m_ItemFinished = locVal;
				OnPropertyChanged("ItemFinished");
			}
		}

		/// <summary>
		///  Coresponding / related MovieItem 
		/// </summary>
		public MovieItem MovieItem
		{
			set;
			get;
		}

		public void RunFinish()
		{
			ItemFinished = "Finishing";
		}

		#region Interface System.ComponentModel.INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

		#region Interface MovieShrinkBurn.Interfaces.IProgressBaseItem

		/// <summary>
		/// Set only by the encoder callback. Once it turns true nothing in this class sets it back,
		/// so every later Convert on this item returns false.
		/// </summary>
		private bool m_RunAbort = false;

		private int m_IndexPriority;
		/// <summary>
		/// The first constructor defaults this to 10, and Convert lowers it to 5 when encoding
		/// starts.
		/// </summary>
		public int IndexPriority
		{
			get { return m_IndexPriority; }
			set
			{
				m_IndexPriority = value;
				OnPropertyChanged("IndexPriority");
			}
		}

		public bool Convert(FormatProfile selectedProfile, Peru.Uri targetUri)
		{
			// The output path is discarded by this overload.
			string dummy;
			return Convert(selectedProfile, targetUri, out dummy);
		}
		/// <summary>
		/// Encodes MovieItem once. The target size is placed between the calculator's minimum and
		/// maximum according to the profile Quality. sOutputUri is set even if encoding fails.
		/// Returns false on encoder failure or after an abort.
		/// Sets Phase, IsActiveProgress and IndexPriority for the run and leaves them set
		/// afterwards.
		/// </summary>
		public bool Convert(FormatProfile selectedProfile, Peru.Uri targetUri, out string sOutputUri)
		{
			double duration = MovieItem.Duration;
			int correctedFrRateNum = 0, correctedFrRateDen = 0;
			// MovieItem must be loaded and non-null. Its frame rate is passed as a double, so
			// 30000/1001 becomes about 29.97, and the corrected fraction returned here is used for
			// both sizing and encoding.
			FormatProfile.GetOptimalFramerate(((((double)MovieItem.FrameRateNum) / ((double)MovieItem.FrameRateDen))), -1, out correctedFrRateNum, out correctedFrRateDen);

			int audioChannelCount = MovieItem.AudioChannelCount;

			int maxSize = 0;
			MovieStudio.Interop.Profile.BitrateCalculatorResult calculateResult = null;
			Phase = EncoderPhase.Encoding;
			IsActiveProgress = true;
			IndexPriority = 5;

			bool runOk = false;
			// die Profileinstellungen in das Job-Bitrate-Calculator einlesen und die vorgegebene Quality via bitrateCalculator berechnen
			using (MovieStudio.Interop.Profile.Profile profile = AppInfo.Instance.MSBObject.Format.GetProfile(selectedProfile.ProfileIndex))
			{
				MovieStudio.Interop.Profile.VideoAspect profileVideoAspect;
				using (MovieStudio.Interop.Profile.Video pVideo = profile.Video)
				{
					using (MovieStudio.Interop.Profile.VideoAspect pVideoAspect169 = pVideo.Aspect169)
					{
						// A 16:9 clip uses the profile's 16:9 settings when they exist. Otherwise
						// 4:3 is used if present, and 16:9 is the last fallback.
						if (MovieItem.Is169 && pVideoAspect169 != null)
						{
							// The aspect is fetched again rather than reusing the variable from
							// the using statement, because that variable is disposed when its
							// block ends. profileVideoAspect is disposed explicitly after
							// encoding.
							profileVideoAspect = pVideo.Aspect169;
						}
						else
						{
							using (MovieStudio.Interop.Profile.VideoAspect pVideoAspect43 = pVideo.Aspect43)
							{
								if (pVideoAspect43 != null)
								{
									profileVideoAspect = pVideo.Aspect43;
								}
								else
								{
									profileVideoAspect = pVideo.Aspect169;
								}
							}
						}
					}
				}

				using (MovieStudio.Interop.Profile.Audio pAudio = profile.Audio)
				{
					using (MovieStudio.Interop.Profile.BitrateCalculator bitrateCalculator = new MovieStudio.Interop.Profile.BitrateCalculator(profileVideoAspect, pAudio, duration, correctedFrRateNum, correctedFrRateDen, audioChannelCount))
					{

						// The target is placed linearly by Quality. For example, MinSize 100,
						// MaxSize 500 and Quality 0.5 give 100 + 400 × 0.5 = 300, so Quality 0
						// means the smallest allowed size and 1 the largest.
						double size = bitrateCalculator.MinSize + ((bitrateCalculator.MaxSize - bitrateCalculator.MinSize) * selectedProfile.Quality);
						// calculateResult outlives this using block because Encode needs it. It is
						// disposed after encoding.
						calculateResult = bitrateCalculator.GetResultForSize(size, profileVideoAspect, pAudio);

						int maxLocSize = (int)(0.5f + size);
						if (maxLocSize == 0)
							maxLocSize = 1;
						int quality = calculateResult.Quality;
					}
				}


				// "Encode"
				MovieStudio.Interop.ItemData.VideoItemData sourceItem = new MovieStudio.Interop.ItemData.VideoItemData();
				sourceItem.Init(MovieItem.SourceUri, MovieItem.Duration);

				System.Collections.Generic.List<MovieStudio.Interop.ItemData.ItemData> itemDataList = new List<MovieStudio.Interop.ItemData.ItemData>();
				itemDataList.Add(sourceItem);

				Peru.Uri outputUri = utils.GetOutputURI(MovieItem.Label, profile.Extension, targetUri);
				// The path is assigned before Encode runs, so the caller receives it even when
				// encoding fails.
				sOutputUri = outputUri.ToString();

				MovieStudio.Interop.Video.VideoEncoder encoder = new MovieStudio.Interop.Video.VideoEncoder();
				// While Encode runs, every progress report from the encoder goes to this item's
				// callback, which also polls for an abort.
				encoder.VideoEncoderCallback += new MovieStudio.Interop.Video.VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);

				using (MovieStudio.Interop.Profile.Video profileVideo = profile.Video)
				{
					using (MovieStudio.Interop.Profile.Audio profileAudio = profile.Audio)
					{
						runOk = encoder.Encode(itemDataList, outputUri, profileVideo, profileAudio, calculateResult, correctedFrRateNum, correctedFrRateDen);
					}
				}

				// These three objects were created outside using blocks, so they are released here
				// once Encode has returned.
				sourceItem.Dispose();
				profileVideoAspect.Dispose();
				calculateResult.Dispose();
			}

			// An abort during this or any earlier run turns a successful encode into a false
			// result.
			if (m_RunAbort == true)
			{
				if (runOk == true)
					runOk = false;
			}

			return runOk;
		}

		private bool encoder_VideoEncoderCallback(MovieStudio.Interop.Video.VideoEncoder encoder, MovieStudio.Interop.Video.VideoEncoderProgress progress)
		{
			if (m_RunAbort == false)
			{
				double vprogress = progress.Progress;
				// Negative progress is clamped to 0, and other values pass through unchanged.
				if (vprogress < 0)
					vprogress = 0;

				Progress = vprogress;

				// The native picture is disposed once it has been converted into a BitmapSource.
				using (MovieStudio.Interop.Video.VideoPicture cpic = progress.Picture)
				{
					ProgressPicture = cpic.CreateBitmapSource();
				}

				// Subscribers are asked once per callback. After the first true, later callbacks
				// skip all updates and keep returning false.
				m_RunAbort = IsProgressAbort();
			}

			return !m_RunAbort;
		}

		/// <summary>
		/// Only Phase and IsActiveProgress change here, while Progress and ProgressPicture keep the
		/// values the encoder last reported.
		/// </summary>
		public void StartBurnPhase()
		{
			Phase = EncoderPhase.Burning;
			IsActiveProgress = true;
		}

		#endregion
	}
}
