/*
 * Creates and clears the pick-up stored on a tile and announces each change to all clients through
 * RPCs on the game controller view. GeneratePickUp keeps an existing pick-up unless the new value
 * is higher, raises the value to at least 1, gets its scale and height from PickUpToLevelUtility,
 * removes the old pick-up, then sends RPCGeneratePickUp and records a PickUp on the tile. PickUp
 * is a read-only record of position, scale and value.
 */
using UnityEngine;
using JumpBall.MasterClientShare;

namespace JumpBall.Master
{
    public class ClientPickUpController
    {
        private float INTERVAL_Y = 0.16f;
        private static float MIN_SCALE = 0.2f;

        private System.WeakReference _weakReferenceToPlugin;

        public ClientPickUpController(ServerPlugin plugin)
        {
            Plugin = plugin;
        }

        public ServerPlugin Plugin
        {
            get
            {
                return (ServerPlugin)_weakReferenceToPlugin.Target;
            }
            set
            {
                _weakReferenceToPlugin = new System.WeakReference(value);
            }
        }

        public void GeneratePickUp(ClientTileController tile, int value)
        {

            //level up的时候不能覆盖
            if (tile.PickUp != null && value <= tile.PickUp.Value)
            {
                return;
            }
            int min = 1;
            // Zero or negative values become 1.
            value = Mathf.Max(min, value);
            float y, scale;
            PickUpToLevelUtility.GetPickUpScaleAndYWithValue(value, out scale, out y);
            if (tile.PickUp != null)
            {
                // The old pick-up is removed with its own RPCRemovePickUp before the new one is
                // announced.
                ClearPickUp(tile);
                tile.PickUp = null;
            }
            Plugin.ClientGameController.GameControllerView.RPC("RPCGeneratePickUp", ReceiverGroup.All, false, tile.Position, value);
            // The stored position keeps the tile's x and z and uses the height from
            // PickUpToLevelUtility.
            tile.PickUp = new PickUp(new Vector3(tile.Position.x, y, tile.Position.z), new Vector3(scale, scale, scale), value);

        }


        public void ClearPickUp(ClientTileController tile)
        {
            if (tile.PickUp != null)
            {
                // Clients are told which pick-up to remove by its x and z as a Vector2, not by its
                // height.
                Plugin.ClientGameController.GameControllerView.RPC("RPCRemovePickUp", ReceiverGroup.All, false, new Vector2(tile.PickUp.Position.x, tile.PickUp.Position.z));
                tile.PickUp = null;
            }
        }
     
    }

    public class PickUp
    {
        private Vector3 _position;
        private Vector3 _scale;
        private int _value;

        internal PickUp(Vector3 position, Vector3 scale, int value)
        {
            _position = position;
            _scale = scale;
            _value = value;
        }

        public Vector3 Position
        {
            get { return _position; }
        }

        public Vector3 Scale
        {
            get { return _scale; }
        }

        public int Value
        {
            get { return _value; }
        }
    }
}
