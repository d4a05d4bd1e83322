/*
 * Fades and slides a notification panel in or out, driven by the activated flag. startNotification
 * caches the colours and hides the panel. updateNotification must then be called every frame.
 * timedNotification can run as a coroutine to switch it off after timer seconds and destroy it
 * once faded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Notification : MonoBehaviour 
{
    public float timer;
    public RectTransform rectTransform;
    public Image icon;
    public Image backGround;
    public Text text;
    bool started = false;

    bool hasActivated = false;
    public bool activated;

    float a = 0f;
    float targetA = 0f;

    public Color iconColor;
    public Color backGroundColor;
    public Color textColor;

    public void startNotification()
    {
        iconColor = icon.color;
        textColor = text.color;
        backGroundColor = backGround.color;

        rectTransform.gameObject.SetActive(false);
        started = true;
    }

    public void updateNotification()
    {
        if (rectTransform != null && started == true)
        {
            // Eases the panel toward its zero local position; setNotificationActive starts it at y
            // = -500, so it rises into place.
            rectTransform.localPosition = Vector2.Lerp(rectTransform.localPosition, Vector2.zero, 5 * Time.deltaTime);
            if (activated)
            {
                if (!hasActivated)
                    setNotificationActive();
            }
            else
            {
                if (hasActivated)
                    setNotificationInactive();
            }
               
            // The cached colours are applied before their alpha is updated, so the shown alpha
            // trails a by one frame. Without a sprite, the icon stays fully transparent.
            icon.color = iconColor;
            text.color = textColor;
            backGround.color = backGroundColor;

            textColor.a = a;
            if (icon.sprite != null)
                iconColor.a = a;
            else
                iconColor.a = 0f;
            backGroundColor.a = a;
            // targetA is +1 or -1, so a full fade in or out takes one second.
            a += (targetA * Time.deltaTime);
            a = Mathf.Clamp(a,0f,1f);

            if (a <= 0f)
                rectTransform.gameObject.SetActive(false);

        }
    }

    void setNotificationActive()
    {
        rectTransform.gameObject.SetActive(true);
        targetA = 1f;
        rectTransform.localPosition = new Vector2(0,-500);
        hasActivated = true;
    }
    void setNotificationInactive()
    {
        targetA = -1f;
        hasActivated = false;
    }

    public IEnumerator timedNotification()
    {
        
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        activated = false;
        // Waits for the fade-out, which only advances while updateNotification keeps being called.
        yield return new WaitUntil(() => a <= 0f);
        Destroy(this.rectTransform.gameObject);

       
    }


}
