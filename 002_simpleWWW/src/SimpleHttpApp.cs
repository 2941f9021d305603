/*
 * Looks up a registered HTTP object by name on the app singleton and returns it as SimpleHttp,
 * logging an error and returning null when the name is unknown.
 */
using UnityEngine;
using System.Diagnostics;

namespace simpleWWW
{
    public class SimpleHttpApp : HttpAppSingleton<SimpleHttpApp>     {

        public static SimpleHttp getHttp(string name)
        {
            HttpSvrBase httpBase = instance.getInstance(name);

            if(httpBase == null)
            {
                UnityEngine.Debug.LogError("Not found http object. (" + name + ")");
                return null;
            }

            return httpBase as SimpleHttp;
        }

    }

}
