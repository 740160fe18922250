/*
 * One policy value as plain fields; GroupIndex, PolicyParentIndex and ComplexParentValueIndex are
 * int? and may be null, unlike ArrayIndex and ValueIndex.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class Policy
    {
	     public int Application;
         public int ArrayIndex;
         public int? ComplexParentValueIndex;
	     public int Enforcer;
	     public bool EnterpriseControlled;
	     public int? GroupIndex;
         public bool IsDefaultValue;
		 /// <summary>
		 /// Text timestamp; PolicyRecord keeps the same field beside a DateTime? copy.
		 /// </summary>
		 public string ModTimeStamp;		 
         public bool MultipleValue;
	     public int PolicyDataType;
	     public int PolicyIndex;
         public int? PolicyParentIndex;
         public string PolicyRangeDisplay;
	     public string PolicyValue;
         public int ValueIndex ;
         public string PolicyDefaultValue;	     
    }
}
