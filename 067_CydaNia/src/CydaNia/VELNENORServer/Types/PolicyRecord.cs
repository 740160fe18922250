/*
 * Holds every field of Policy, with ArrayIndex and ValueIndex made int?, plus EnterpriseIndex, a
 * PolicyValueHmac byte array, a default range and a legacy name.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
	public class PolicyRecord
	{
		public int Application;
		public int? ArrayIndex;
		public int? ComplexParentValueIndex;
		public int Enforcer;
		public bool EnterpriseControlled;
		public int? GroupIndex;
		public bool IsDefaultValue;
		/// <summary>
		/// Independent of ModTimeStamp below; setting one does not update the other.
		/// </summary>
		public DateTime? ModTimeStampTemp;
		public string ModTimeStamp;
		public bool MultipleValue;
		public int PolicyDataType;
		public int PolicyIndex;
		public int? PolicyParentIndex;
		public string PolicyRangeDisplay;
		public string PolicyValue;
		public int? ValueIndex ;
 		public string PolicyDefaultValue;
		public int EnterpriseIndex;
		public byte[] PolicyValueHmac; 
		public string PolicyDefaultRange;
        public string LegacyPolicyName;
    }
}
