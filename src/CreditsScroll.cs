/*
 * Scrolls a credits panel vertically from startPos to endPos over scrollDuration seconds, then
 * starts over from the top. Reset restarts the scroll.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScroll : MonoBehaviour
{
	public RectTransform content;
	public float startPos;
	public float endPos;
	public int scrollDuration;
  float time;

  // Use this for initialization
  void Start ()
	{
	  time = 0;
		content.anchoredPosition = new Vector2(content.anchoredPosition.x, startPos);
	}

	public void Reset()
	{
	  time = 0;
	}

	// Update is called once per frame
	void Update ()
	{
	  time += Time.deltaTime;

	  // Once time passes the duration it goes back to 0, which makes the scroll loop instead of
	  // stopping at endPos.
	  if (time > scrollDuration)
	    time = 0;

	  float normalizedTime = time / scrollDuration;


	  // For example, startPos 0, endPos 1000 and a 20-second duration give a y of 250 after 5
	  // seconds.
	  float tmpFloat = Mathf.Lerp(startPos, endPos, normalizedTime);

		content.anchoredPosition = new Vector2(content.anchoredPosition.x, tmpFloat);
	}
}
