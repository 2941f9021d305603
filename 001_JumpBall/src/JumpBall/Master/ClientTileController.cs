/*
 * Models one grid tile in the master-side game state: position, row and column, links to its four
 * neighbours, an owner, a colour, a skin id and a path-finding node. OnRotate hands the tile to a
 * killer: it may spawn a pickup, detaches the tile from its previous owner, reassigns ownership
 * through ChangeOwner, then gives the tile to the killer. ChangeOwner keeps the per-colour tile
 * sets in the plugin's ClientGameController in step with Owner and Color. The plugin and the
 * node's tile are held through weak references, so those getters yield null once the target is
 * collected.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Priority_Queue;
using JumpBall.MasterClientShare;

namespace JumpBall.Master
{
    public class ClientTileController
    {
        public static readonly byte DefaultColor = 0x0;
        public static readonly string DefaultSkinId = "0";
        public Vector3 Position;
        public ClientParticipantBase Owner = null;
        public FindPathTileNode FindPathNode;
        public int TileIndex;
        public ClientTileController LeftTile;
        public ClientTileController RightTile;
        public ClientTileController UpTile;
        public ClientTileController DownTile;
        public int Row;
        public int Column;
        public PickUp PickUp;
        private byte _color = DefaultColor;
        private string _skinId = DefaultSkinId;

        private System.WeakReference _weakReferenceToPlugin;

		public bool IsHaveDirtBox = false;
		public bool IsHaveRockBox = false;
        public List<ClientParticipantBase> ballList = new List<ClientParticipantBase>();

        public ClientTileController(ServerPlugin plugin, Vector3 position, int tileIndex, int row, int column)
        {
            // Plugin is dereferenced without a null check in ChangeOwner and
            // CheckAndGeneratePickUp, so the plugin must still be alive when they run.
            _weakReferenceToPlugin = new System.WeakReference(plugin);
            Position = position;
            TileIndex = tileIndex;
            Row = row;
            Column = column;
            FindPathNode = new FindPathTileNode(this);
        }

        public ServerPlugin Plugin
        {
            get
            {
                return (ServerPlugin)_weakReferenceToPlugin.Target;
            }
        }

        public byte Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public string SkinId
        {
            get
            {
                return _skinId;
            }
            set
            {
                _skinId = value;
            }
        }

        public void OnRotate(ClientParticipantBase killer, ClientTileController fallTile, byte targetColor)
        {
            // The pickup roll needs the tile's colour from before this rotation, so it has to run
            // before Color is overwritten below.
            if (fallTile != this)
			    CheckAndGeneratePickUp (Color, targetColor);
            if (Owner != null)
            {
                Owner.RemoveTile(this);
            }
            // ChangeOwner sets Color to the killer's colour, and the next line then replaces it
            // with targetColor. If the killer already owns the tile, ChangeOwner returns early but
            // Color is still set.
            ChangeOwner(killer);
            Color = targetColor;
            killer.AddTile(this);
        }

        public void ChangeOwner(ClientParticipantBase newOwner)
        {
            if (newOwner == Owner)
            {
                return;
            }
            // Tiles with DefaultColor are in no colour set, so the removal is skipped for them.
            // ColorsTiles must hold an entry for every other colour used, including the new
            // owner's.
            if (Color != DefaultColor)
            {
                Plugin.ClientGameController.ColorsTiles[Color].Remove(this);
            }
            if (newOwner != null)
            {
                Plugin.ClientGameController.ColorsTiles[newOwner.Color].Add(this);
            }
            Owner = newOwner;
            if (newOwner == null)
            {
                Color = DefaultColor;
            }
            else
            {
                Color = newOwner.Color;
            }
        }
			

        /// <summary>
        /// A priority-queue node for path finding that points back to its tile through a weak
        /// reference.
        /// </summary>
        public class FindPathTileNode : FastPriorityQueueNode
        {
            private System.WeakReference _weakReferenceToTile;
            internal FindPathTileNode (ClientTileController tile)
            {
                _weakReferenceToTile = new System.WeakReference(tile);
            }

            public ClientTileController ClientTileController
            {
                get
                { 
                    if (_weakReferenceToTile == null)
                        return null;
                    return (ClientTileController)_weakReferenceToTile.Target;
                }
            }
        }

	    private void CheckAndGeneratePickUp(byte lastColor,byte targetColor)
	    {
	        int addProbability, stealProbability;
	        // Endless and any unlisted mode share the same chances, while Guide sets both chances
	        // to zero.
	        switch (Plugin.ClientGameController.GameMode)
	        {
	            case GameMode.Endless:
                default:
                    addProbability = 35;
                    stealProbability = 30;
	                break;
                case GameMode.Guide:
                    addProbability = 0;
                    stealProbability = 0;
                    break;
	        }
	        // The roll is compared against the mode's chance with <=. In Endless, a roll of 20
	        // spawns a pickup on a neutral tile (20 <= 35), while a roll of 40 does not.
	        int randomNumber = Plugin.Random.Next(1, 100);

	        // A neutral tile uses the add chance. A coloured tile uses the steal chance, and only
	        // when its colour actually changes, so recolouring to the same colour never spawns a
	        // pickup.
	        if (lastColor == DefaultColor)
	        {
	            if (randomNumber <= addProbability)
	            {
	                Plugin.ClientGameController.ClientPickUpController.GeneratePickUp(this, 1);
	            }
	        }
	        else if (lastColor != DefaultColor)
	        {
	            if (lastColor != DefaultColor && targetColor != lastColor)
	            {
	                if (randomNumber <= stealProbability)
	                {
	                    Plugin.ClientGameController.ClientPickUpController.GeneratePickUp(this, 1);
	                }
	            }
	        }
        }

    }
}
