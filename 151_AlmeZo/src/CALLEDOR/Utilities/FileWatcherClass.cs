/*
 * Watches one existing file and passes its first change notification to subscribers of
 * OnFileChange. FileDependency builds a FileSystemWatcher over the file's directory, filtered to
 * the file name. The Changed handler relays the event and then switches raising off, so each
 * watcher reports at most one change until something re-enables or replaces it. ClearEventResource
 * detaches the handler and disposes the watcher.
 */
using System.IO;

namespace AlmeZo.CALLEDOR.Utilities
{
    public class FileWatcherClass
    {
        private FileSystemWatcher m_fileSystemWatcher;
        public event FileChange OnFileChange;
        public delegate void FileChange(object sender, FileSystemEventArgs e);

        public FileWatcherClass(string fullFileName)
        {
            FileDependency(fullFileName);
        }

        public void FileDependency(string fullFileName)
        {
            //to check the file exist
            FileInfo fileInfo = new FileInfo(fullFileName);
            // A missing file throws FileNotFoundException before any watcher state is touched.
            if (!fileInfo.Exists)
            {
                throw new System.IO.FileNotFoundException();
            }

            //create a FileSystemWatcher
            string path = Path.GetDirectoryName(fullFileName);
            string filter = Path.GetFileName(fullFileName);
            m_fileSystemWatcher = new FileSystemWatcher();
            m_fileSystemWatcher.Path = path;
            m_fileSystemWatcher.Filter = filter;
            m_fileSystemWatcher.EnableRaisingEvents = true;
            //regist the OnChange Event
            m_fileSystemWatcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Changed);
        }
        public void ClearEventResource()
        {
            if (m_fileSystemWatcher != null)
            {
                m_fileSystemWatcher.Changed -= new FileSystemEventHandler(fileSystemWatcher_Changed);
                m_fileSystemWatcher.Dispose();
            }
        }
        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (OnFileChange != null)
            {
                OnFileChange(sender,e);
            }
            //to avoid acting twices,here we ccan control the action
            m_fileSystemWatcher.EnableRaisingEvents = false;
        }
    }
}
