/*
 * Shows a hover tooltip after the pointer has rested on the object for half a second, once per
 * entry. When useDefaultLocalisation is set, the text is loaded by key and tab. It is refreshed
 * through the language-change event while the object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [TextAreaAttribute]
    [HeaderAttribute("Enter the description for the tooltip")]
    public string DescriptionToShow;
    public bool useDefaultLocalisation;
    public string keyName;
    public string tabName;
    protected bool overObject;
    protected float time = 0;
    /// <summary>
    /// Starts as Invalid, so the first OnEnable reloads the text unless the current language
    /// compares equal to that value.
    /// </summary>
    LanguageCode languageCode = LanguageCode.Invalid;

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (enabled && string.IsNullOrEmpty(DescriptionToShow) == false)
        {
            time = 0f;
            overObject = true;
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        ToolTipController.instance.DisableToolTip();
        overObject = false;
    }

    public virtual void OnDisable()
    {
        ToolTipController.instance.DisableToolTip();
        overObject = false;
        if (useDefaultLocalisation)
        {
            TextUILocalistion.changeLangauge -= ChangeLanguage;
        }
    }

    void Start()
    {
        if (useDefaultLocalisation)
        {
            ChangeLanguage();
        }
    }

    public virtual void Update()
    {
        if (overObject)
        {
            time += Time.deltaTime;
            // Only the first frame past 0.5 s shows the tooltip; clearing overObject stops further
            // calls until the pointer re-enters.
            if (time > 0.5f)
            {
                ToolTipController.instance.ShowToolTip(DescriptionToShow);
                overObject = false;
                time = 0;
            }
        }
      
    }

    /// <summary>
    /// Catches language changes made while disabled, then subscribes; OnDisable removes the handler
    /// again.
    /// </summary>
    void OnEnable()
    {
        if (useDefaultLocalisation)
        {
            if (languageCode != Language.CurrentLanguage())
            {
                ChangeLanguage();
            }
            TextUILocalistion.changeLangauge += ChangeLanguage;
        }
        
    }

    public void ChangeLanguage()
    {
        if (useDefaultLocalisation)
        {
            DescriptionToShow = Language.Get(keyName, tabName);
        }
        languageCode = Language.CurrentLanguage();
    }


}
