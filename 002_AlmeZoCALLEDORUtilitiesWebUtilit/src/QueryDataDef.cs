/*
 * Declares the shared vocabulary of the ad hoc query code: a schema-version constant and
 * enumerations for product scope, result kind and format, field, view and criterion kinds,
 * selection modes, sort order and comparison operators. The types hold no logic; other code
 * branches on them, as UIMetaQueryEx does with FieldSelectType.
 */
using System; 
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// The struct only carries a constant, so it is read as Declarations.SchemaVersion without
    /// creating an instance.
    /// </summary>
    public struct Declarations
    {
        public const string SchemaVersion = "";
    }

    public enum QueryDoc_ProductScope
    {
        ProductDirectory, ProductType, InventoryViewGrouping, QueryDoc_ProductScope_LineOfBusiness
    }
	
    public enum QueryResultType
    {
        MemoryResult, FileResult
    }

    public enum ResultSerializeType
    {
        XML, CSV, XLS, None, Extend, NoSupport, DIRECT, EXCEL, XLS_TEMPLATE
    }

    public enum FunctionType
    {
        AdHocQuery, Widget
    }

    public enum ValueSetGeneratedType
    {
        embedded, SQLQuery, Static
    }

    public enum HiddenFieldType
    {
        Entity, Time, User, TimeRange, DefaultSort, AclSearchClause
    }

    public enum OperandType
    {
        Single, Dual
    }

    public enum SelectMode
    {
        Single, Multi
    }

    public enum CriteriaMatchCondition
    {
        AND, OR
    }

    public enum FieldType
    {
        None, Text, List, Date, Ip_Wizard, Machine_Wizard, Date_Wizard, User_Identity,
        User, Condition, string_type, user_type, linkage_type, date_type
    }

    public enum SrcKeyType
    {
        Param, Field
    }

    public enum TargetType
    {
        All, Server, Client, ServerOnly
    }

    /// <summary>
    /// UIMetaQueryEx adds a Field child to a view only for Optional and DefaultSelected, so None,
    /// Hidden and ForbidSelect fields stay out of the translated tree.
    /// </summary>
    public enum FieldSelectType
    {
        None, Optional, DefaultSelected, Hidden, ForbidSelect
    }

    public enum OrderByClauseType
    {
        ASC, DESC
    }

    /// <summary>
    /// Members take implicit values from their position, so NONE is 0 and is what
    /// default(OperatorID) yields; inserting a member shifts the number of every member after it.
    /// </summary>
    public enum OperatorID
    {
        NONE, 
        OP_EQUAL, OP_NOT_EQUAL, OP_GREAT, OP_GREAT_EQUAL, OP_LESS, OP_LESS_EQUAL, OP_ONE_OF, OP_NOT_ONE_OF, OP_BETWEEN, OP_NOT_BETWEEN, 
        OP_CONTAIN, OP_STR_EQUAL, OP_STR_NOT_EQUAL, OP_STR_GREAT, OP_STR_GREAT_EQUAL, OP_STR_LESS, OP_STR_LESS_EQUAL, OP_STR_ONE_OF, 
        OP_STR_NOT_ONE_OF, OP_STR_BETWEEN, OP_STR_NOT_BETWEEN, OP_STR_CONTAIN, OP_STR_NOT_CONTAIN, OP_STR_START_WITH, OP_STR_NOT_START_WITH, OP_STR_END_WITH,OP_STR_NOT_END_WITH, OP_STR_FROM_TO, OP_IPADDRESS_RANGE
    }

    public enum ViewType
    {
        Normalized,InlineTable, BaseView, View, LogView, ConfigView
    }

    public enum CriterionType
    {
        Custom,System,Parameter, General, Scope
    }

    public enum FieldFilterType
    {
        None, Optional, Required
    }
}
