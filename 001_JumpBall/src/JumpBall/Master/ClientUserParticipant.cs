/*
 * Ties a User to the participant that controls its ball's view: the constructor passes the ball's
 * view id to the base class, stores the view and sets user.ClientUserParticipant as a
 * back-reference. The User is held through a weak reference, so User returns null once it has been
 * collected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace JumpBall.Master
{
    public class ClientUserParticipant : ClientParticipantBase
    {
        private System.WeakReference _weakReferenceToUser;

        private bool _isDead = false;
        public ClientUserParticipant(User user, ServerPlugin plugin,ClientPhotonView ballView) : base(plugin,ballView.ViewID)
        {
            BallView = ballView;
            User = user;
            user.ClientUserParticipant = this;
        }

        public User User
        {
            get
            {
                return (User)_weakReferenceToUser.Target;
            }
            private set
            {
                _weakReferenceToUser = new System.WeakReference(value);
            }
        }

        public bool IsDead
        {
            get
            {
                return _isDead;
            }
        }
    }
}
