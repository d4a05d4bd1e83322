/*
 * Keeps a pooled on-screen indicator in step with one non-player ship each frame. It takes an
 * indicator from the indicator manager while the ship's projected centre is on screen, then sizes
 * and places it over the ship's screen-space bounding box. It tints and fills that indicator from
 * the ship's faction standing, hull, shield and meltdown state, and calls Clear once the centre
 * leaves the screen. Clicking the indicator sends the ship's persistent ID to the ship UI as the
 * new target.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class IndicatorShip : IndicateObject
{
	/// <summary>
	/// Ship this indicator tracks; LateUpdate dereferences it without a null check, so it must be
	/// assigned before the first frame.
	/// </summary>
	public Ship ship;

	public IndicatorShip()
	{
	}

	public override void OnButtonClick()
	{
		// Only records the request in newTargetID; the selection highlight in LateUpdate follows
		// selectedTargetID instead.
		PlayerData.player.playerUIManager.shipUI.newTargetID = this.ship.persistentID;
	}

	public override void OnPointerEnter()
	{
	}

	public override void OnPointerExit()
	{
	}

	public override void LateUpdate()
	{
		// The && binds tighter than ||, so player ships and factionless ships are skipped only
		// when shipHealth exists; a ship with no shipHealth passes this guard.
		if (PlayerData.player == null || CameraController.cam == null || this.ship.shipHealth != null && (this.ship.shipHealth.isPlayerShip || this.ship.faction == null) || ShipBuilder.inBuilder)
		{
			return;
		}
		if (this.currentIndicator != null && this.ship.faction != null)
		{
			this.currentIndicator.selection.enabled = this.ship.persistentID == PlayerData.player.playerUIManager.shipUI.selectedTargetID;
			this.currentIndicator.selectionBorder.enabled = this.ship.persistentID == PlayerData.player.playerUIManager.shipUI.selectedTargetID;
			switch (this.ship.faction.GetFactionStatusCompared(PlayerData.faction, this.ship))
			{
				case Faction.Status.Friendly:
				{
					this.currentIndicator.border.color = GameData.uiColor.allied;
					this.currentIndicator.selection.color = GameData.uiColor.allied;
					break;
				}
				case Faction.Status.Hostile:
				{
					this.currentIndicator.border.color = GameData.uiColor.enemy;
					this.currentIndicator.selection.color = GameData.uiColor.enemy;
					break;
				}
				case Faction.Status.Neutral:
				{
					this.currentIndicator.border.color = GameData.uiColor.neutral;
					this.currentIndicator.selection.color = GameData.uiColor.neutral;
					break;
				}
			}
			this.currentIndicator.meldownTimer.enabled = this.ship.Wracked;
			if (this.ship.Wracked)
			{
				// meltDownTimer is read as seconds, and Minutes and Seconds drop whole hours, so
				// both 125 and 3725 display as "02m:05s".
				TimeSpan timeSpan = TimeSpan.FromSeconds((double)this.ship.meltDownTimer);
				this.currentIndicator.meldownTimer.text = string.Concat(Language.Get("MELTDOWN_IN", "MENU"), ": ", string.Format("{0:D2}m:{1:D2}s", timeSpan.Minutes, timeSpan.Seconds));
			}
			this.currentIndicator.hpSlider.maxValue = this.ship.shipHealth.maxHP;
			this.currentIndicator.hpSlider.value = this.ship.shipHealth.hp;
			// The shield bar is hidden when the shield has no capacity; otherwise an inactive
			// shield gets the recharge colour.
			if (this.ship.shield.maxHP > 0f)
			{
				this.currentIndicator.shieldSlider.gameObject.SetActive(true);
				this.currentIndicator.shieldSlider.maxValue = this.ship.shield.maxHP;
				this.currentIndicator.shieldSlider.value = this.ship.shield.hp;
				if (!this.ship.shield.isActive)
				{
					this.currentIndicator.shieldColor.color = GameData.uiColor.shieldRecharge;
				}
				else
				{
					this.currentIndicator.shieldColor.color = GameData.uiColor.shieldNormal;
				}
			}
			else
			{
				this.currentIndicator.shieldSlider.gameObject.SetActive(false);
			}
		}
		if (PlayerData.player == null || CameraController.cam == null || this.ship.shipHealth != null && this.ship.shipHealth.isPlayerShip)
		{
			return;
		}
		Vector3 forward = base.transform.forward;
		Vector3 right = base.transform.right;
		Vector3 shipPos = base.transform.position;
		// Each corner lies half of shipSizeZ tiles along forward and half of shipSizeX tiles along
		// right from the pivot, and dividing by the canvas scale factor gives canvas units; with
		// shipSizeX 4, shipSizeZ 6 and a tileSize of 2, the corners sit 6 units ahead or behind
		// and 4 to either side.
		Vector2 frontLeft = CameraController.cam.WorldToScreenPoint(shipPos + forward * ((this.ship.shipSizeZ * GlobalGrid.tileSize) * 0.5f) + -right * ((this.ship.shipSizeX * GlobalGrid.tileSize) * 0.5f)) / PlayerUIManager.playerUIManager.scale.scaleFactor;
		Vector2 backRight = CameraController.cam.WorldToScreenPoint(shipPos + -forward * ((this.ship.shipSizeZ * GlobalGrid.tileSize) * 0.5f) + right * ((this.ship.shipSizeX * GlobalGrid.tileSize) * 0.5f)) / PlayerUIManager.playerUIManager.scale.scaleFactor;
		Vector2 frontRight = CameraController.cam.WorldToScreenPoint(shipPos + forward * ((this.ship.shipSizeZ * GlobalGrid.tileSize) * 0.5f) + right * ((this.ship.shipSizeX * GlobalGrid.tileSize) * 0.5f)) / PlayerUIManager.playerUIManager.scale.scaleFactor;
		Vector2 backLeft = CameraController.cam.WorldToScreenPoint(shipPos + -forward * ((this.ship.shipSizeZ * GlobalGrid.tileSize) * 0.5f) + -right * ((this.ship.shipSizeX * GlobalGrid.tileSize) * 0.5f)) / PlayerUIManager.playerUIManager.scale.scaleFactor;
		Vector2 centre = (frontLeft + backRight + frontRight + backLeft) / 4f;
		// Only the averaged centre decides visibility, so a large ship whose corners reach the
		// screen still loses its indicator while its centre is off screen.
		if (centre.x <= 0f || centre.x >= Screen.width || centre.y <= 0f || centre.y >= Screen.height)
		{
			if (this.currentIndicator != null)
			{
				this.Clear();
				return;
			}
		}
		else if (this.currentIndicator != null)
		{
			// The axis-aligned box around the projected corners becomes the indicator's size, so
			// it grows and shrinks with rotation and distance.
			float maxX = Mathf.Max(Mathf.Max(Mathf.Max(frontLeft.x, backRight.x), frontRight.x), backLeft.x);
			float minX = Mathf.Min(Mathf.Min(Mathf.Min(frontLeft.x, backRight.x), frontRight.x), backLeft.x);
			float maxY = Mathf.Max(Mathf.Max(Mathf.Max(frontLeft.y, backRight.y), frontRight.y), backLeft.y);
			float minY = Mathf.Min(Mathf.Min(Mathf.Min(frontLeft.y, backRight.y), frontRight.y), backLeft.y);
			Vector2 boxSize = Vector2.zero;
			boxSize.x = Mathf.Abs(maxX - minX);
			boxSize.y = Mathf.Abs(maxY - minY);
			this.currentIndicator.rectTransform.sizeDelta = boxSize;
			this.currentIndicator.rectTransform.anchoredPosition = centre;
		}
		else
		{
			// A fresh indicator is only wired up this frame; the early return leaves sizing,
			// placement and colouring to the next LateUpdate.
			this.currentIndicator = PlayerData.player.playerUIManager.indicatorManager.GetFromPool(this.type);
			this.currentIndicator.OnPointerEnterDelegate += new Indicator.IndicatorDelegate(this.OnPointerEnter);
			this.currentIndicator.OnPointerExitDelegate += new Indicator.IndicatorDelegate(this.OnPointerExit);
			this.currentIndicator.button.onClick.AddListener(() => this.OnButtonClick());
			return;
		}
	}
}
