using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using log4net;

/*
 * This class has designed as generic component to create poolable objects.
 * With the support of this component, developer initaily can create pool of certian target type objects
 * where target type should be poolable or should have implemented IPoolable interface.
 * 
 * Rule for writing poolable types
 *  - MustIplement IPoolable interface
 *  - Should be decorated with PoolableAttribute
 *  - If PoolableAttribute is labeled with IsConstructable=true, the object's Construct
 *    method is called with pool creator's config information while the pool grows.
 */

namespace AlmeZo.CALLEDOR.Utilities.ObjectPooling
{
	/// <summary>
	/// Implemtation of ObjectPool
	/// </summary>
	public class ObjectPool
	{
		private const string InterfaceName = "IPoolable";

		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ObjectPool));

		private int _defaultGrowSize = 2;

		Type poolType;
		bool canExhaust;
		object oLockMe;
		bool isCreated;
		
		// we will use hashtable to reduce the overhead
		// of determining object's existance in pool in every
		// return call. This will increase memory overhead
		// but increases performance defintely.
		Hashtable pool;

		//Lifo :-)
		Stack       freeObjects;

		#region attribute
		bool	canPoolType;
		object	oConfig;
		PoolingType	poolingType;
		bool	isContructable;
		int		minPoolSize;
		int		maxPoolSize;
		int		preferedPoolSize;
		long	creationTimeout;


		#endregion
		
		/// <summary>
		/// Constructor , determines pooltype and caches some frequently required information
		/// from type attribte
		/// </summary>
		/// <param name="type"></param>
		public ObjectPool(Type type)
		{
			// The interface is matched by name only, so any interface called IPoolable passes this
			// check.
			if (type.GetInterface(InterfaceName) == null)
			{
				string strException = type.ToString() + " does not implement IPoolable";
				logger.Error(strException);
				throw new System.ArgumentException(strException,type.ToString());
			}


			logger.Debug("pooltype = "+type.ToString());
			poolType = type;

			oLockMe = new object();
			ReadAttributeFromType();
		}
		
		///this is example of writing overhead for users who write may forget to call
		///destructor. DestroyPool should create by poolcreator automatically in it's
		///destructor
		~ObjectPool()
		{
			logger.Debug("destructor");
			// The finalizer calls DestroyPool only while the pool is created, because DestroyPool
			// throws otherwise.
			if (isCreated)
			{
				DestroyPool();
			}
		}

		/// <summary>
		/// return current pool size,
		/// returns 0 if pool has not been created.
		/// </summary>
		/// <returns></returns>
		public int GetPoolSize()
		{
			if (!isCreated)
				return 0;

			return pool.Count;
		}

		/// <summary>
		/// returns number free objects in pool 
		/// returns 0 if pool has not been created
		/// </summary>
		/// <returns></returns>
		public int GetFreeCounts()
		{
			if (!isCreated)
				return 0;

			return freeObjects.Count;
		}

		/// <summary>
		/// Read this type attribute and create object, return it
		/// this method normally called when pooltype is false
		/// </summary>
		/// <returns></returns>
		private IPoolable CreatePoolObject()
		{
			logger.Debug("CreatePoolableObject:");

			// The pooled type needs a public parameterless constructor, or Activator throws.
			Object o = Activator.CreateInstance(poolType);
			
			IPoolable pObj = o as IPoolable;
			// Construct gets the config passed to CreatePool, and it runs before Create for every
			// object the pool builds.
			if (isContructable == true)
			{
				logger.Debug("call objects's constructor method");
				pObj.Construct(oConfig);
			}
			pObj.Create();

			return pObj;
		}

		/// <summary>
		/// Draw one object from free object collection and activate it
		/// </summary>
		/// <returns></returns>
		private IPoolable InternalDraw()
		{
			// The lock covers only the pop and Activate. A null result is decided outside it and
			// can be stale as soon as it is returned.
			lock( oLockMe )
			{
				if( freeObjects.Count > 0 )
				{
					// LIFO order, so the most recently returned object is reused first.
					IPoolable pObj = freeObjects.Pop() as IPoolable;
					pObj.Activate();
					logger.Debug("InternalDraw: Free object found and activated");

					return pObj;
				}
			}
			logger.Debug("InternalDraw: can not find a free object");
			return null;
		}
		
		/// <summary>
		/// Utility method, read poolable attribute from type,
		/// readed attribute affects the behavior of object pool
		/// </summary>
		private void ReadAttributeFromType()
		{
			logger.Debug("ReadAttributeFromType()");

			lock(oLockMe)
			{
				// Only the first PoolableAttribute found is used. With none, canPoolType stays
				// false and the size limits stay 0.
				foreach(Attribute attr in  Attribute.GetCustomAttributes(poolType))
				{
					if (attr is PoolableAttribute)
					{
						logger.Debug("PoolableAttribute found");

						canPoolType = true;
						PoolableAttribute myattr = attr as PoolableAttribute;
						isContructable = myattr.IsConstructable;
						poolingType = myattr.PoolingType;
						minPoolSize = myattr.MinPoolSize;
						preferedPoolSize = myattr.PreferedPoolSize;
						maxPoolSize = myattr.MaxPoolSize;
						creationTimeout = myattr.CreationTimeout;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Create certain amount of objects( in minpoolsize number)
		/// </summary>
		/// <param name="objCount">-1 indicates grow it with defautl grow size
		/// 						else with explicitly mentioned size : be careful in using it
		/// </param>
		/// <returns></returns>
		private bool Grow(int objCount)
		{
			logger.Debug("Grow: Attempting to grow");
			lock(oLockMe)
			{
				if (objCount == -1)
				{
					// Grows by the default size but never past maxPoolSize. Example: max 10, 9
					// pooled, default 3 gives 1. At the cap the result is 0 or less and Grow
					// reports exhaustion.
					objCount = Math.Min(maxPoolSize - pool.Count,_defaultGrowSize);
				}

				if (objCount <=0)
				{
					logger.Error("Grow; Pool exhausted, Can't grow pool");
					return false;
				}

				logger.Debug("Grow: Creating and constructing "+objCount);
				for (int i=0; i<objCount; i++)
				{

					IPoolable pObj = CreatePoolObject();

					//hash object as value and key
					pool.Add(pObj,pObj);

					//initaily each object igot free it will go into free object 
					// collection
					freeObjects.Push(pObj);
				}
			}
			logger.Debug("Grow: grow successfuly");
			logger.Debug("Grow: pool size is "+pool.Count + " Free object is "+ freeObjects.Count);
			return true;
		}
		
		/// <summary>
		/// Return passed objects back to pool, object passed should implement IPoolable
		/// interface
		/// </summary>
		/// <param name="pObj"></param>
		public void Return(IPoolable pObj)
		{

			logger.Debug("Return : Returning object in the pool");
			//first guard first
			if (!isCreated)
				throw new InvalidOperationException("Pool has not been created");

			//second most imp :-)
			if (canPoolType && pool.ContainsKey(pObj) == false)
				throw new InvalidOperationException("Object was not created by this object pool");

			//third dont bother
			if(!canPoolType)
			{
				logger.Info("Return: Object not poolable, leaving GC do it's work");
				return;
			}

			// Deactivate runs outside the lock. Returning the same object twice pushes it twice,
			// and two Draw calls can then hand out the same instance.
			pObj.Deactivate();
			lock (oLockMe)
			{
				freeObjects.Push(pObj);
				logger.Debug("Return: object deactivated and returned in the pool free Object is " + freeObjects.Count);
			}
		}

		/// <summary>
		/// Draw : Provides an IPoolable object; it's the client's responsiblity
		/// to cast it with appropriate type 
		/// </summary>
		/// <returns>IPoolable object</returns>
		public object Draw()
		{
			logger.Debug("Draw: drawing object");
			if (!isCreated)
			{
				string str = "Pool has not been created";
				logger.Fatal(str);
				throw new InvalidOperationException(str);
			}

			if (!canPoolType)
			{
				string str = "Draw: Type not poolable, creating it";
				logger.Fatal(str);
				// Without a PoolableAttribute every Draw builds a new object that is not added to
				// the pool, so a later Return of it leaves it to the GC.
				return CreatePoolObject();
			}

			IPoolable pObj = InternalDraw();
			if (pObj != null)
			{
				string str = "Draw: object activated and used from the pool";
				logger.Debug(str);
				return pObj;
			}

			string str1 = "Draw: no free objects, trying to grow";
			logger.Debug(str1);

			//Grow with default size, ok if fails throw exception to user 
			//because it could not find any free object
			while (pObj == null && Grow(-1))
				pObj = InternalDraw();
			if (pObj != null)
				return pObj;

			if (this.canExhaust)
			{
				str1 = "Pool Exhausted";
				logger.Error(str1);
				throw new InvalidOperationException(str1);
			}

			// Only reached when Grow failed and exhaustion is not allowed: polls every 500 ms
			// until Return pushes a free object, with no upper bound on the wait.
			while (pObj == null)
			{
				pObj = this.InternalDraw();
				System.Threading.Thread.Sleep(500);
			}
			str1 = "Draw: wait finished, at least on free object returned";
			logger.Debug(str1);
			return pObj;
		}

		/// <summary>
		/// destroy pool and clear all the objects
		/// 
		/// </summary>
		public void DestroyPool()
		{
			logger.Debug("DestroyPool: destroying pool, poolsize is now " + (pool == null ? 0 : pool.Count));
			if (!isCreated)
			{
				string str = "Pool cannot be destroyed because it has not been created!";
				logger.Fatal(str);
				throw new InvalidOperationException(str);
			}

			lock(oLockMe)
			{
		
				// Every object is deactivated and destroyed, including ones still drawn by
				// callers, who then hold destroyed instances.
				IDictionaryEnumerator enumerator = pool.GetEnumerator();
				
				while( enumerator.MoveNext() )
				{
					IPoolable obj = enumerator.Value as IPoolable;
					if( obj != null )
					{
						obj.Deactivate();
						obj.Destroy();
					}
				}
		
				pool.Clear();
				freeObjects.Clear();

				//all guards enbaling creation
				isCreated = false;
	
				
			}
		}


		/// <summary>
		/// actually creates the pool. This call should always precede with
		/// ObjectPool instantiation.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// if the pool has already been created
		/// </exception>
		/// <param name="oConfig">
		/// provide the configuration objects, which later is provided to
		/// createpool types constructor
		/// </param>

		public ObjectPool CreatePool(object oConfig, bool canExhaust)
		{
			logger.Debug("CreatePool: Creating pool");
			
			//first condition, what if already created and start creating again
			if (this.isCreated)
			{
				throw new InvalidOperationException("Pool has already been created");
			}
			
			lock( oLockMe )
			{ 
				//default garow sizeis half of therange, at least one :-)
				_defaultGrowSize = Math.Max(1, (this.preferedPoolSize - this.minPoolSize)/2);
				logger.Info("default grow size = "+ _defaultGrowSize);
				this.canExhaust = canExhaust;
				this.oConfig = oConfig;

				//initill create a pool with prefered size
				pool = new Hashtable(preferedPoolSize);

				freeObjects = new Stack(preferedPoolSize);

				isCreated = true;
			}

			//outside of the lock, because Grow takes the lock itself.
			//Grow with minimun size, after the completion of
			//grow object just put them in free an pool object
			Grow(minPoolSize);

			return this;
		}

		public ObjectPool CreatePool(object oConfig, bool canExhaust,
			int minPoolSize, int preferredPoolSize, int maxPoolSize, long creationTimeout)
		{
			logger.Info("explicitly create Pool with overriding poolsize and creationTimout");
			// These values overwrite the attribute settings, so they also apply to any later
			// CreatePool call on this instance.
			this.minPoolSize = minPoolSize;
			this.preferedPoolSize = preferredPoolSize;
			this.maxPoolSize = maxPoolSize;
			this.creationTimeout = creationTimeout;
			return CreatePool(oConfig,canExhaust);
		}
	}
}
