/*
 * Replaces a Text label with the entry for keyName in tabName. Every enabled instance subscribes
 * its ChangeLanguage to the static changeLangauge delegate, so invoking that delegate relocalises
 * all of them. OnEnable also refreshes a label whose language changed while it was disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextUILocalistion : MonoBehaviour
{
    public string keyName;
    public string tabName;

    public string originalText;

    protected Text text;

    public delegate void ChangeLanguageDelegate();
    public static ChangeLanguageDelegate changeLangauge;

    protected LanguageCode languageCode = LanguageCode.DEFAULT;

    public virtual void Start()
    {
        text = GetComponent<Text>();
        originalText = text.text;
        ChangeLanguage();
    }

    public virtual void OnEnable()
    {
        if(languageCode != Language.CurrentLanguage())
        {
            ChangeLanguage();
        }

        changeLangauge += ChangeLanguage;
    }

    public virtual void OnDisable()
    {
        changeLangauge -= ChangeLanguage;
    }

    public virtual void ChangeLanguage()
    {
        // OnEnable runs before Start, so text may not have been fetched yet.
        if(text == null)
        {
            text = GetComponent<Text>();
        }

        text.text = Language.Get(keyName, tabName);
        languageCode = Language.CurrentLanguage();
    }
}
