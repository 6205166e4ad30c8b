/*
 * Reads a video file once through a MovieStudio VideoSource and keeps its metadata, a still
 * picture from the middle of the clip and a selection flag for display. load must run before the
 * other members hold anything useful. It fills the fields, classifies the clip as 16:9 or not, and
 * reports failure by returning false instead of throwing. MovieIcon picks an icon resource from
 * the frame width and the selection state, and setting IsSelected raises a change for MovieIcon so
 * a bound icon is refreshed.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;
using Common.Logging.Classes;

namespace MovieShrinkBurn.Classes
{
	public class MovieItem : INotifyPropertyChanged
	{
		private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private BitmapSource m_VideoPicture = null;
		private Peru.Uri m_SourceUri = null;
		private string m_Label = "";
		private string m_LabelWithExtension = "";
		private double m_Duration = 0;
		private string m_Resolution = "";
		/// <summary>
		/// Stays -1 until load runs, and load then sets it to 0 without reading a channel count
		/// from the source.
		/// </summary>
		private int m_AudioChannelCount = -1;
		private int m_Width = 0, m_Height = 0, m_PixelAspectNum = 0, m_PixelAspectDen = 0;
		private int m_FrameRateNum = 0, m_FrameRateDen = 0;
		private bool m_Is169 = false;
		private bool m_IsSelected = false;

		public bool load(Peru.Uri sourceUri)
		{
			double ratio169Min = 4.0 / 3.0;
			double ratio169Max = 16.0 / 9.0;

			// Half the gap between 4:3 and 16:9, so the cut-off is 4/3 + 2/9 = 14/9 (about 1.556),
			// and ratios at or below it count as not 16:9.
			double ratioCheckDelta = (ratio169Max - ratio169Min) / 2;

			try
			{
				// Reset on the field directly, so reloading raises no MovieIcon change.
				m_IsSelected = false;
				m_SourceUri = sourceUri;
				using (MovieStudio.Interop.Video.VideoSource videoSource = new MovieStudio.Interop.Video.VideoSource(m_SourceUri, false))
				{
					if (!videoSource.IsOpened)
						videoSource.Open();

					if (videoSource != null)
					{
						m_Resolution = videoSource.Width.ToString() + " x " + videoSource.Height.ToString();

						m_Label = Peru.Pathes.GetFileNameWithoutExtension(m_SourceUri);
						m_LabelWithExtension = Peru.Pathes.GetFilename(m_SourceUri);
						m_Duration = videoSource.Duration;
						m_AudioChannelCount = 0;

						m_FrameRateNum = videoSource.FrameRateNum;
						m_FrameRateDen = videoSource.FrameRateDen;
						m_Width = videoSource.Width;
						m_Height = videoSource.Height;
						// These two fields receive the frame width and height, not the source's
						// pixel aspect values.
						m_PixelAspectNum = m_Width;
						m_PixelAspectDen = m_Height;

					    // Width and height cancel out, so ratio equals the source's PixelAspectNum
					    // / PixelAspectDen. For example, 16/9 gives about 1.778 and counts as
					    // 16:9, while 4/3 gives 1.333 and does not. A zero denominator yields
					    // infinity or NaN, and a negative or NaN ratio fails the first branch, so
					    // all of these set Is169 to true.
					    double pixelAspect = ((double)(videoSource.PixelAspectNum * videoSource.Height)) / (videoSource.PixelAspectDen * videoSource.Width);
					    double ratio = (videoSource.Width * pixelAspect) / videoSource.Height;

					    if (ratio >= 0 && ratio <= ratio169Min+ratioCheckDelta)
					    {
					        m_Is169 = false;
					    }
					    else 
					    {
					        m_Is169 = true;
					    }

						// A negative duration rejects the clip, but the fields above have already
						// been overwritten by then.
						if (videoSource.Duration < 0)
						{
							videoSource.Close();
							return false;
						}

						// The preview is the first picture decoded from the middle of the clip. If
						// none comes back, VideoPicture keeps whatever it held before.
						videoSource.SkipToTime(videoSource.Duration / 2.0f);
						using (MovieStudio.Interop.Video.VideoPicture picture = videoSource.getNextPicture(true))
						{
							if (picture != null)
							{
								m_VideoPicture = picture.CreateBitmapSource();
							}
						}

						videoSource.Close();
					}
				}

			}
			catch (MovieStudio.Interop.Video.FileCouldNotBeOpenedException ex)
			{
				// Both handlers only log, so callers learn of any failure solely through the false
				// result.
				log.Exception(ex);
				return false;
			}
			catch (Exception ex)
			{
				log.Exception(ex);
				return false;
			}

			return true;
		}

		public BitmapSource VideoPicture
		{
			get { return m_VideoPicture; }
		}
		public Peru.Uri SourceUri
		{
			set { m_SourceUri = value; }
			get { return m_SourceUri; }
		}
		public string Label
		{
			set { m_Label = value; }
			get { return m_Label; }
		}
		public double Duration
		{
			set { m_Duration = value; }
			get { return m_Duration; }
		}
		public string Resolution
		{
			set { m_Resolution = value; }
			get { return m_Resolution; }
		}
		public int AudioChannelCount
		{
			set { m_AudioChannelCount = value; }
			get { return m_AudioChannelCount; }
		}
		public bool Is169
		{
			get { return m_Is169; }
		}
		public int FrameRateNum
		{
			get { return m_FrameRateNum; }
		}
		public int FrameRateDen
		{
			get { return m_FrameRateDen; }
		}

		public int PixelAspectNum
		{
			get { return m_PixelAspectNum; }
		}
		public int PixelAspectDen
		{
			get { return m_PixelAspectDen; }
		}
		public int Width
		{
			get { return m_Width; }
		}
		public int Height
		{
			get { return m_Height; }
		}

		public string DurationTimeString
		{
			get
			{
				// The custom "hh" format shows only the hours component, so 90061 seconds (1 day
				// 01:01:01) is shown as "01:01:01".
				TimeSpan ts = TimeSpan.FromSeconds(Duration);
				return ts.ToString(@"hh\:mm\:ss");
			}
		}

		public bool IsSelected
		{
			get { return m_IsSelected; }
			set
			{
				m_IsSelected = value;
				// Only MovieIcon is announced, because its resource key depends on the selection.
				// No change event is raised for IsSelected itself.
				OnPropertyChanged("MovieIcon");
			}
		}
		public ImageSource MovieIcon
		{
			get
			{
				string resourceKey = null;

				// For example, a width of 1920 gives FullHD, 1280 gives HD and 720 gives SD. A
				// selected item appends ".Selected", as in "...HD.Selected".
				if (m_Width >= 1440)
					resourceKey = "MovieShrinkBurn.Style.ContentPage.FullHD";
				else if (m_Width >= 960)
					resourceKey = "MovieShrinkBurn.Style.ContentPage.HD";
				else
					resourceKey = "MovieShrinkBurn.Style.ContentPage.SD";

				if (resourceKey != null && resourceKey.Length > 0)
				{
					if (IsSelected)
						resourceKey += ".Selected";

					return (ImageSource)Application.Current.Resources[resourceKey];
				}

				return null;
			}
		}

		#region overrides

		public override string ToString()
		{
			return Label;
		}

		#endregion

		public MovieItem ThisItem { get { return this; } }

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
	}
}
