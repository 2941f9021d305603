/*
 * Base for helpers tied to a ServerPlugin; it holds the plugin through a WeakReference, so the
 * helper does not keep the plugin reachable, and it exposes the plugin and the plugin's
 * ClientGameController.
 */
using System;
using UnityEngine;

namespace JumpBall.Master
{
    public abstract class PluginReferenceBase
    {
        private WeakReference _WeakReferenceToPlugin;

        public PluginReferenceBase(ServerPlugin plugin)
        {
            this._WeakReferenceToPlugin = new WeakReference(plugin);
        }

        public ServerPlugin Plugin
        {
            get
            {
                return (ServerPlugin)this._WeakReferenceToPlugin.Target;
            }
        }

        protected ClientGameController ClientGameController
        {
            get
            {
                return Plugin.ClientGameController;
            }
        }
    }
}
