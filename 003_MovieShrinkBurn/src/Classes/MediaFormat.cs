using System.ComponentModel;

namespace MovieShrinkBurn.Classes
{
	/// <summary>
	/// Wraps the interop MediaFormat and switches between the normal and dark icon on selection,
	/// notifying bindings.
	/// </summary>
	public class MediaFormat : INotifyPropertyChanged
	{
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		private string m_IconName;
		private string m_IconNameOriginal;
		private string m_IconNameDark;
		private MovieStudio.Interop.Profile.MediaFormat m_Format;

		/// <summary>
		/// Initializes a new instance of the <see cref="MediaFormat"/> class.
		/// </summary>
		/// <param name="format">The format.</param>
		public MediaFormat(MovieStudio.Interop.Profile.MediaFormat format)
		{
			// save old MediaFormat class
			m_Format = format;

			// lade passendes Symbol
			m_IconName = format.IconName;
			m_IconNameOriginal = format.IconName;

			// create DARK icon name
			int lastIndex = m_IconName.LastIndexOf('.');
			// The dark name is formed by inserting "_dark" before the last dot, e.g. "dvd.png"
			// becomes "dvd_dark.png". IconName must contain a dot, since -1 from LastIndexOf makes
			// Insert throw.
			m_IconNameDark = m_IconName.Insert(lastIndex, "_dark");
		}

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		/// <value>The format.</value>
		public MovieStudio.Interop.Profile.MediaFormat Format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}

		/// <summary>
		/// Gets the name of the icon.
		/// </summary>
		/// <value>The name of the icon.</value>
		public string IconName
		{
			get { return m_IconName; }
		}

		/// <summary>
		/// Updates the icon.
		/// </summary>
		public void updateIcon(bool isSelected)
		{
			if (isSelected == true)
			{
				m_IconName = m_IconNameDark;
			}
			else
			{
				m_IconName = m_IconNameOriginal;
			}
			// Raised on every call, even when the name is unchanged.
			OnPropertyChanged("IconName");
		}


		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
