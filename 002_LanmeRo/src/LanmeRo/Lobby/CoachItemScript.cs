/*
 * Lobby item that, after the base click handling, raises a static event carrying itself so that a
 * screen can react to the tapped coach.
 */
using UnityEngine;

namespace LanmeRo.Lobby
{
    public class CoachItemScript : LobbyItemBase
    {
        public delegate void CoachItemTapped(CoachItemScript coachItemScript);
        public static event CoachItemTapped CoachItemTappedEvent;

        public override void OnClick()
        {
            base.OnClick();
            if (CoachItemTappedEvent != null)
                CoachItemTappedEvent(this);
        }
    }
}
