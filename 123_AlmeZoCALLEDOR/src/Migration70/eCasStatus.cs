/*
 * Three states: none, parent and child.
 */
namespace AlmeZo.CALLEDOR.Migration70
{
    enum eCasStatus
    {
        None,
        Parent,
        Child
    }
}
