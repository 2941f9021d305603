/*
 * Keeps one User per connected Photon actor ID, created on connect and destroyed and removed on
 * disconnect. It reaches its plugin only through a WeakReference.
 */
using JumpBall.Master;
using JumpBall.Utils;
using Photon;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace  JumpBall.Master
{
    public class ServerUserManager
    {
        private WeakReference _weakReferenceToPlugin;

        private Dictionary<int, User> _actorIdUsersDict = new Dictionary<int, User>();

        public ServerUserManager(ServerPlugin plugin)
        {
            this._weakReferenceToPlugin = new WeakReference(plugin);
        }

        public Dictionary<int, User> ActorIdUsersDict
        {
            get { return _actorIdUsersDict; }
        }

        public ServerPlugin Plugin
        {
            get { return ((ServerPlugin)_weakReferenceToPlugin.Target); }
        }

        internal void OnPhotonPlayerConnected(int actorId)
        {
            // Dictionary.Add throws if the actor ID is already registered.
            _actorIdUsersDict.Add(actorId, new User(actorId));
        }

        internal void OnPhotonPlayerDisconnected(int actorId)
        {
            // An unknown actor ID throws KeyNotFoundException before anything is removed.
            _actorIdUsersDict[actorId].Destory();
            _actorIdUsersDict.Remove(actorId);
        }
    }
}
