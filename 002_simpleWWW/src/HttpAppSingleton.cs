/*
 * Makes one instance of an HttpApp subclass reachable through a static property. Whichever comes
 * first, an Awake or the first read of instance, fills the static field and calls Init. Quitting
 * the application clears the field.
 */
using UnityEngine;

namespace simpleWWW
{
	public abstract class HttpAppSingleton<T> : HttpApp where T : HttpAppSingleton<T>
	{
        protected HttpAppSingleton() { }

        private static T _instance = null;
		public static T instance
		{
			get
			{
				if (HttpAppSingleton<T>._instance == null)
				{
					// This is the lazy path for reads that happen before any Awake. If no object
					// of type T exists, the error is logged and null is returned, and the next
					// read searches again.
					HttpAppSingleton<T>._instance = FindObjectOfType(typeof(T)) as T; //Look For an existing Object
					
					if (HttpAppSingleton<T>._instance == null)
					{
						Debug.LogError("Problem during the creation of " + typeof(T));
						return null;
					}
					else
                    {
                        DontDestroyOnLoad(HttpAppSingleton<T>._instance); //Makes it stay along the levels
                        ((HttpAppSingleton<T>)HttpAppSingleton<T>._instance).Init();
                    }
				}
				return HttpAppSingleton<T>._instance;
			}
		}
		
		/* ---------------------------------------------------------------------------- */
		
		void Awake()
		{
			// A later instance of T leaves the stored one in place and gets no Init call.
			if (HttpAppSingleton<T>._instance == null)
			{
				HttpAppSingleton<T>._instance = this as T;
				
				((HttpAppSingleton<T>)HttpAppSingleton<T>._instance).Init();
			}
		}
		
		/* ---------------------------------------------------------------------------- */
		
		public virtual void Init()
		{
		}

		/* ---------------------------------------------------------------------------- */
		
		void OnApplicationQuit()
		{
			HttpAppSingleton<T>._instance = null;
		}
	}
}
