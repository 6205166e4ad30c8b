/*
 * Static helpers used across the application. They cover a per-process cache of frozen bitmaps
 * loaded from pack URIs of the running assembly, and a generator of output file URIs that skips
 * names already on disk or already handed out. There is also path-to-URI conversion, string,
 * boolean and double settings under one per-user registry key, and a visual-tree ancestor search.
 * The image cache and the list of handed-out URIs are static and persist until cleared or the
 * process ends.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Peru;
using System.Text;
using Microsoft.Win32;

namespace MovieShrinkBurn.Classes {
	public static class utils {

		/// <summary>
		/// Keys are lower-cased resource names, so lookups ignore case. Failed loads are never
		/// added, so they are retried on each call.
		/// </summary>
		private static Dictionary<string, BitmapImage> m_mapImageSources = new Dictionary<string, BitmapImage>();

		public static BitmapImage getImageSourceFromResourceFile(string sResourceName, bool bCatchExceptions = false) {

			lock(m_mapImageSources) {
			
				string sKey = sResourceName.ToLower();

				if (m_mapImageSources.ContainsKey(sKey)) {
					return m_mapImageSources[sKey];

				} else {
					try {
						BitmapImage oImageSource = new BitmapImage();
	
						oImageSource.BeginInit();
						string sAssemblyName = Assembly.GetExecutingAssembly().FullName;
						// The resource name is appended directly after "component", so it must
						// begin with a slash, for example "/Images/a.png".
						oImageSource.UriSource = new System.Uri("pack://application:,,,/" + sAssemblyName + ";component" + sResourceName);
						oImageSource.EndInit();
	
						// A frozen image can be read from any thread, which lets one cached
						// instance serve all callers.
						if (oImageSource.CanFreeze) {
							oImageSource.Freeze();
						}
	
						m_mapImageSources.Add(sKey, oImageSource);
						return oImageSource;
					} catch (Exception ex) {
						if (bCatchExceptions) {
							return null;
						} else {
							throw ex;
						}
					}
				}
			}
		}

		/// <summary>
		/// Every URI returned by GetOutputURI stays here until ClearOutputURIs runs, so two jobs in
		/// one run cannot get the same name before either file exists.
		/// </summary>
		private static List<Peru.Uri> m_OutputUris = new List<Peru.Uri>();

		public static void ClearOutputURIs() {
			m_OutputUris.Clear();
		}

		/// <summary>
		/// On a static method, Synchronized locks the type, so concurrent callers cannot pick the
		/// same free name.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static Peru.Uri GetOutputURI(string label, string extension, Peru.Uri targetUri) {

			Peru.Uri result;

			int i = 0;
			bool continueLoop = false;

			// Example: label "Movie" and extension "mp4" try Movie.mp4, then Movie(1).mp4,
			// Movie(2).mp4 and so on, until a name neither exists on disk nor is in m_OutputUris.
			do {
				StringBuilder sb = new StringBuilder();

				sb.Append(label);
				if (i > 0) {
					sb.Append("(").Append(i).Append(")");
				}
				sb.Append(".").Append(extension);

				result = new Peru.Uri(targetUri, new Peru.Uri(sb.ToString()));

				i++;

				if (Peru.System.FileExists(result)==true || m_OutputUris.Contains(result) == true) {
					// take next number
				} else {
					continueLoop = true;
				}

			} while (continueLoop == false);

			m_OutputUris.Add(result);

			return result;
		}

		public static Peru.Uri GetRelativePeruUriFromString(string sPath, bool bIsFolder) {

			// Null or empty input gives null. For a folder, "a/b" becomes "a\b\" before
			// conversion.
			if (sPath == null || sPath.Length < 1) {
				return null;
			}

			// Replace '/' with '\'
			string sNewPath = sPath.Replace('/', '\\');
	
			if (bIsFolder) {
				if (sNewPath.EndsWith("\\") == false) {
					sNewPath += @"\";
				}
			}
	
			return Pathes.NativePathToUri(sNewPath);
		}

		public static void SetRegistryValue(string valueName, string value) {
			//Registry			
			using (RegistryKey myKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey)) {
				myKey.SetValue(valueName, value);
			}
		}

		public static string GetRegistryStringValue(string valueName, string defaultValue) {

			using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey)) {
				if (myKey != null) {
					// A missing key returns an empty string rather than defaultValue. A missing
					// value inside an existing key returns defaultValue.
					return (string)myKey.GetValue(valueName, defaultValue);
				}
				else {
					return "";
				}
			}
		}

		public static bool GetRegistryBooleanValue(string valueName, string defaultValue) {

			using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey)) {
				if (myKey == null) {
					// A missing key gives false whatever defaultValue is. Otherwise the stored or
					// default text goes through Convert.ToBoolean, which accepts "True" or "False"
					// in any case and throws on other text.
					return false;
				}
				else {
					return Convert.ToBoolean(myKey.GetValue(valueName, defaultValue));
				}
			}
		}

		public static double GetRegistryDoubleValue(string valueName, double fDefaultValue) {

			using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey)) {
				if (myKey == null) {
					return fDefaultValue;
				} else {
					string sDefaultValue = fDefaultValue.ToString();
					string sValue = (string)myKey.GetValue(valueName, sDefaultValue);
					return Convert.ToDouble(sValue);
				}
			}
		}

		public static void SetRegistryDoubleValue(string valueName, double fValue) {
			//Registry
			string sValue = fValue.ToString();
			SetRegistryValue(valueName, sValue);
		}
	    
        /// <summary>
        /// With bReturnTopMost false, this returns the nearest T at or above current. With true, it
        /// recurses upward from each match and returns the outermost T. It returns null when there
        /// is none.
        /// </summary>
        public static T FindAnchestor<T>(this DependencyObject current, bool bReturnTopMost = false)
        where T : DependencyObject {
            while (current != null) {
                if (current is T) {
                    // We found a match

                    if (bReturnTopMost == false) {
                        return (T)current;
                    } else {
                        // We want to analyze all items and return the top one
                        DependencyObject higherElement =  FindAnchestor<T>(VisualTreeHelper.GetParent(current), bReturnTopMost);
                        if ((higherElement != null) && (higherElement is T)) {
                            return (T)higherElement;
                        } else {
                            return (T)current;
                        }
                    }
                }

                // We still didn't find a match
                current = VisualTreeHelper.GetParent(current);
            }

            // We've reached the end of the logical tree
            return null;
        }
    }
}
