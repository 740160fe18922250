/*
 * Declares the two calls, Setup and Complete, that a default rule must provide.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DefaultRules
{
    interface IDefaultRule
    {
        void Setup();
        void Complete();
    }
}
