/*
 * Reads an "ExecutableOrder" configuration section into executor entries, each with an Id, a file
 * name, a compressed flag, an enable flag and a parameter string. The element collection keys
 * entries by Id. ExecutorList returns the entries sorted by ascending Id, and that order is the
 * order in which the caller works through them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace IxbeRex
{
    public class ExecutableOrder : ConfigurationSection 
    {
        [ConfigurationProperty("Executors")]
        [ConfigurationCollection(typeof(Executor))]
        public ExecutorCollection Executors 
        {
            get { return this["Executors"] as ExecutorCollection; }
            set { this["Executors"] = value; }
        }


        /// <summary>
        /// Holds the result of the last ExecutorList read, and stays an empty list when the section
        /// has no collection.
        /// </summary>
        private List<Executor> m_list = new List<Executor>();

        public List<Executor> ExecutorList
        {
            get
            {
                ExecutorCollection executor = this["Executors"] as ExecutorCollection;
                if (executor != null)
                {
                    // The list is rebuilt on every read, and OrderBy on Id means ids written as 3,
                    // 1, 2 come back as 1, 2, 3 whatever their order in the file.
                    m_list = executor.Cast<Executor>().OrderBy(e => e.Id).ToList();
                }
                return m_list;
            }
        }
    }
    public class ExecutorCollection : ConfigurationElementCollection
    {
        public Executor this[int index]
        {
            get { return (Executor)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Executor();
        }

        /// <summary>
        /// Entries are told apart by Id, so distinct entries need distinct ids.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((Executor)element).Id;
        }
    }
    public class Executor : ConfigurationElement
    {
        /// <summary>
        /// An entry without an Id gets 0, which sorts ahead of every positive id.
        /// </summary>
        [ConfigurationProperty("Id", DefaultValue = 0)]
        public int Id
        {
            get { return (int)this["Id"]; }
            set { this["Id"] = value; }
        }

        [ConfigurationProperty("Name", DefaultValue = "")]
        public string Name
        {
            get { return (string)this["Name"]; }
            set { this["Name"] = value; }
        }

        [ConfigurationProperty("Compressed", DefaultValue = false)]
        public bool Compressed
        {
            get { return (bool)this["Compressed"]; }
            set { this["Compressed"] = value; }
        }

        /// <summary>
        /// Entries default to disabled, and only Enable="true" lets the caller run them.
        /// </summary>
        [ConfigurationProperty("Enable", DefaultValue = false)]
        public bool Enable
        {
            get { return (bool)this["Enable"]; }
            set { this["Enable"] = value; }
        }

        [ConfigurationProperty("Parameter", DefaultValue = "")]
        public string Parameter
        {
            get { return (string)this["Parameter"]; }
            set { this["Parameter"] = value; }
        }
    }
}
