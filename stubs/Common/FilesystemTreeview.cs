// Stand-in for the maker's Common library (not available here): a tree of the computer's folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.FilesystemTreeview
{
    public class FilesystemTreeview : TreeView
    {
    }

    /// A folder in the tree; its subfolders are read when it is first expanded.
    public class TreeViewItemEx : TreeViewItem
    {
        public Peru.Uri uri;

        internal bool ChildrenLoaded;

        internal string NativePath
        {
            get { return Peru.Pathes.UriToNativePath(uri); }
        }
    }

    public interface ITreeviewEventListener
    {
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
    }

    public interface IFolderTreeControl
    {
        void SelectFolder(Peru.Uri folder);
        void Refresh();
    }

    /// Fills a FilesystemTreeview with the home folder and the file system roots and tells the listener
    /// about clicks and selections.
    public class FolderTreeControl : IFolderTreeControl
    {
        private readonly FilesystemTreeview m_Treeview;
        private readonly ITreeviewEventListener m_Listener;

        public FolderTreeControl(FilesystemTreeview treeview, ITreeviewEventListener listener)
        {
            m_Treeview = treeview;
            m_Listener = listener;
            m_Treeview.Items.Clear();
            List<string> roots = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) };
            roots.AddRange(Path.DirectorySeparatorChar == '/' ? new[] { "/" } : Directory.GetLogicalDrives());
            foreach (string root in roots)
            {
                if (!Directory.Exists(root))
                    continue;
                TreeViewItemEx item = CreateItem(root);
                item.Header = root;
                m_Treeview.Items.Add(item);
            }
            m_Treeview.SelectedItemChanged += Treeview_SelectedItemChanged;
        }

        /// Expands the tree down to the folder and selects it; an ArgumentException when the folder is not
        /// in the tree.
        public void SelectFolder(Peru.Uri folder)
        {
            string path = Path.GetFullPath(Peru.Pathes.UriToNativePath(folder)).TrimEnd(Path.DirectorySeparatorChar);
            TreeViewItemEx best = null;
            foreach (TreeViewItemEx root in m_Treeview.Items)
            {
                string rootPath = root.NativePath.TrimEnd(Path.DirectorySeparatorChar);
                if (IsInside(path, rootPath) && (best == null || rootPath.Length > best.NativePath.TrimEnd(Path.DirectorySeparatorChar).Length))
                    best = root;
            }
            TreeViewItemEx item = best;
            while (item != null && item.NativePath.TrimEnd(Path.DirectorySeparatorChar) != path)
            {
                LoadChildren(item);
                item.IsExpanded = true;
                TreeViewItemEx inner = null;
                foreach (TreeViewItemEx child in item.Items)
                    if (IsInside(path, child.NativePath.TrimEnd(Path.DirectorySeparatorChar)))
                        inner = child;
                item = inner;
            }
            if (item == null)
                throw new ArgumentException("The folder is not in the tree: " + folder, "folder");
            item.IsSelected = true;
            item.BringIntoView();
        }

        /// Reads the subfolders of every folder read so far again: new ones appear, deleted ones go.
        public void Refresh()
        {
            foreach (TreeViewItemEx root in m_Treeview.Items)
                Refresh(root);
        }

        private void Refresh(TreeViewItemEx item)
        {
            if (!item.ChildrenLoaded)
                return;
            List<string> folders = ReadFolders(item.NativePath);
            for (int i = item.Items.Count - 1; i >= 0; i--)
                if (!folders.Contains(((TreeViewItemEx)item.Items[i]).NativePath))
                    item.Items.RemoveAt(i);
            for (int i = 0; i < folders.Count; i++)
            {
                if (i < item.Items.Count && ((TreeViewItemEx)item.Items[i]).NativePath == folders[i])
                    Refresh((TreeViewItemEx)item.Items[i]);
                else
                    item.Items.Insert(i, CreateItem(folders[i]));
            }
        }

        private static bool IsInside(string path, string folder)
        {
            return path == folder || path.StartsWith(folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar);
        }

        private TreeViewItemEx CreateItem(string path)
        {
            TreeViewItemEx item = new TreeViewItemEx();
            item.uri = Peru.Pathes.NativePathToUri(path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            item.Header = item.uri.Filename;
            // A placeholder makes the folder expandable until its subfolders are read.
            item.Items.Add(new TreeViewItem());
            item.Expanded += Item_Expanded;
            item.MouseLeftButtonUp += Item_MouseLeftButtonUp;
            return item;
        }

        private void LoadChildren(TreeViewItemEx item)
        {
            if (item.ChildrenLoaded)
                return;
            item.ChildrenLoaded = true;
            item.Items.Clear();
            foreach (string folder in ReadFolders(item.NativePath))
                item.Items.Add(CreateItem(folder));
        }

        /// The visible subfolders in name order, each with a trailing separator; none where they cannot be read.
        private static List<string> ReadFolders(string path)
        {
            List<string> result = new List<string>();
            try
            {
                foreach (string folder in Directory.GetDirectories(path))
                    if (!Path.GetFileName(folder).StartsWith(".") && (File.GetAttributes(folder) & FileAttributes.Hidden) == 0)
                        result.Add(folder + Path.DirectorySeparatorChar);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            result.Sort(StringComparer.OrdinalIgnoreCase);
            return result;
        }

        private void Item_Expanded(object sender, RoutedEventArgs e)
        {
            LoadChildren((TreeViewItemEx)e.OriginalSource);
        }

        private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The innermost folder under the mouse takes the click; its parents see it handled.
            e.Handled = true;
            m_Listener.onTreeViewItemClicked((TreeViewItemEx)sender);
        }

        private void Treeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItemEx item = e.NewValue as TreeViewItemEx;
            if (item != null)
                m_Listener.onTreeViewItemSelected(item);
        }
    }
}
