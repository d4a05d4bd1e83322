/*
 * Pooled marker widget that holds references to its UI parts. It turns pointer enter and exit
 * events from the event system into plain delegate calls, so the owning IndicateObject can
 * subscribe and unsubscribe its own handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class Indicator : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler {
	public delegate void IndicatorDelegate();
	public RectTransform rectTransform;
	public Button button;
	public Animator anim;
	public Slider hpSlider;
	public Slider shieldSlider;
	public Image shieldColor;
	public Image border;
	public Image selection;
	public Image selectionBorder;

	public Text meldownTimer;

	public IndicatorDelegate OnPointerEnterDelegate;
	public IndicatorDelegate OnPointerExitDelegate;
	public void OnPointerEnter (PointerEventData eventData)
	{
		if(OnPointerEnterDelegate != null){
			OnPointerEnterDelegate.Invoke();
		}
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		if(OnPointerExitDelegate != null){
			OnPointerExitDelegate.Invoke ();
		}
	}
}
