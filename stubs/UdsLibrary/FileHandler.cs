// Stands in for UdsLibrary.FileHandler (outside library, not served): the JSON data files of the
// file-based AD sync (003 SyncADFromFile), one file per name in the sync folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UdsLibrary
{
    public class FileHandler
    {
        private readonly string m_folder;

        public FileHandler(string folder) { m_folder = folder ?? "."; }

        private string PathOf(string name) { Directory.CreateDirectory(m_folder); return Path.Combine(m_folder, name); }

        public bool OutputObjectToFileByJsonWithInvalidAppend(string name, object obj)
        {
            File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(obj));
            return true;
        }

        /// <summary>Adds the items to the list already in the file.</summary>
        public bool AppentObjectTofileByJson<T>(string name, IEnumerable<T> items)
        {
            List<T> all = File.Exists(PathOf(name)) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(PathOf(name))) ?? new List<T>() : new List<T>();
            all.AddRange(items);
            return OutputObjectToFileByJsonWithInvalidAppend(name, all);
        }

        public string ReadFromFile(string name) { return File.Exists(PathOf(name)) ? File.ReadAllText(PathOf(name)) : null; }
    }
}
