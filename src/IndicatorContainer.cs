using UnityEngine;

public class IndicatorContainer : IndicateObject {
	public Health hp;
	// Update is called once per frame
	public void Update () {
		if(currentIndicator != null){
			currentIndicator.hpSlider.value = hp.hp;
			currentIndicator.hpSlider.maxValue = hp.maxHP;
		}
	}
}
