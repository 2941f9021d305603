/*
 * Registers a plugin-side record for a PhotonView id and routes RPCs through that PhotonView. The
 * constructors add the record to Plugin.Views under its id, and also to ServerPhotonViewList when
 * it is created by the server; only the longer constructor builds a ClientPhotonTransformView.
 * Destory removes the id from Plugin.Views and raises OnDestory so that listeners such as the
 * transform view can detach. The RPC overloads map targets to PUN from a list of actor ids, from a
 * ReceiverGroup with a buffering flag, or from one User.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client;
using System;
using System.Linq;

namespace JumpBall.Master
{
	public class ClientPhotonView
    {
        public delegate void DestoryDelegate();
        public event DestoryDelegate OnDestory;

        public bool Active = true;

		public ClientPhotonTransformView TransformView;
        private System.WeakReference _weakReferenceToPlugin;
        public int ViewID;
        private PhotonView _photonView;
        private bool _createdByServer;


        public ClientPhotonView(ServerPlugin plugin,int viewID, bool SynchronizeEnabled, ClientPhotonTransformViewPositionModel.InterpolateOptions interpolateOptions, ClientPhotonTransformViewPositionModel.ExtrapolateOptions extrapolateOptions, bool createdByServer = false)
        {
            _weakReferenceToPlugin = new System.WeakReference(plugin);
            // Dictionary.Add throws if a view with the same id is already registered.
            plugin.Views.Add(viewID, this);
            _createdByServer = createdByServer;
            if (createdByServer)
            {
                plugin.ServerPhotonViewList.Add(this);
            }
			ViewID = viewID;
			// PhotonView.Find returns null when no view has this id, in which case the RPC methods
			// have no view to send through.
			_photonView = PhotonView.Find(ViewID);
			TransformView = new ClientPhotonTransformView(plugin,this,_photonView, SynchronizeEnabled);
		}

        /// <summary>
        /// Unlike the longer constructor, this one builds no TransformView and leaves
        /// _createdByServer false; here createdByServer only decides the list entry.
        /// </summary>
        public ClientPhotonView(ServerPlugin plugin, int viewID, bool createdByServer = false)
        {
            _weakReferenceToPlugin = new System.WeakReference(plugin);
            plugin.Views.Add(viewID, this);
            ViewID = viewID;
            if (createdByServer)
            {
                plugin.ServerPhotonViewList.Add(this);
            }
            _photonView = PhotonView.Find(ViewID);
        }

        public ServerPlugin Plugin
        {
            get
            {
                return (ServerPlugin)_weakReferenceToPlugin.Target;
            }
        }

        public bool CreatedByServer
        {
            get
            {
                return _createdByServer;
            }
        }

		public void Destory()
		{
			// The id is removed before OnDestory handlers run.
			Plugin.Views.Remove(ViewID);
		    if (OnDestory != null)
		    {
		        OnDestory();
		    }
		}



        public void RPC(string methodName, IList<int> targetActorIds, params object[] parameters)
        {
            // Sends one call per actor id; the local player's own id is mapped to MasterClient,
            // and other ids are resolved to a PhotonPlayer through ActorIdPhotonPlayersDict.
            foreach (int actorId in targetActorIds)
            {
                if (actorId == PhotonNetwork.player.ID)
                {
                    _photonView.RPC(methodName, PhotonTargets.MasterClient, parameters);
                }
                else
                {
                    _photonView.RPC(methodName, Plugin.ActorIdPhotonPlayersDict[actorId], parameters);
                }
            }
        }

		public void RPC(string methodName,ReceiverGroup target,bool cache,params object[] parameters)
		{
			// Example: target All with cache true sends AllBuffered, so players who join later
			// also get the call; any other ReceiverGroup only logs an error.
			if (target == ReceiverGroup.All && cache)
			{
                _photonView.RPC(methodName, PhotonTargets.AllBuffered, parameters);
			}
            else if (target == ReceiverGroup.All && !cache)
            {
                _photonView.RPC(methodName, PhotonTargets.All, parameters);
            }
            else if (target == ReceiverGroup.Others && cache)
			{
                _photonView.RPC(methodName, PhotonTargets.OthersBuffered, parameters);
			}
            else if (target == ReceiverGroup.Others && !cache)
            {
                _photonView.RPC(methodName, PhotonTargets.Others, parameters);
            }
            else
            {
				Debug.LogError("Invalid ReceiverGroup target and cache");
			}
		}

        public void RPC(string methodName, User receiver, params object[] parameters)
        {
                // Looks up the receiver's PhotonPlayer by ActorId; an id missing from the
                // dictionary throws.
                _photonView.RPC(methodName, Plugin.ActorIdPhotonPlayersDict[receiver.ActorId], parameters);
        }
	}
}
