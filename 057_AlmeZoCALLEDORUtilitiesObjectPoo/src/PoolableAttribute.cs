using System;

namespace AlmeZo.CALLEDOR.Utilities.ObjectPooling
{
	//This is a type of object that can be pooled by the object
	//pool container
	//Parameters:
	//isConstructable - if the object is constructable, which means we can
	// maintain some initialization data for the object in the metadata
	//minPoolSize - the minimum number of objects that will be maintained in the pool
	//preferedPoolSize - the prefered number of objects that will be maintained in the pool
	//maxPoolSize - the maximal number of objects that will be maintained in the pool

	/// <summary>
	/// Represents additional information about a poolable class
	/// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PoolableAttribute : Attribute
    {
		/// <summary>
		/// Backing fields are set directly by the constructors, so the range check runs once after
		/// all of them are assigned rather than after each one.
		/// </summary>
		PoolingType poolingType;
		bool isConstructable;
		int minPoolSize;
		int preferedPoolSize;
		int maxPoolSize;
		long creationTimeout;
		//2^31
		public const long MaxCreationTimeout = 2147483648;
		//no timeout, i.e wait indefinitely
		public const long InfiniteCreationTimeout = -1;

		//Default values:
		const bool DefaultConstructable = false;
		/// <summary>
		/// Used by no constructor shown here; the two shorter constructors assign NormalPooling
		/// themselves.
		/// </summary>
		const PoolingType DefaultPoolingType = PoolingType.NormalPooling;
		const int DefaultMinPoolSize = 1;
		const int DefaultPreferedPoolSize = 4;
		const int DefaultMaxPoolSize = 32;
		/// <summary>
		/// In milliseconds, so the default wait is 60000 ms, one minute.
		/// </summary>
		const long DefaultCreationTimeout = 60000;

		/// <summary>
		/// Creates new poolable entry. 
		/// </summary>
		/// <param name="creationTimeout1">
		/// Ignored if poolingType1 = Runtime
		/// </param>
		public PoolableAttribute(PoolingType poolingType1, bool isConstructable1, int minPoolSize1, int preferedPoolSize1, int maxPoolSize1,
			int creationTimeout1)
		{
			poolingType = poolingType1;
			isConstructable = isConstructable1;
			minPoolSize = minPoolSize1;
			preferedPoolSize = preferedPoolSize1;
			maxPoolSize = maxPoolSize1;
			// The int argument widens to long, so any int is accepted here; values below -1 become
			// -1 in CheckState.
			creationTimeout = creationTimeout1;
			// Throws ArgumentException if min <= preferred <= max does not hold, e.g. (2, 1, 4).
			CheckState();
		}

		/// <summary>
		/// Creates a new poolable entry, with default pooling type (Normal Pooling)
		/// </summary>
		/// <param name="creationTimeout1">
		/// Ignored if poolingType1 = Runtime
		/// </param>
		public PoolableAttribute(bool isConstructable1, int minPoolSize1, int preferedPoolSize1, int maxPoolSize1,
			int creationTimeout1)
		{
			poolingType = PoolingType.NormalPooling;
			isConstructable = isConstructable1;
			minPoolSize = minPoolSize1;
			preferedPoolSize = preferedPoolSize1;
			maxPoolSize = maxPoolSize1;
			creationTimeout = creationTimeout1;
			CheckState();
		}

		/// <summary>
		/// Creates a new poolable entry, with default pooling type (Normal Pooling),
		/// and default timeout
		/// </summary>
		public PoolableAttribute(bool isConstructable1, int minPoolSize1, int preferedPoolSize1, int maxPoolSize1)
		{
			poolingType = PoolingType.NormalPooling;
			isConstructable = isConstructable1;
			minPoolSize = minPoolSize1;
			preferedPoolSize = preferedPoolSize1;
			maxPoolSize = maxPoolSize1;
			// Only this constructor falls back to the one-minute default timeout.
			creationTimeout = DefaultCreationTimeout;
			CheckState();
		}

		#region Properties

		/// <summary>
		/// If this is true, than Construct method of the poolable class 
		/// must be implemented and active.
		/// Otherwise, if this is false (default value), requesting a constructed
		/// object will throw an exception.
		/// </summary>
		public bool IsConstructable
		{
			get { return isConstructable; }
			set
			{
				isConstructable = value;
				CheckState();
			}
		}

		/// <summary>
		/// The type of pooling for this object
		/// </summary>
		public PoolingType PoolingType
		{
			get { return poolingType; }
			set
			{
				// No CheckState call here, because the pooling type takes part in no range or
				// timeout rule.
				poolingType = value;
			}
		}

		/// <summary>
		/// The minimal pool size for this object
		/// </summary>
		public int MinPoolSize
		{
			get { return minPoolSize; }
			set
			{
				// Each setter rechecks the whole ordering, so raising MinPoolSize above the
				// current preferred size throws even when a later assignment would make it valid;
				// set the sizes in an order that keeps min <= preferred <= max at every step.
				minPoolSize = value;
				CheckState();
			}
		}

		/// <summary>
		/// The maximum pool size for this object
		/// </summary>
		public int MaxPoolSize
		{
			get { return maxPoolSize; }
			set
			{
				maxPoolSize = value;
				CheckState();
			}
		}

		/// <summary>
		/// The prefered pool size for this object
		/// </summary>
		public int PreferedPoolSize
		{
			get { return preferedPoolSize; }
			set
			{
				preferedPoolSize = value;
				CheckState();
			}
		}

		/// <summary>
		/// If max pool size is reached, this specifies timeout (in milliseconds)
		/// to wait until a available object is created. Any millisecond value
		/// under MaxCreationTimeout is accepted, or a value of InfiniteCreationTimeout,
		/// to wait indefinitely.
		/// </summary>
		public long CreationTimeout
		{
			get { return creationTimeout; }
			set
			{
				creationTimeout = value;
				CheckState();
			}
		}

		#endregion

		/// <summary>
		/// Method for checking the consistency of the Poolable entry.
		/// Checks the min &lt;= pref &lt;= max condition and clamps
		/// negative timeouts to InfiniteCreationTimeout.
		/// </summary>
		void CheckState()
		{
			// Equal values pass, e.g. 1 <= 1 <= 1; zero and negative sizes are not rejected as
			// long as the ordering holds.
			if (minPoolSize > preferedPoolSize || minPoolSize > maxPoolSize || preferedPoolSize > maxPoolSize)
			{
				throw new ArgumentException("The condition min <= preferred <= max pool size was not met");
			}

			// Any value below -1 is clamped to InfiniteCreationTimeout (-1) instead of being
			// rejected, so -5 means wait indefinitely. No upper bound against MaxCreationTimeout
			// is enforced here.
			if (creationTimeout < -1)
			{
				creationTimeout = -1;
			}
		}

	}
}
