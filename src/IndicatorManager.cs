/*
 * Keeps pooled marker widgets grouped by type and drives one shared name tag. AddToPool hides a
 * returned marker, parks it off screen and stops its animator, and creates the type's group on
 * first use. GetFromPool reactivates the first marker of the group and removes it from the group.
 * SelectThis opens the tag, and Update then makes the tag follow that marker every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
public class IndicatorManager : MonoBehaviour {
	bool exists = false;
	public enum IndicatorType{Crate, Threat,Ship, Container}
	public Indicator shipIndicatorPrefab;
	public Indicator crateIndicatorPrefab;
	public Indicator threatIndicatorPrefab;
	public Indicator containerIndicatorPrefab;

	[System.Serializable]
	public class IndicatorGroup{
		public IndicatorType type;
		public List<Indicator> indicator = new List<Indicator>();

		public IndicatorGroup(IndicatorType type, List<Indicator> indicator){
			this.type = type;
			this.indicator = indicator;
		}
	}
	public List<IndicatorGroup> indicatorPool = new List<IndicatorGroup>();

	Vector3 pos = new Vector3(-100,-100);
	public void AddToPool(IndicatorType type, Indicator indicator){
		indicator.gameObject.SetActive(false);
		// Reset on each call; it records whether any group matched this type.
		exists = false;
		for(int i = 0; i < indicatorPool.Count; i++){
			if(indicatorPool[i].type == type){
				exists = true;
				indicatorPool[i].indicator.Add(indicator);
			}
		}
		indicator.rectTransform.anchoredPosition = pos;
		indicator.anim.enabled = false;
		if(!exists){
			indicatorPool.Add(new IndicatorGroup(type, new List<Indicator>(){indicator}));
		}
	}

	public Indicator GetFromPool(IndicatorType type){
		for(int i = 0; i < indicatorPool.Count; i++){
			if(indicatorPool[i].type == type){
				Indicator r = indicatorPool[i].indicator[0];
				indicatorPool[i].indicator.RemoveAt(0);
				r.gameObject.SetActive(true);
				r.anim.enabled = true;
				return r;
			}
		}
		// Null when no group of this type has been created yet.
		return null;
	}
	public RectTransform indicatorsRoot;


	public Transform tagTransform;
	public Image tagIcon;
	public Text tagText;
	public Animator tagAnimator;
	Transform currentIndicator;

	void Update(){
		if(currentIndicator != null){
			tagTransform.position = currentIndicator.position;
		}
	}
	public void SelectThis(Transform indicator, Sprite icon, string name){
		tagAnimator.SetBool("Open", true);
		currentIndicator = indicator;
		tagIcon.sprite = icon;
		tagText.text = name;
	}

	/// <summary>
	/// Only closes the tag; currentIndicator stays set, so Update keeps moving the tag after it
	/// closes.
	/// </summary>
	public void UnSelect(){
		tagAnimator.SetBool("Open", false);
	}
}
