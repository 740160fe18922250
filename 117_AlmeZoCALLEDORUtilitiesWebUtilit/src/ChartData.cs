/*
 * Collects chart series keyed by series name: each name maps to a numeric value array, a color
 * array and, optionally, a string array stored by AddCountryCodeList. AddDataSet creates or merges
 * a series. The lookups, SeriesNames and SeriesNameAt all read the same m_DataSet dictionary, so
 * the order of series names comes from its enumeration order. Axis titles and category labels are
 * plain settable values, and the report-wide fields come from ContentData.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class ChartData : ContentData
    {
        private string m_CategoryTitle;
        private string m_SeriesTitle;
        private string m_ValueTitle;

        private string[] m_CategoryLabels;
        private string[] m_SeriesNames;

        private Dictionary<string, string[]> m_CountryCode;
        /// <summary>
        /// m_DataSet and m_DataSetColors get the same keys through AddDataSet; replacing DataSet
        /// through its setter leaves the colors dictionary untouched.
        /// </summary>
        private Dictionary<string, double[]> m_DataSet;
        private Dictionary<string, string[]> m_DataSetColors;


        /// <summary>
        /// Every collection and title starts empty rather than null, so GetValue, GetColorValue and
        /// SeriesNames work on a fresh instance.
        /// </summary>
        public ChartData()
        {
            m_CategoryLabels = new string[0];
            m_SeriesNames = new string[0];

            m_DataSet = new Dictionary<string, double[]>();
            m_DataSetColors = new Dictionary<string, string[]>();

            m_CountryCode = new Dictionary<string, string[]>();
            m_CategoryTitle = string.Empty;
            m_SeriesTitle = string.Empty;
            m_ValueTitle = string.Empty;
        }

        public string[] CategoryLabel
        {
            get
            {
                return m_CategoryLabels;
            }
            set
            {
                m_CategoryLabels = value;
            }
        }

        public string CategoryTitle
        {
            get
            {
                return m_CategoryTitle;
            }
            set
            {
                m_CategoryTitle = value;
            }
        }
        public string SeriesTitle
        {
            get
            {
                return m_SeriesTitle;
            }
            set
            {
                m_SeriesTitle = value;
            }
        }
        public string ValueTitle
        {
            get
            {
                return m_ValueTitle;
            }
            set
            {
                m_ValueTitle = value;
            }
        }

        /// <summary>
        /// A new name stores the caller's arrays by reference. An existing name adds value element
        /// by element into the stored array in place and replaces its colors. Extra trailing
        /// elements in value are ignored, while a shorter value throws IndexOutOfRangeException.
        /// </summary>
        public void AddDataSet(string seriesname, double[] value, string[] color)
        {
            if (m_DataSet.ContainsKey(seriesname))
            {
                double[] ovalue = m_DataSet[seriesname];
                // Example: a first add of [1, 2] and a second of [3, 4] leave [4, 6], and the
                // array passed in the first call now holds those sums too.
                for (int i = 0; i < ovalue.Length; i++) ovalue[i] += value[i];
                m_DataSet[seriesname] = ovalue;
                m_DataSetColors[seriesname] = color;
            }
            else
            {
                m_DataSet.Add(seriesname, value);
                m_DataSetColors.Add(seriesname, color);
            }	
        }
        /// <summary>
        /// An unknown name gives a new empty array instead of null. A known name returns the stored
        /// array itself, so edits to it change the series.
        /// </summary>
        public double[] GetValue(string seriesname)
        {
            if (m_DataSet.ContainsKey(seriesname))
            {
                return m_DataSet[seriesname];
            }

            return new double[0];
        }

        public string[] GetColorValue(string seriesname)
        {
            if (m_DataSetColors.ContainsKey(seriesname))
            {
                return m_DataSetColors[seriesname];
            }

            return new string[0];
        }
        public Dictionary<string, double[]> DataSet
        {
            get
            {
                return m_DataSet;
            }
            set
            {
                m_DataSet = value;
            }
        }
        /// <summary>
        /// Walks the keys in enumeration order and returns the key at position index; a negative
        /// index, or one at or past SeriesCount, returns string.Empty.
        /// </summary>
        public string SeriesNameAt(int index)
        {
            Dictionary<string, double[]>.KeyCollection keyCol = m_DataSet.Keys;
            int count = 0;
            string[] serlist = new string[keyCol.Count];

            foreach (string key in keyCol)
            {
                if (count == index) return key;
                count++;
            }
            return string.Empty;
        }
        /// <summary>
        /// Copies the keys into a new array in the same enumeration order SeriesNameAt uses, so
        /// SeriesNames[i] equals SeriesNameAt(i).
        /// </summary>
        public string[] SeriesNames
        {
            get
            {
                Dictionary<string, double[]>.KeyCollection keyCol = m_DataSet.Keys;
                int count = 0;
                string[] serlist = new string[keyCol.Count];

                foreach (string key in keyCol)
                {
                    serlist[count++] = key;
                }
                return serlist;
            }
        }
        /// <summary>
        /// Indexes the dictionary directly, so a name never passed to AddCountryCodeList throws
        /// KeyNotFoundException.
        /// </summary>
        public string[] GetCountryCodeList(string seriesname)
        {
            return m_CountryCode[seriesname];
        }

        /// <summary>
        /// Ignored unless the series was first added with AddDataSet; a second call for the same
        /// name replaces the earlier array.
        /// </summary>
        public void AddCountryCodeList(string seriesname, string[] dataset)
        {
            if (m_DataSet.ContainsKey(seriesname))
            {
                if (!m_CountryCode.ContainsKey(seriesname))
                {
                    m_CountryCode.Add(seriesname, dataset);
                }
                else
                {
                    m_CountryCode[seriesname] = dataset; //Duplicate the category, change the original one
                }
            }
        }

        public int SeriesCount
        {
            get
            {
                return m_DataSet.Count;
            }
        }

    }
}
