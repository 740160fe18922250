/*
 * Swaps an engine DLL for a staged replacement and back, using three file names in one folder: the
 * live name, the name with _NEW appended, and the name with _OLD appended. Upgrade2NewEngine moves
 * the live file to the _OLD name and the _NEW file into its place. RollbackEngine puts the _OLD
 * file back. Each size property returns the file's length, or -1 if the file is missing.
 */
using System;
using System.IO;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    class EngineVerController
    {
        private String m_strFolder;
        private String m_strNew;
        private String m_strOld;
        private String m_strDLLName;

        public EngineVerController(String strFolder,String strDLLName)
        {
            m_strFolder = strFolder;
            m_strNew = "_NEW";
            m_strOld = "_OLD";
            m_strDLLName = strDLLName;
        }

        public String CurrentEngine
        {
            get
            {
                // Paths are joined with a backslash. For example, folder "eng" and name "a.dll"
                // give eng\a.dll, eng\a.dll_NEW and eng\a.dll_OLD.
                return m_strFolder + "\\" + m_strDLLName;
            }
        }

        public String NewEngine
        {
            get
            {
                return m_strFolder + "\\" + m_strDLLName + this.m_strNew;
            }
        }

        public String OldEngine
        {
            get
            {
                return m_strFolder + "\\" + m_strDLLName + this.m_strOld;
            }
        }

        public Boolean IsNewEngineFound 
        {
            get
            {
                return File.Exists(NewEngine);            
            }
        }

        public Boolean IsOldEngineFound 
        {
            get
            {
                return File.Exists(OldEngine);
            }
        }

        public Int64 CurrentEngineSize
        {
            get
            {
                if (File.Exists(this.CurrentEngine))
                {
                    FileInfo fi = new FileInfo(CurrentEngine);
                    return fi.Length;
                }
                return -1;
            }
        }

        public Int64 NewEngineSize
        {
            get
            {
                if (File.Exists(this.NewEngine))
                {
                    FileInfo fi = new FileInfo(NewEngine);
                    return fi.Length;
                }
                return -1;            
            }
        }

        public Int64 OldEngineSize
        {
            get
            {
                if (File.Exists(this.OldEngine))
                {
                    FileInfo fi = new FileInfo(OldEngine);
                    return fi.Length;
                }
                return -1;
            }
        }

        public Boolean Upgrade2NewEngine()
        {
            Boolean bResult = false;
            // Returns false without touching any file when no _NEW file exists.
            if (!this.IsNewEngineFound) return bResult;
            try
            {
                if (this.IsOldEngineFound)
                {
                    // Clearing the attributes first lets the delete succeed when the previous _OLD
                    // file is read-only.
                    File.SetAttributes(this.OldEngine, FileAttributes.Normal);
                    File.Delete(this.OldEngine);
                }
                // This move throws if the live file is missing. If the next move throws, the
                // engine exists only under the _OLD name until RollbackEngine restores it.
                File.Move(this.CurrentEngine, this.OldEngine);
                File.Move(this.NewEngine, this.CurrentEngine);
                bResult = true; 
            }
            catch (Exception err)
            {
                throw err;
            }
            return bResult;
        }

        public Boolean RollbackEngine()
        {
            Boolean bResult = false;
            if (!IsOldEngineFound) return false;
            try
            {
                // The live file is deleted, not kept, so after a rollback the engine it replaced
                // is discarded and no _OLD file remains.
                File.Delete(this.CurrentEngine);
                File.Move(this.OldEngine, this.CurrentEngine);
                bResult = true;
            }
            catch (Exception err)
            {
                throw err;
            }

            return bResult;
        }
    }
}
