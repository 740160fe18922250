/*
 * Abstract contract for scan file helpers. Callers get XSLT and tool folder paths and convert IoC
 * log content to JSON through it, without depending on where a concrete helper takes its paths
 * from.
 */
using Core.Common.CommonDefinition.Entity;

namespace Core.Utility.CommandUtil.Helper.File
{
    public abstract class AScanFileHelper
    {
        public abstract string GetPathXsltLocation();
        public abstract string GetPathXsltIocFilter();
        public abstract string GetPathXsltDiskIocFilter();
        public abstract string GetPathXsltQuickInvIocFilter();
        public abstract string GetIoCToolFolderPath();
        public abstract string GetYaraToolFolderPath();
        public abstract string ConvertIoC2JsonByFileType(int fileType, string strContent);
    }
}
