using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class WorldPopUp : MonoBehaviour
{
    /// <summary>
    /// The first instance registers here; later ones remove their own component in Start.
    /// </summary>
    public static WorldPopUp instance;

    /// <summary>
    /// Pop-ups are clickable, pooled markers that follow a world transform.
    /// </summary>
    public PopUp popUpPrefab;
    public GameObject textBalloonPrefab;
    public RectTransform droneIndicatorPrefab;

    /// <summary>
    /// Callback for a pop-up click; it receives the pop-up's id.
    /// </summary>
    public delegate void NpcButton(int id);

    public List<Sprite> icons = new List<Sprite>();

    private List<PopUp> currentPopUps = new List<PopUp>();
    private List<PopUp> poolPopUps = new List<PopUp>();

    /// <summary>
    /// A text balloon is a plain bookkeeping object, not a component. rect is the on-screen element
    /// and pos is the world transform it follows.
    /// </summary>
    private class TextBalloon
    {
        public Text text;
        public int ID;
        public RectTransform rect;
        public Transform pos;
    }

    private List<TextBalloon> currentTextBalloons = new List<TextBalloon>();
    private List<TextBalloon> poolTextBalloons = new List<TextBalloon>();

    /// <summary>
    /// Scratch field filled by AddPopUp.
    /// </summary>
    PopUp popUp;

    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy(this) removes only this component; its GameObject stays.
            Destroy(this);
        }
    }

    /// <summary>
    /// Reuses the first pooled pop-up or instantiates one under this transform, then anchors it to
    /// pos. Ids may repeat, but RemovePopUP only removes the first match.
    /// </summary>
    public void AddPopUp(int id,Transform pos,int iconId, string text, Sprite icon, NpcButton delegateButton)
    {
        if (poolPopUps.Count == 0)
        {
            popUp = Instantiate(popUpPrefab);
            popUp.rect.SetParent(transform, false);
        }
        else
        {
            popUp = poolPopUps[0];
            poolPopUps.RemoveAt(0);
        }

        // Listeners are cleared first so a reused pop-up does not also fire the callback from its
        // earlier use.
        popUp.button.onClick.RemoveAllListeners();
        // The lambda captures id and delegateButton, so a click calls delegateButton(id).
        popUp.button.onClick.AddListener(() => delegateButton(id));

        popUp.ID = id;
        popUp.rect.gameObject.SetActive(true);

        // An explicit icon wins; a null icon falls back to icons[iconId], so iconId must be a
        // valid index then.
        if(icon == null)
        {
            icon = icons[iconId];
        }

        popUp.FillPopUP(pos, text, icon);
        currentPopUps.Add(popUp);
    }

    /// <summary>
    /// Hides and pools the first active pop-up with this id; an unknown id does nothing.
    /// </summary>
    public void RemovePopUP(int id)
    {
        for (int i = 0; i < currentPopUps.Count; i++)
        {
            if (currentPopUps[i].ID == id)
            {
                PopUp temp = currentPopUps[i];

                currentPopUps.RemoveAt(i);
                poolPopUps.Add(temp);

                temp.rect.gameObject.SetActive(false);

                break;
            }
        }
    }

    public void ClearAllPopUPs()
    {
        // Goes backwards so RemoveAt does not shift entries that have not been visited yet. Text
        // balloons are not affected.
        for (int i = currentPopUps.Count - 1; i >= 0; i--)
        {
            PopUp temp = currentPopUps[i];

            currentPopUps.RemoveAt(i);
            poolPopUps.Add(temp);

            temp.rect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the same pooling as AddPopUp. A new balloon's Text is found once and kept with it.
    /// </summary>
    public void AddTextBalloon(int id, string text, Transform pos)
    {
        TextBalloon newTextBalloon = null;

        if (poolTextBalloons.Count == 0)
        {
            newTextBalloon = new TextBalloon();
            newTextBalloon.rect = Instantiate<GameObject>(textBalloonPrefab).GetComponent<RectTransform>();
            newTextBalloon.text = newTextBalloon.rect.GetComponentInChildren<Text>();

            newTextBalloon.rect.SetParent(transform, false);

        }
        else
        {
            newTextBalloon = poolTextBalloons[0];
            poolTextBalloons.RemoveAt(0);
        }

        newTextBalloon.text.text = text;

        newTextBalloon.ID = id;
        newTextBalloon.rect.gameObject.SetActive(true);
        newTextBalloon.pos = pos;

        currentTextBalloons.Add(newTextBalloon);
    }

    /// <summary>
    /// Hides and pools the first active balloon with this id; an unknown id does nothing.
    /// </summary>
    public void RemoveTextBalloon(int id)
    {
        for (int i = 0; i < currentTextBalloons.Count; i++)
        {
            if (currentTextBalloons[i].ID == id)
            {
                TextBalloon temp = currentTextBalloons[i];

                currentTextBalloons.RemoveAt(i);
                poolTextBalloons.Add(temp);

                temp.rect.gameObject.SetActive(false);

                break;
            }
        }
    }

    /// <summary>
    /// Runs after Update, so anchors have already moved for this frame when items are placed.
    /// </summary>
    void LateUpdate()
    {
        // Balloons whose anchor transform was destroyed are hidden and returned to the pool.
        currentTextBalloons.RemoveAll(item => item == null);
        // Goes backwards so removals do not skip entries. Unity's == null also matches destroyed
        // transforms.
        for (int i = currentTextBalloons.Count - 1; i >= 0; i--)
        {
            if (currentTextBalloons[i].pos == null)
            {
                TextBalloon temp = currentTextBalloons[i];

                currentTextBalloons.RemoveAt(i);
                poolTextBalloons.Add(temp);

                temp.rect.gameObject.SetActive(false);
            }
        }

        Vector2 pos = Vector2.zero;
        for (int i = 0; i < currentPopUps.Count; i++)
        {
            // Pop-ups whose anchor transform was destroyed are hidden and returned to the pool.
            if (currentPopUps[i].pos == null)
            {
                PopUp temp = currentPopUps[i];

                currentPopUps.RemoveAt(i);
                poolPopUps.Add(temp);

                temp.rect.gameObject.SetActive(false);
                // Steps back so the entry shifted into slot i is checked next.
                i--;
                continue;
            }

            // Pop-ups sit 2.5 world units above their anchor, projected through
            // CameraController.cam.
            pos = RectTransformUtility.WorldToScreenPoint(CameraController.cam, currentPopUps[i].pos.position + Vector3.up * 2.5f);
            currentPopUps[i].rect.position = pos;
        }
        

        // Every balloon left here has a live anchor because of the pass above. Balloons sit 3.5
        // units up, above pop-ups.
        for (int i = 0; i < currentTextBalloons.Count; i++)
        {
            pos = RectTransformUtility.WorldToScreenPoint(CameraController.cam, currentTextBalloons[i].pos.position + Vector3.up * 3.5f);
            currentTextBalloons[i].rect.position = pos;
        }
    }
}
