/*
 * Exposes a SqlConnection through its conn property.
 */
using System.Data.SqlClient;

namespace RenmeNo.Interfaces
{
    public interface ISqlConnection
    {
        SqlConnection conn { get; }
    }
}
