/*
 * Collects the paths of importable movie files from a set of folders or single file paths.
 * GetFilelist walks each existing directory breadth-first through subFolders and scans every
 * folder's files. It keeps a file only if its lowercased extension is in a static list, built once
 * from the movie-studio import extensions without .m2ts, and its name does not start with "$". An
 * entry that is not an existing directory is checked as a single file path. A failure on one
 * folder or entry is logged and that item is skipped, so the scan goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop;

namespace MovieShrinkBurn.Classes
{
    public class FileListManager
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Entries to scan; each may be a directory or a file path, and a null array adds nothing.
        /// </summary>
        private string[] folder;

        /// <summary>
        /// Collects the matches and is returned itself by GetFilelist; it is not cleared there, so
        /// each call appends to what earlier calls found.
        /// </summary>
        private List<string> moviePathes = new List<string>();
        /// <summary>
        /// Static, so the extension list is built once and shared by all instances; it is null
        /// until the first GetFilelist call.
        /// </summary>
        private static List<string> m_aValidExtensions;

        public FileListManager(string[] folder)
        {
            this.folder = folder;
        }

        public FileListManager(string folder)
        {
            this.folder = new string[] { folder };
        }

        public List<string> GetFilelist()
        {
            // init valid extensions
            if (m_aValidExtensions == null)
            {
                initExtensions();
            }

            if (folder != null)
            {
                foreach (string single in folder)
                {
                    // Directories go through the recursive scan; anything else, including a path
                    // that does not exist, falls to the single-file check below.
                    if (Directory.Exists(single))
                    {
                        // Holds the root itself plus the subfolders found, so files directly in
                        // the root are scanned too.
                        List<string> subfolders = subFolders(single);
                        foreach (string sub in subfolders)
                        {
                            try
                            {
                                // Reads only the files directly in sub, since subFolders already
                                // supplies each nested folder.
                                string[] fileList = Directory.GetFiles(sub);
                                for (int j = 0; j < fileList.Length; j++)
                                {
                                    FileInfo info = new FileInfo(fileList[j]);
                                    // Extension includes the leading dot, e.g. "Clip.MP4" gives
                                    // ".MP4", which isValidExtension lowercases before comparing.
                                    if (isValidExtension(info.Extension) && !info.Name.StartsWith("$"))
                                    {
                                        moviePathes.Add(fileList[j]);
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException)
                            {
                                log.Info("Isn't ImageBitmap(Unauthorized): " + sub);
                            }
                            catch (Exception ex)
                            {
                                log.Info("Isn't ImageBitmap: " + sub);
                                log.Exception(ex);
                                Peru.Uri capturedValue = new Peru.Uri(sub); // only to see the value in the debugger
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            FileInfo info = new FileInfo(single);
                            // FileInfo checks only the name here, so a path that does not exist is
                            // still added when its extension and name pass.
                            if (isValidExtension(info.Extension) && !info.Name.StartsWith("$"))
                            {
                                moviePathes.Add(single);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Info("Isn't ImageBitmap: " + single);
                            log.Exception(ex);
                            Peru.Uri capturedValue = new Peru.Uri(single); // only to see the value in the debugger
                        }
                    }
                }
            }

            return moviePathes;
        }

        private bool isValidExtension(string sExtension)
        {
            // Lowercasing makes the match case-insensitive, since initExtensions stores every
            // entry lowercased; otherwise the comparison is exact.
            string sFileExt = sExtension.ToLower();
            foreach (string sValidExt in m_aValidExtensions)
            {
                if (sValidExt.Equals(sFileExt))
                {
                    return true;
                }
            }
            return false;
        }

        private void initExtensions()
        {
            m_aValidExtensions = new List<string>();

            // get supported movie extensions
            using (MovieStudio.Interop.FileExtensions fileExtensions = Moviestudio.Instance.GetFileExtensions(MovieStudio.Interop.Filetypes.MovieImport))
            {
                foreach (string ext in fileExtensions)
                {
                    // .m2ts is dropped even when the import list offers it.
                    if (!ext.ToLower().Equals(".m2ts"))
                    {
                        m_aValidExtensions.Add(ext.ToLower());
                    }
                }
            }
        }

        /// <summary>
        /// The for loop re-reads Count, so folders appended during the loop are visited in turn.
        /// E.g. root A with children B and C, and D under B, gives [A, B, C, D].
        /// </summary>
        private List<string> subFolders(string path)
        {
            List<string> folderPathes = new List<string>();
            folderPathes.Add(path);

            for (int i = 0; i < folderPathes.Count; i++)
            {
                try
                {
                    string folderPath = folderPathes[i];
                    DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

                    // check is the directory is visible
                    if (dirInfo.Attributes.HasFlag(FileAttributes.Directory) &&
                        !dirInfo.Attributes.HasFlag(FileAttributes.ReparsePoint) &&
                        !dirInfo.Attributes.HasFlag(FileAttributes.NotContentIndexed))
                    {
                        // Reached only for a directory without the ReparsePoint or
                        // NotContentIndexed attribute; such a folder still stays in the list, so
                        // its own files are scanned, but its children are not added.
                        string[] folder = Directory.GetDirectories(folderPath);
                        if (folder.Length > 0)
                        {
                            for (int j = 0; j < folder.Length; j++)
                            {
                                folderPathes.Add(folder[j]);
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Only UnauthorizedAccessException is caught; that folder's children are
                    // skipped and the loop continues, while any other exception leaves the method.
                    log.Exception(ex);
                }
            }

            return folderPathes;
        }
    }
}
