/*
 * Base class for world objects that show a pooled UI marker while on screen. Each LateUpdate
 * projects the object's position to screen space and divides it by the canvas scale factor. On the
 * first frame it lies inside the screen, a marker is taken from the pool and hooked up; later
 * frames move it. Leaving the screen or being disabled returns the marker through Clear.
 */
using UnityEngine;

public class IndicateObject : MonoBehaviour {
	public Indicator currentIndicator;
	PlayerShipUI playerShipUI;
	Animator indicatorAnimator;
	public IndicatorManager.IndicatorType type;
	protected Vector2 rectPos;

	public virtual void Start () {
		
	}
	public virtual void OnPointerEnter(){
		
	}
	public virtual void OnPointerExit(){
		
	}
	public virtual void OnButtonClick(){
		
	}
	public virtual void OnDisable(){
		if(Application.isPlaying){
			try{
				Clear();
			}catch{
			}
		}
	}

	public virtual void InitIndicator(){
		currentIndicator = PlayerData.player.playerUIManager.indicatorManager.GetFromPool(type);
		currentIndicator.OnPointerEnterDelegate += OnPointerEnter;
		currentIndicator.OnPointerExitDelegate += OnPointerExit;
		// Clear removes all click listeners, so this lambda does not carry over when the marker is
		// reused.
		currentIndicator.button.onClick.AddListener(() =>{OnButtonClick();});
	}

	public virtual void LateUpdate(){
		if(CameraController.cam == null)return;
		rectPos = (Vector2)CameraController.cam.WorldToScreenPoint(transform.position) / PlayerUIManager.playerUIManager.scale.scaleFactor;
		if(rectPos.x > 0 && rectPos.x < Screen.width && rectPos.y > 0 && rectPos.y < Screen.height){
			if(currentIndicator == null){
				InitIndicator();
			}else{
				currentIndicator.rectTransform.anchoredPosition = rectPos;
			}
		}else{
			if(currentIndicator != null){
				Clear();
			}
		}
	}
	public void Clear(){
		if(currentIndicator == null){
			return;
		}
		PlayerData.player.playerUIManager.indicatorManager.AddToPool(type, currentIndicator);
		currentIndicator.OnPointerEnterDelegate -= OnPointerEnter;
		currentIndicator.OnPointerExitDelegate -= OnPointerExit;
		currentIndicator.button.onClick.RemoveAllListeners();
		currentIndicator = null;
	}
}
