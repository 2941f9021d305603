/*
 * Keeps a local copy of a PhotonView transform's position, rotation and scale and syncs it on each
 * plugin OnServerMainUpdate tick when syncTransform is set. For views created by the server, the
 * copied position is written to the transform; for other views, the transform is read into the
 * copy. OnUpdate fires after each sync. The subscriptions are removed when the owning
 * ClientPhotonView raises OnDestory, and both the owner and the plugin are held through weak
 * references.
 */
using UnityEngine;

namespace JumpBall.Master
{
	public class ClientPhotonTransformView 
    {
        public delegate void OnTransformUpdate();
        public event OnTransformUpdate OnUpdate;

        private Vector3 _localPosition = new Vector3(0, 0, 0);
        private Quaternion _localRotation = new Quaternion(0, 0, 0, 0);
        private Vector3 _localScale = new Vector3(0, 0, 0);
        /// <summary>
        /// Because these are weak references, the ClientPhotonView and Plugin getters return null
        /// once their targets have been collected.
        /// </summary>
        private System.WeakReference _weakReferenceToClientPhotonView;
        private System.WeakReference _weakReferenceToPlugin;
        private PhotonView _photonView;
        private bool _syncTransform;

        public ClientPhotonTransformView(ServerPlugin plugin, ClientPhotonView clientPhotonView, PhotonView photonView, bool syncTransform)
        {
            _weakReferenceToClientPhotonView = new System.WeakReference(clientPhotonView);
            _photonView = photonView;
            _syncTransform = syncTransform;
            // Only syncing views join the update tick, and OnDestory checks the same flag before
            // it unsubscribes.
            if (syncTransform) {
                plugin.OnServerMainUpdate += Update;
            }
            // Subscribing to the owner's destroy event is what later lets both handlers be
            // detached.
            ClientPhotonView.OnDestory += OnDestory;
            _weakReferenceToPlugin = new System.WeakReference(plugin);
        }


        public Vector3 LocalPosition
        {
            get {
                return _localPosition;
            }
            set {
                _localPosition = value;
            }
        }

        public Quaternion LocalRotation
        {
            get {
                return _localRotation;
            }
            set {
                _localRotation = value;
            }
        }

        public Vector3 LocalScale
        {
            get {
                return _localScale;
            }
            set {
                _localScale = value;
            }
        }

        public ClientPhotonView ClientPhotonView
        {
            get
            {
                return (ClientPhotonView)_weakReferenceToClientPhotonView.Target;
            }
        }

        public ServerPlugin Plugin
        {
            get
            {
                return (ServerPlugin)_weakReferenceToPlugin.Target;
            }
        }

        private void OnDestory()
        {
            // Plugin is read through the weak reference, so it must still be alive when this runs.
            if(_syncTransform)
                Plugin.OnServerMainUpdate -= Update;
            ClientPhotonView.OnDestory -= OnDestory;
        }

        private void  Update()
        {
            // For server-created views only the position is pushed to the transform; rotation and
            // scale are left as they are.
            if (ClientPhotonView.CreatedByServer)
            {
                _photonView.transform.localPosition = LocalPosition;
            }
            else
            {
                // For other views, position, rotation and scale are all pulled from the transform.
                UpdatePosition();
                UpdateRotation();
                UpdateScale();
            }
            // The null check avoids invoking an event that has no handlers.
            if(OnUpdate != null)
                OnUpdate();
        }


        private void UpdatePosition()
        {
            _localPosition = _photonView.transform.localPosition;
        }

        private void UpdateRotation()
        {
            _localRotation = _photonView.transform.localRotation;
        }

        private void UpdateScale()
        {
            _localScale = _photonView.transform.localScale;
        }
	}
}
