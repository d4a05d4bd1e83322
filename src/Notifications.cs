/*
 * Manages a singleton list of on-screen notifications parented under this object. Timed
 * notifications are created active and given a countdown coroutine. Four named status
 * notifications are created inactive in OnEnable, then switched on and off each frame from the
 * player's ship mode, docking state and fire status. Lookups go by name, quest and plain
 * notifications are told apart by exact type, and destroyed entries are pruned during lookups and
 * updates. The named status entries must exist before the per-frame switching runs, because a
 * missing name falls back to index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Notifications : MonoBehaviour
{
	public PlayerUIManager uiManager;
	/// <summary>
	/// Its docked flag drives the docking notifications, and dynamic updates run only while it and
	/// the UI manager's input player are both set.
	/// </summary>
	public static Ship ship;
	public static Notifications instance;
	public List<Sprite> shipModeIcons;
	/// <summary>
	/// Holds plain and quest notifications together; indices from GetNotificationIndex point into
	/// this list.
	/// </summary>
	public List<Notification> notificationList = new List<Notification>();
	private List<Notification> activeNotifications = new List<Notification>();
	public Notification notificationPrefab;
	public QuestNotification notificationQuestPrefab;

	public Notifications()
	{
	}

	private void OnEnable()
	{
		// Only the first instance to be enabled rebuilds the list; later enables, including
		// re-enabling the same object, leave it untouched.
		if (Notifications.instance == null)
		{
			Notifications.instance = this;
			for (int i = 0; i < this.notificationList.Count; i++)
			{
				// Destroys the parent of each listed notification's rect transform, discarding
				// entries left over before the rebuild.
				UnityEngine.Object.Destroy(this.notificationList[i].rectTransform.transform.parent.gameObject);
			}
			this.notificationList.Clear();
			this.activeNotifications.Clear();
			// A time of 0 creates these inactive with no countdown; shipModeIcons needs at least
			// four entries since index 3 is used.
			this.CreateNewNotification("combatmode", this.shipModeIcons[0], "Combat mode active!", (float)0);
			this.CreateNewNotification("firealert", this.shipModeIcons[2], "Your ship is on fire!", (float)0);
			this.CreateNewNotification("docked", this.shipModeIcons[3], "Ship aligned, extending ramp...", (float)0);
			this.CreateNewNotification("dockingmode", this.shipModeIcons[3], "Please approach a docking port.", (float)0);
		}
	}

	public void CreateNewNotification(string name, Sprite icon, string text, float time)
	{
		// An existing plain notification with this name is updated in place, with no event and no
		// new coroutine; its timer changes only for a positive time.
		Notification rectTransform = this.getNotification(name);
		if (rectTransform != null)
		{
			rectTransform.name = name;
			rectTransform.icon.sprite = icon;
			rectTransform.text.text = text;
			if (time > 0f)
			{
				rectTransform.timer = time;
			}
		}
		else
		{
			GameEvents.InvokeGameEvent(GameEvents.EventType.OnNotification);
			Notification notification = UnityEngine.Object.Instantiate<Notification>(this.notificationPrefab, base.transform);
			notification.startNotification();
			notification.text.text = text;
			if (icon != null)
			{
				notification.icon.sprite = icon;
			}
			notification.name = name;
			this.notificationList.Add(notification);
			if (time <= 0f)
			{
				// A non-positive time makes a persistent notification that stays hidden until
				// something activates it by name.
				this.setNotificationInactive(this.GetNotificationIndex(notification.name));
			}
			else
			{
				notification.timer = time;
				base.StartCoroutine(notification.timedNotification());
				this.setNotificationActive(this.GetNotificationIndex(notification.name));
			}
		}
	}

	/// <summary>
	/// Same flow as the plain overload, but it matches only QuestNotification entries and rebinds
	/// the quest on an existing one.
	/// </summary>
	public void CreateNewNotification(string name, Sprite icon, string text, float time, EventTreeSystem.Quest quest)
	{
		QuestNotification notification = this.GetQuestNotification(name);
		if (notification != null)
		{
			notification.SetQuestListner(quest);
			notification.name = name;
			notification.icon.sprite = icon;
			notification.text.text = text;
			if (time > 0f)
			{
				notification.timer = time;
			}
		}
		else
		{
			GameEvents.InvokeGameEvent(GameEvents.EventType.OnNotification);
			QuestNotification questNotification = UnityEngine.Object.Instantiate<QuestNotification>(this.notificationQuestPrefab, base.transform);
			questNotification.startNotification(quest);
			questNotification.text.text = text;
			if (icon != null)
			{
				questNotification.icon.sprite = icon;
			}
			questNotification.name = name;
			this.notificationList.Add(questNotification);
			if (time <= 0f)
			{
				this.setNotificationInactive(this.GetNotificationIndex(questNotification.name));
			}
			else
			{
				questNotification.timer = time;
				base.StartCoroutine(questNotification.timedNotification());
				this.setNotificationActive(this.GetNotificationIndex(questNotification.name));
			}
		}
	}

	public Notification getNotification(string name)
	{
		// Destroyed objects compare equal to null under Unity's overloaded equality, so they are
		// removed before searching.
		this.notificationList.RemoveAll((Notification item) => item == null);
		for (int i = 0; i < this.notificationList.Count; i++)
		{
			// The exact type test keeps a plain lookup from returning a quest notification that
			// shares the name.
			if (this.notificationList[i].name == name && this.notificationList[i].GetType() != typeof(QuestNotification))
			{
				return this.notificationList[i];
			}
		}
		return null;
	}

	public QuestNotification GetQuestNotification(string name)
	{
		this.notificationList.RemoveAll((Notification item) => item == null);
		for (int i = 0; i < this.notificationList.Count; i++)
		{
			if (this.notificationList[i].name == name && this.notificationList[i].GetType() == typeof(QuestNotification))
			{
				return (QuestNotification)this.notificationList[i];
			}
		}
		return null;
	}

	public int GetNotificationIndex(string name)
	{
		for (int i = 0; i < this.notificationList.Count; i++)
		{
			if (this.notificationList[i].name == name)
			{
				return i;
			}
		}
		Debug.LogError("There is no notification going by that name! Wrong name? Typo? Used descriptive name instead of local name?");
		// A missing name logs an error and yields 0, so callers then act on the first entry
		// instead of failing.
		return 0;
	}

	private void LateUpdate()
	{
		if (this.uiManager.inputplayer != null && Notifications.ship != null)
		{
			this.updateNotificationsDynamic();
		}
		for (int i = 0; i < this.notificationList.Count; i++)
		{
			if (this.notificationList[i].rectTransform != null)
			{
				this.notificationList[i].updateNotification();
			}
			else
			{
				// Entries whose rect transform has gone are dropped here rather than updated.
				this.notificationList.RemoveAt(i);
			}
		}
	}

	public void setNotificationActive(int index)
	{
		base.StopCoroutine("setNotificationInactive");
		this.notificationList[index].activated = true;
		// SetSiblingIndex clamps an index past the end to the last position, so the activated
		// notification's parent moves after its siblings.
		this.notificationList[index].rectTransform.transform.parent.SetSiblingIndex(base.transform.childCount);
	}

	public void setNotificationInactive(int index)
	{
		base.StopCoroutine("setNotificationActive");
		this.notificationList[index].activated = false;
	}

	private void updateNotificationsDynamic()
	{
		if (this.uiManager.inputplayer.ship != null)
		{
			if (this.uiManager.inputplayer.currentMode == InputObject.ShipMode.Combat && !this.notificationList[this.GetNotificationIndex("combatmode")].activated)
			{
				this.setNotificationActive(this.GetNotificationIndex("combatmode"));
			}
			else if (this.uiManager.inputplayer.currentMode != InputObject.ShipMode.Combat && this.notificationList[this.GetNotificationIndex("combatmode")].activated)
			{
				this.setNotificationInactive(this.GetNotificationIndex("combatmode"));
			}
			// docked shows once the ship is docked in docking mode and hides only when the mode
			// has left docking and the ship is undocked, so it persists while either still holds.
			if (this.uiManager.inputplayer.currentMode == InputObject.ShipMode.Docking && Notifications.ship.docked && !this.notificationList[this.GetNotificationIndex("docked")].activated)
			{
				this.setNotificationActive(this.GetNotificationIndex("docked"));
			}
			else if (this.uiManager.inputplayer.currentMode != InputObject.ShipMode.Docking && !Notifications.ship.docked && this.notificationList[this.GetNotificationIndex("docked")].activated)
			{
				this.setNotificationInactive(this.GetNotificationIndex("docked"));
			}
			if (this.uiManager.inputplayer.currentMode == InputObject.ShipMode.Docking && !this.notificationList[this.GetNotificationIndex("dockingmode")].activated && !Notifications.ship.docked)
			{
				this.setNotificationActive(this.GetNotificationIndex("dockingmode"));
			}
			else if (this.notificationList[this.GetNotificationIndex("dockingmode")].activated && this.uiManager.inputplayer.currentMode != InputObject.ShipMode.Docking || this.uiManager.inputplayer.currentMode == InputObject.ShipMode.Docking && this.notificationList[this.GetNotificationIndex("dockingmode")].activated && Notifications.ship.docked)
			{
				this.setNotificationInactive(this.GetNotificationIndex("dockingmode"));
			}
		}
		else
		{
			// Without a piloted ship all three mode notifications are hidden.
			if (this.notificationList[this.GetNotificationIndex("combatmode")].activated)
			{
				this.setNotificationInactive(this.GetNotificationIndex("combatmode"));
			}
			if (this.notificationList[this.GetNotificationIndex("docked")].activated)
			{
				this.setNotificationInactive(this.GetNotificationIndex("docked"));
			}
			if (this.notificationList[this.GetNotificationIndex("dockingmode")].activated)
			{
				this.setNotificationInactive(this.GetNotificationIndex("dockingmode"));
			}
		}
		// The fire alert follows the owned ship whether or not a ship is piloted; the return after
		// activating only skips the off check, which cannot apply then.
		if (this.uiManager.inputplayer.ownedShip.anyRoomOnFire() && !this.notificationList[this.GetNotificationIndex("firealert")].activated)
		{
			this.setNotificationActive(this.GetNotificationIndex("firealert"));
			return;
		}
		if (!this.uiManager.inputplayer.ownedShip.anyRoomOnFire() && this.notificationList[this.GetNotificationIndex("firealert")].activated)
		{
			this.setNotificationInactive(this.GetNotificationIndex("firealert"));
		}
	}
}
