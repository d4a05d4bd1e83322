/*
 * Sizes a scroll view to its content. The content height, capped at maxHeight, plus the top and
 * bottom padding gives the height, which never goes below minHeight. It runs every LateUpdate, in
 * the editor as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LayoutScrollViewElement : MonoBehaviour
{
	public RectTransform contentRect;
	public float maxHeight;
	public float minHeight;
	public RectTransform rectTransform;
	public float paddingTop;
	public float paddingBot;

	/// <summary>
	/// For example, content 500 tall with maxHeight 300 and paddings of 10 and 10 gives 320; with
	/// minHeight 400 the result is 400.
	/// </summary>
	float preferredHeight { get { return contentRect.sizeDelta.y > maxHeight ? maxHeight : contentRect.sizeDelta.y; } }
	public void LateUpdate()
	{
		if (preferredHeight + paddingBot + paddingTop < minHeight)
			rectTransform.SetHeight(minHeight);
		else
			rectTransform.SetHeight(preferredHeight + paddingBot + paddingTop);
	}
}
