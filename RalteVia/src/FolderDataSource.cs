/*
 * Lists the files of one folder that match a named filter group and keeps a wrapping cursor over
 * them. The constructor builds the list. Every navigation method rebuilds it from disk before it
 * moves, so files added or removed between calls are seen. RefreshDataSource always reads the
 * folder stored at construction. A filter group name it does not recognise leaves the list empty.
 * GetCurrentItem returns the full path of the file at the cursor, or "".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace RalteVia
{
    public class FolderDataSource
    {
        /// <summary>
        /// Folder searched by every refresh, set once by the constructor.
        /// </summary>
        private string _sourceFolder;
        /// <summary>
        /// Filter group name from the constructor, matched exactly and case-sensitively in
        /// RefreshDataSource.
        /// </summary>
        private string _extensionFilter;
        /// <summary>
        /// Zero-based position in FileItems, reset to 0 by a refresh when it falls past the end.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Specify the source folder and an ExtensionFilter of
        /// "Templates", "Images", "Videos" or "All Media"
        /// </summary>
        /// <param name="SourceFolder"></param>
        /// <param name="ExtensionFilter"></param>
        public FolderDataSource(string SourceFolder, string ExtensionFilter)
        {
            _sourceFolder = SourceFolder;
            _extensionFilter = ExtensionFilter;

            // The argument is not read by RefreshDataSource; listing always uses _sourceFolder.
            RefreshDataSource(SourceFolder);
        }

        /// <summary>
        /// Separate from _extensionFilter; setting it does not change which files are listed.
        /// </summary>
        public string ExtensionFilter { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }



        /// <summary>
        /// Replaced with a new list at the start of each refresh, so it is non-null after
        /// construction unless set from outside.
        /// </summary>
        public List<FileItem> FileItems;

        /// <summary>
        /// Snapshot of one file's details taken at refresh time. FilePath/Path and FileName/Name
        /// hold the same values.
        /// </summary>
        public class FileItem
        {

            public string Path { get; set; }
            public string Name { get; set; }
            public string Directory { get; set; }
            public string Extension { get; set; }
            public long Size { get; set; }
            public DateTime CreationTime { get; set; }
            public DateTime LastAccessTime { get; set; }
            public DateTime LastWriteTime { get; set; }
            /// <summary>
            /// Full path of the folder that was searched.
            /// </summary>
            public string SourcePath { get; set; }

            public string FileName { get; set; }
            public string FilePath { get; set; }


        }

        #region FolderItem Functions
        /// <summary>
        /// Retrieve the index for the current file
        /// </summary>
        public int GetCurrentIndex
        {
            get
            {
                return _currentIndex;
            }
        }

        public void SetFirstIndex()
        {
            if (FileItems == null)
                return;
            // Refreshing first makes the cursor follow the folder's current contents. The refresh
            // has already reset an out-of-range index to 0.
            RefreshDataSource(_sourceFolder);
            if (FileItems.Count == 0)
                return;

            _currentIndex = 0;
        }

        public void SetLastIndex()
        {
            if (FileItems == null)
                return;
            RefreshDataSource(_sourceFolder);
            if (FileItems.Count == 0)
                return;
            _currentIndex = FileItems.Count - 1;
        }

        public void IncrementIndex()
        {
            if (FileItems == null)
                return;
            RefreshDataSource(_sourceFolder);
            if (FileItems.Count == 0)
                return;
            // Wraps at the end: with 5 files, index 4 becomes 0.
            if (_currentIndex < FileItems.Count - 1)
                _currentIndex++;
            else
                _currentIndex = 0;
        }

        public void DecrementIndex()
        {
            if (FileItems == null)
                return;
            RefreshDataSource(_sourceFolder);
            if (FileItems.Count == 0)
                return;
            // Wraps at the start: with 5 files, index 0 becomes 4.
            if (_currentIndex > 0)
                _currentIndex--;
            else
                _currentIndex = (FileItems.Count - 1);
        }

        public void RandomIndex()
        {
            if (FileItems == null)
                return;
            RefreshDataSource(_sourceFolder);
            if (FileItems.Count == 0)
                return;
            // A new clock-seeded Random is made on each call. The exclusive bound keeps the index
            // in 0..Count-1.
            Random rd = new Random();
            _currentIndex = rd.Next(FileItems.Count);
        }

        public string GetCurrentItem()
        {
            if (FileItems == null)
                return "";
            // Returns the full path, or "" when the list is empty or the index is out of range.
            if (_currentIndex < FileItems.Count && FileItems.Count > 0)
                return (FileItems[_currentIndex].FilePath);
            else
                return "";
        }

        #endregion Fileinfo functions

        /// <summary>
        /// Public mirror of the searched folder, overwritten by every refresh.
        /// </summary>
        public string _fileFolder { get; set; }
        #region Populate File List

        /// <summary>
        /// Populates FileItems from the source folder
        /// </summary>
        /// 
        public void RefreshDataSource(string FileFolder)
        {
            // The stored folder is used, not the FileFolder parameter.
            _fileFolder = _sourceFolder;
            FileItems = new List<FileItem>();
            DirectoryInfo dInfo = new DirectoryInfo(_fileFolder);
            // A missing folder skips the listing, leaving the list empty and the index reset to 0
            // below.
            if (dInfo.Exists)
            {
                switch (_extensionFilter)
                {
                    case "Templates":
                        // Only .qtt files are listed, in the order GetFiles returns them, which is
                        // not guaranteed to be sorted.
                        foreach (FileInfo f in dInfo.GetFiles("*.qtt"))
                        {
                            FileItem fi = new FileItem();
                            fi.FilePath = f.FullName;
                            fi.FileName = f.Name;

                            fi.Path = f.FullName;
                            fi.Name = f.Name;
                            fi.Directory = f.DirectoryName;
                            fi.Extension = f.Extension;
                            fi.Size = f.Length;
                            fi.CreationTime = f.CreationTime;
                            fi.LastAccessTime = f.LastAccessTime;
                            fi.LastWriteTime = f.LastWriteTime;
                            fi.SourcePath = dInfo.FullName;
                            FileItems.Add(fi);
                        }
                        break;
                    case "Images":
                        // Patterns are searched one after another, so files come grouped by
                        // pattern rather than sorted.
                        string imageFilter = "*.jpeg;*.jpg;*.png;*.gif;*.bmp";
                        string[] imgfilters = imageFilter.Split(';');
                        foreach (string imageExtension in imgfilters)
                        {

                            foreach (FileInfo f in dInfo.GetFiles(imageExtension))
                            {
                                FileItem fi = new FileItem();

                                fi.FilePath = f.FullName;
                                fi.FileName = f.Name;

                                fi.Path = f.FullName;
                                fi.Name = f.Name;
                                fi.Directory = f.DirectoryName;
                                fi.Extension = f.Extension;
                                fi.Size = f.Length;
                                fi.CreationTime = f.CreationTime;
                                fi.LastAccessTime = f.LastAccessTime;
                                fi.LastWriteTime = f.LastWriteTime;
                                fi.SourcePath = dInfo.FullName;
                                FileItems.Add(fi);
                            }
                        }
                        break;
                    case "Videos":
                        // As with images, results are grouped in pattern order.
                        string videoFilter = "*.mov;*.mpg;*.mpeg;*.avi;*.mp4;*.3gp";
                        string[] vidfilters = videoFilter.Split(';');
                        foreach (string videoExtension in vidfilters)
                        {
                            foreach (FileInfo f in dInfo.GetFiles(videoExtension))
                            {
                                FileItem fi = new FileItem();

                                fi.FilePath = f.FullName;
                                fi.FileName = f.Name;

                                fi.Path = f.FullName;
                                fi.Name = f.Name;
                                fi.Directory = f.DirectoryName;
                                fi.Extension = f.Extension;
                                fi.Size = f.Length;
                                fi.CreationTime = f.CreationTime;
                                fi.LastAccessTime = f.LastAccessTime;
                                fi.LastWriteTime = f.LastWriteTime;
                                fi.SourcePath = dInfo.FullName;
                                FileItems.Add(fi);
                            }
                        }
                        break;
                    case "All Media":
                        // This group also takes the audio types .wav and .mp3.
                        string mediaFilter = "*.jpeg;*.jpg;*.png;*.gif;*.bmp;*.wav;*.mp3;*.avi;*.mp4;*.3gp;*.mpeg;*.mov;*.mpg";
                        string[] medfilters = mediaFilter.Split(';');


                        foreach (string mediaExtension in medfilters)
                        {


                            foreach (FileInfo f in dInfo.GetFiles(mediaExtension))
                            {

                                FileItem fi = new FileItem();

                                fi.FilePath = f.FullName;
                                fi.FileName = f.Name;

                                fi.Path = f.FullName;
                                fi.Name = f.Name;
                                fi.Directory = f.DirectoryName;
                                fi.Extension = f.Extension;
                                fi.Size = f.Length;
                                fi.CreationTime = f.CreationTime;
                                fi.LastAccessTime = f.LastAccessTime;
                                fi.LastWriteTime = f.LastWriteTime;
                                fi.SourcePath = dInfo.FullName;
                                FileItems.Add(fi);
                            }
                            // Sorting runs after each pattern. After the last one the whole list
                            // is ordered by file name, unlike the other filter groups.
                            FileItems = FileItems.OrderBy(fi => fi.Name).ToList();
                        }
                        break;
                    default:
                        // Unknown filter name: the list stays empty and this return skips the
                        // index reset below, so GetCurrentItem's bounds check yields "".
                        return;
                }
            }
            // Example: index 7 when only 3 files remain becomes 0, not 2.
            if (_currentIndex >= FileItems.Count)
                _currentIndex = 0;
        }
        #endregion File lists
    } 
}
