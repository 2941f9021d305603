/*
 * Per-player record keyed by a Photon actor ID. It holds an optional, weakly referenced
 * ClientUserParticipant and a one-element target array containing only this actor's ID.
 */
using System;
using JumpBall.Master;

namespace JumpBall.Master
{
    public class User
    {
        private WeakReference _weakReferenceToParticipant;
        private int _actorId;
        //Photon当前用户实例Id
        public string UserId;
        /// <summary>
        /// Built once, so every read returns the same array instance, and a caller that writes into
        /// it changes it for later callers.
        /// </summary>
        private int[] _playerListForRaiseEvent;

        public User(int actorId)
        {
            _playerListForRaiseEvent = new int[] { actorId };
            this._actorId = actorId;
        }

        public ClientUserParticipant ClientUserParticipant
        {
            get
            {
                // Null until a participant is assigned; after that it can still return null once
                // the participant has been collected.
                if (_weakReferenceToParticipant == null)
                {
                    return null;
                }
                return ((ClientUserParticipant)this._weakReferenceToParticipant.Target);
            }
            set
            {
                this._weakReferenceToParticipant = new WeakReference(value);
            }
        }

        public int ActorId
        {
            get
            {
                return _actorId;
            }
        }

        public int[] PlayerListForRaiseEvent
        {
            get { return _playerListForRaiseEvent; }
        }

        public void Destory()
        {
        }
    }
}
