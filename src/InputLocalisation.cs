/*
 * Localises a Text label in the MENU_INPUT table, using a key built from the label's own text, and
 * keeps the shown text when the lookup result contains '#'.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputLocalisation : TextUILocalistion {
    public override void Start() {
        text = GetComponent<Text>();
        // For example, "Are you sure?" becomes the key "ARE_YOU_SURE".
        keyName = text.text.ToUpper().Replace(" ", "_").Replace(",", string.Empty).Replace(".", string.Empty).Replace("?", string.Empty);
        tabName = "MENU_INPUT";
        originalText = text.text;
        ChangeLanguage();
    }

    public override void ChangeLanguage() {
        if (text == null)
        {
            text = GetComponent<Text>();
        }
        languageCode = Language.CurrentLanguage();
        originalText = text.text;

        if (text.text.Length <= 1 || string.IsNullOrEmpty(tabName)) {
            return;
        }

        text.text = Language.Get(keyName, tabName);

        if (text.text.Contains("#")) {
            text.text = originalText;
        }
    }
}
