/*
 * Plain data shapes that Newtonsoft.Json converts to and from the contact-groups API's JSON.
 * Property names, including the lower-case ones, become the JSON keys exactly as written.
 * Responses wrap a GeneralMeta status with an optional Data payload, and requests carry a group id
 * plus member lists.
 */
using log4net;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility.DataModels;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility.DataModels
{
    /// <summary>
    /// All three values are strings: Result is "1" or "0", and ErrorCode is a number written as
    /// text.
    /// </summary>
    public class GeneralMeta
    {
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }
    public class Group
    {
        public string id { get; set; }
        /// <summary>
        /// String flag that GetGroupList sets to "0" for groups named in the default-groups
        /// configuration.
        /// </summary>
        public string isDeletable { get; set; }
    }

    public class ListOfGroup
    {
        public List<Group> groups { get; set; }
    }

    public class PermissionCtrl
    {
        public string permission { get; set; }
        public object elements { get; set; }

    }
    public class ContactGroupsList
    {
        public GeneralMeta Meta { get; set; }
        public ListOfGroup Data { get; set; }
    }

    public class AddandEditData
    {
        public string id { get; set; }
        public List<string> availables { get; set; }
        public List<string> selected { get; set; }
        public List<string> additional { get; set; }
    }

    public class AddandEditRootObject
    {
        public GeneralMeta Meta { get; set; }
        public AddandEditData Data { get; set; }
    }

    /// <summary>
    /// Request body for adding or updating a group. The id arrives without the GROUPMARK prefix,
    /// and the resource adds it.
    /// </summary>
    public class AddandEditParam
    {
        public string id { get; set; }
        public List<string> selected { get; set; }
        public List<string> additional { get; set; }
    }

    public class AddandEditResponse
    {
        public GeneralMeta Meta { get; set; }
    }

    /// <summary>
    /// Request body for detail and delete calls, holding only the unprefixed group id.
    /// </summary>
    public class QueryGroupID
    {
        public string id { get; set; }
    }
}
