/*
 * Player modifications run by the Modify Player node, where each subclass implements Execute
 * against the current player character.
 */
using System;
using LitJson;

namespace EventTreeSystem
{
    public abstract class PlayerMod
    {
        public abstract void Execute();
    }

    [Serializable]
    public class ModPosition : PlayerMod
    {
        public UnityEngine.Vector3 pos;
        public float rot;
        public int sectorID;
        public int stationID;

        public ModPosition()
        {
        }

        public override void Execute()
        {
            // Applies only while the character is inside the station whose persistentID matches
            // stationID; otherwise nothing changes.
            if (PlayerData.player.character.InStation && PlayerData.currentStation.persistentID == stationID)
            {
                PlayerData.player.character.transform.localPosition = pos;
                // Only the yaw is replaced, so the existing x and z rotations are kept.
                UnityEngine.Vector3 a = PlayerData.player.character.transform.eulerAngles;
                a.y = rot;
                PlayerData.player.character.transform.eulerAngles = a;
            }
        }

    }

    public class LockPlayer : PlayerMod
    {
        public bool lockPlayer;

        public LockPlayer()
        {
        }      

        public override void Execute()
        {
            // Sets the character's stunded flag to lockPlayer, so the same class both locks and
            // unlocks.
            PlayerData.player.character.stunded = lockPlayer;
        }

    }
}
