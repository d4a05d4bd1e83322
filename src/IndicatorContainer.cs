using UnityEngine;

public class IndicatorContainer : IndicateObject {
	public Health hp;
	// Update is called once per frame
	public void Update () {
		if(currentIndicator != null){
			currentIndicator.hpSlider.maxValue = hp.maxHP;
			currentIndicator.hpSlider.value = hp.hp;
		}
	}
}
