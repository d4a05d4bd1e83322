/*
 * Arcade cabinet NPC where each Trigger toggles play, first locking the camera to camPos and
 * handing the game to the player, then restoring the character UI.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class Interact_Arcade : NPC
{
	public ArcadeGame_Main game;
	public Transform camPos;
	bool playing;

	// A cabinet has no event tree trigger, yet can always be played.
	public override System.Collections.IEnumerator DelaydStart()
	{
		yield return base.DelaydStart();
		npcDataObject.Intractable = true;
	}

	public override void Trigger(InputObject input)
	{
		// The cast throws if the input is not an InputPlayer.
		inputPlayer = (InputPlayer)input;

		playing = !playing;
		if(playing)
		{
			input.playerUIManager.cameraLockPos = camPos;
			inputPlayer.currentMachine = game;
			input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ArcadeHelper);
		}
		else
		{
			input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
			inputPlayer.currentMachine = null;
		}
	}
}
