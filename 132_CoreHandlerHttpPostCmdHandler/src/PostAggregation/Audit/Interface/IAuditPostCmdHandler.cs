/*
 * Declares an audit step that reads parameters and returns nothing.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface
{
    interface IAuditPostCmdHandler
    {
        void Process(ParmDictionary parms);
    }
}
