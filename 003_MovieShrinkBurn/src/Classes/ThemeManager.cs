/*
 * Fills an observable list of theme items by having an interop theme manager scan the
 * application's themes folder and copying each theme's text, preview and theme URIs into a
 * ThemeItem. Dispose or the finalizer releases the interop manager once.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MovieStudio.Interop.ThemeXml;
using System.Runtime.CompilerServices;

namespace MovieShrinkBurn.Classes
{
	public class ThemeManager : IDisposable
	{
		private ObservableCollection<ThemeItem> m_ThemeItems = new ObservableCollection<ThemeItem>();
		private MovieStudio.Interop.ThemeXml.ThemeManager m_ThemeManager;

		public ObservableCollection<ThemeItem> ThemeItems
		{
			get { return m_ThemeItems; }
		}

		public ThemeManager()
		{
			// In the designer nothing is scanned, so the list stays empty and the interop manager
			// stays null.
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				return;
			}
			m_ThemeManager = new MovieStudio.Interop.ThemeXml.ThemeManager();
			m_ThemeManager.ScanPath(AppInfo.Instance.ThemesPath);
			for (int themeIndex = 0; themeIndex < m_ThemeManager.ThemeCount; themeIndex++)
			{
				// Each interop theme is disposed right after its values are copied.
				using (MovieStudio.Interop.ThemeXml.ThemeXml theme = m_ThemeManager.GetTheme(themeIndex))
				{
					m_ThemeItems.Add(new ThemeItem(theme.TextID, theme.DefaultText, theme.PreviewURI, theme.ThemeURI));
				}
			}
		}

		~ThemeManager()
		{
			Dispose();
		}

		private bool m_bIsDisposed;

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			// The flag makes a second call a no-op.
			if (m_bIsDisposed == false)
			{
				m_bIsDisposed = true;
				if (m_ThemeManager != null)
				{
					m_ThemeManager.Dispose();
				}
				m_ThemeManager = null;
			}
		}

		public void Dispose()
		{
			DisposeInstance();
			// Resources are already released, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}
	}
}
