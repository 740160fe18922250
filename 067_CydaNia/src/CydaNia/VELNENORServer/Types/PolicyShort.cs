/*
 * Four plain int indexes, all zero by default, unlike the nullable ones in PolicyRecord.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class PolicyShort
	{
		   public int GroupIndex;
		   public int ComplexParentIndex;
		   public int ArrayIndex;
		   public int ValueIndex;
	}
}
