/*
 * Wraps a JobManager so that query jobs can be run from an object pool. Construct reads file paths
 * and result-size limits from an AdHocQueryConfigurationWrapper into fields. The first Activate
 * then builds the JobManager from those fields, falling back to built-in paths when a path is
 * null. Execute and Cancel forward to that JobManager, so Activate must run before either of them.
 * The last JobID given to Execute is kept only for the Cancel log and is cleared on each Activate
 * and Deactivate.
 */
using System;
using AlmeZo.CALLEDOR.Utilities.ObjectPooling;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    [Poolable(true, 5, 10, 15)]
    public class QueryPooledObject : IPoolable
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(QueryPooledObject));


        private const string DEFAULT_XSD_PATH = @"D:/CALLEDOR50/src/Server/WebApp/App_Data/AdHocQueryXSD.xsd";
        private const string DEFAULT_META_PATH = @"D:/CALLEDOR50/src/Server/WebApp/App_Data/UIMeta.xml";

        private String m_uiMetaFilePath = null;
        private String m_xsdFilePath = null;
        private String m_objID = null;
        private String m_log4NetConfigFilePath = null;
        private int m_maxResultSize = 0;
        private int m_previewSize = 0;

        JobManager jobMan = null;
        AdHocQueryConfigurationWrapper m_configuration = null;

        public void Construct(Object configuration)
        {
            logger.Debug("Construct()");
            logger.Debug("configuration.type = " + configuration.GetType().ToString());
            // If the configuration is of another type, m_configuration becomes null and
            // setConfiguration throws a NullReferenceException.
            m_configuration = configuration as AdHocQueryConfigurationWrapper;
            setConfiguration();
        }

        private void setConfiguration()
        {
            m_log4NetConfigFilePath = (string)m_configuration.GetConfiguration("Log4Net_Config_File_Path");
            m_uiMetaFilePath = (string)m_configuration.GetConfiguration("UI_Metadata_File_Path");
            m_xsdFilePath = (string)m_configuration.GetConfiguration("XML_Schema_File_Path");

            // UI_Max_Result_Size may come back as a boxed int or as any value whose text parses;
            // for example, the string "500" yields 500, while null or unparsable values give 0.
            object maxSize = m_configuration.GetConfiguration("UI_Max_Result_Size");

            if (maxSize != null)
            {
                logger.Debug("maxSize type is " + maxSize.GetType().ToString() + ", and maxSize = " + maxSize.ToString());
                if (maxSize is int)
                {
                    m_maxResultSize = (int)maxSize;
                    logger.Debug("maxSize is int");
                }
                else if (Int32.TryParse(maxSize.ToString(), out m_maxResultSize))
                {
                    logger.Debug("Int32.TryParse success, m_maxResultSize = " + m_maxResultSize);
                }
                else  // use default value
                {
                    m_maxResultSize = 0;
                    logger.Debug("maxSize can't be converted into int");
                }
            }
            else
            {
                m_maxResultSize = 0;
                logger.Debug("maxSize is null");
            }

            object previewSize = m_configuration.GetConfiguration("UI_Preview_Result_Size");

            // Unlike the max size, the preview size is taken only from a boxed int, so a string
            // such as "20" gives 0.
            if (previewSize is int)
                m_previewSize = (int)previewSize;
            else
                m_previewSize = 0;            
        }

        public void Create()
        {
            logger.Debug("Create()");
        }

        public void Activate()
        {
            logger.Debug("Activate()");
            m_objID = String.Empty;

            // The JobManager is built once per pooled object and reused across later activations,
            // so fields changed after the first Activate are not applied to it.
            if (jobMan == null)
            {
                logger.Debug("First time activate");

                string xsdFilePath = null;
                string uiMetaFilePath = null;
                string log4JConfigFilePath = null;
                int maxResultSize = 0;
                int previewSize = 0;

                uiMetaFilePath = m_uiMetaFilePath == null ? DEFAULT_META_PATH : m_uiMetaFilePath;
                xsdFilePath = m_xsdFilePath == null ? DEFAULT_XSD_PATH : m_xsdFilePath;
                // A null log4net path becomes an empty string rather than a default file.
                log4JConfigFilePath = m_log4NetConfigFilePath == null ? String.Empty : m_log4NetConfigFilePath;
                maxResultSize = m_maxResultSize;
                previewSize = m_previewSize;

                jobMan = new JobManager(uiMetaFilePath, xsdFilePath, log4JConfigFilePath, maxResultSize, previewSize);
            }
        }

        public void Deactivate()
        {
            logger.Debug("Deactivate()");
            m_objID = String.Empty;
        }

        public void Destroy()
        {
            logger.Debug("Destroy()");
        }

        public QueryResultReader Execute(QueryJobWrapper jobWrapper) 
        {
            logger.Debug(String.Format("Execute(JobID='{0}')", jobWrapper.JobID));
            // Stored only so that Cancel can log which job it is cancelling.
            m_objID = jobWrapper.JobID;
            // Throws a NullReferenceException if Activate has not yet created jobMan.
            return jobMan.Execute(jobWrapper);
        }

        public void Cancel()
        {
            logger.Debug("Cancel()");
            logger.Debug("JobID = " + m_objID);
            jobMan.Cancel();
        }
    }
}
