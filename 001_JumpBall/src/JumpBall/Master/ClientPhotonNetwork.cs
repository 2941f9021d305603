/*
 * Wraps PhotonNetwork calls for the plugin: it creates room-owned scene objects, destroys them by
 * view id and reads the server timestamp. InstantiateSceneObject returns the new object's view id
 * in an array, and for the "AI" prefab only it also registers a ClientPhotonView with the plugin.
 */
using UnityEngine;

namespace JumpBall.Master
{
	public class ClientPhotonNetwork : PluginReferenceBase
	{
        public ClientPhotonNetwork(ServerPlugin plugin):base(plugin)
        {

        }

        /// <summary>
        /// Photon views in an instantiated prefab, by the role of the room it is made for.
        /// </summary>
        public static class RoleRoomTypeEnum
        {
            public const int BIG_ROOM_HOST = 1;
        }


        public int[] InstantiateSceneObject(
          string prefabName,
          Vector3 position,
          Quaternion rotation,
          int group,
          object[] data,int photonViewsCountInPrefabGo)
        {
            GameObject prefabGo = PhotonNetwork.InstantiateSceneObject(
                                                        prefabName,
                                                        position,
                                                        rotation,
                                                        group,
                                                        data);
            // Only the root object's PhotonView id is read, so the returned array has one element
            // whatever photonViewsCountInPrefabGo says.
            int viewID = prefabGo.GetPhotonView().viewID;

            if (prefabName == "AI") {

                // The ClientPhotonView constructor adds itself to Plugin.Views and
                // ServerPhotonViewList, so the plugin keeps the new view even though it is not
                // stored here.
                new ClientPhotonView(Plugin, viewID, true, 
                                                    ClientPhotonTransformViewPositionModel.InterpolateOptions.Lerp, 
                                                     ClientPhotonTransformViewPositionModel.ExtrapolateOptions.SynchronizeValues,
                                                     true);
            }
            return new int[] { viewID };

        }

        public void Destroy(ClientPhotonView view)
        {
			// Resolves the Unity PhotonView from the stored id before destroying it over the
			// network.
			PhotonNetwork.Destroy(PhotonView.Find(view.ViewID));
        }

	
        /// <summary>
        /// Passes on PhotonNetwork.ServerTimestamp, a millisecond count held in an int.
        /// </summary>
        public static int ServerTimestamp {
            get {
                return PhotonNetwork.ServerTimestamp;
            }
        }

	}

}
