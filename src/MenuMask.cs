/*
 * Slides menu screens in and out behind two moving masks. A caller sets the screen index with
 * SelectScreenID, then calls NextScreen or PrevScreen with a list id. These put the incoming and
 * outgoing screens under the two masked items and set the swipe direction. LateUpdate then moves
 * both masks each frame, with a click shield up, until the blend reaches 0 or 1. At that point it
 * returns the outgoing screen to canvasRoot, hides it and makes the incoming screen current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuMask : MonoBehaviour
{



    public List<GameObject> _0_mainScreens;
    public List<GameObject> _1_subSettingsScreens;
    public List<GameObject> _2_subSinglePlayerScreens;

    public List<GameObject> _3_subMultiplayerScreens;
    public List<GameObject> _4_subCreditsScreens;

    public GameObject mask1;

    public GameObject maskedItem1;
    public GameObject mask2;
    public GameObject maskedItem2;

    Vector3 maskedItem1Pos;
    Vector3 maskedItem2Pos;

    public GameObject previousActivatedScreen;

    public GameObject canvasRoot;

    GameObject nextScreen;

    public float mask2OffX;

    Vector3 maskCenterPos;

    public float maskLeftPosX;

    public float maskRightPosX;

    public GameObject menuClickThroughShield;

    public float swipeSpeedMult = 1.5f;

    /// <summary>
    /// Static so other code can poll it; false from the first animated frame until the swipe ends.
    /// </summary>
    public static bool transitionComplete;

    /// <summary>
    /// +1 forward, -1 back, 0 before any swipe; LateUpdate animates only while this differs from
    /// prevScreenDir.
    /// </summary>
    private int ScreenDir = 0;

    private int prevScreenDir = 0;

    /// <summary>
    /// Blend value: 0 puts the masks at maskRightPosX, 1 at maskLeftPosX.
    /// </summary>
    private float lerpTime = 0f;

    private int scrnId = 0;

    // Start is called before the first frame update

    void Start()
    {
        // Stored once so LateUpdate can pin the masked items here; the mask's start position is
        // the centre that the left and right offsets are added to.
        maskedItem1Pos = maskedItem1.transform.position;
        maskedItem2Pos = maskedItem2.transform.position;

        maskCenterPos = mask1.transform.position;
    }

    /// <summary>
    /// Any list id outside 0 to 4 leaves nextScreen null; nextScreen is also what LateUpdate makes
    /// current when the swipe ends.
    /// </summary>
    GameObject SelectedScreen(int screenList)
    {
        nextScreen = null;
        switch (screenList)
        {
            case 0:
                nextScreen = _0_mainScreens[scrnId];
                break;

            case 1:
                nextScreen = _1_subSettingsScreens[scrnId];
                break;

            case 2:
                nextScreen = _2_subSinglePlayerScreens[scrnId];
                break;

            case 3:
                nextScreen = _3_subMultiplayerScreens[scrnId];
                break;

            case 4:
                nextScreen = _4_subCreditsScreens[scrnId];
                break;
        }


        
        return nextScreen;
    }

    public void SelectScreenID(int screenId)
    {
        scrnId = screenId;
        Debug.Log("SelectedScreenId screenId = " + screenId);
    }

    public void NextScreen(int screenTypeId)
    {
        Debug.Log("NextScreen screenTypeId = " + screenTypeId);
        SelectedScreen(screenTypeId).transform.SetParent(maskedItem2.transform);
        SelectedScreen(screenTypeId).SetActive(true);

        previousActivatedScreen.transform.SetParent(maskedItem1.transform);
        previousActivatedScreen.SetActive(true);

        // A repeated forward swipe restarts the blend at 0 and clears prevScreenDir so LateUpdate
        // sees a change. After a backward swipe, the blend runs up from where it stands.
        if (ScreenDir == 1)
        {
            lerpTime = 0f;
            prevScreenDir = 0;
        }
        ScreenDir = +1;

    }

    public void PrevScreen(int screenTypeId)
    {
        Debug.Log("PrevScreen screenTypeId = " + screenTypeId);
        SelectedScreen(screenTypeId).transform.SetParent(maskedItem1.transform);
        SelectedScreen(screenTypeId).SetActive(true);

        previousActivatedScreen.transform.SetParent(maskedItem2.transform);
        previousActivatedScreen.SetActive(true);

        // Mirror case: a repeated backward swipe restarts at 1.
        if (ScreenDir == -1)
        {
            lerpTime = 1f;
            prevScreenDir = 0;
        }
        ScreenDir = -1;
        
    }

    private void LateUpdate()
    {
        
        if (ScreenDir != prevScreenDir)
        {
        
            transitionComplete = false;
            menuClickThroughShield.SetActive(true);
            // With swipeSpeedMult 1.5 a full swipe takes about 0.67 s. Clamp01 returns exactly 0
            // or 1 at the ends, which the equality test below relies on.
            lerpTime += (Time.deltaTime * ScreenDir) * swipeSpeedMult;
            lerpTime = Mathf.Clamp01(lerpTime);

            // Example: right 800, left -800, blend 0.25 gives 800 - 1600 × 0.25 = 400 from the
            // centre; mask2 trails by mask2OffX.
            var mposx = maskCenterPos.x + Mathf.Lerp(maskRightPosX,maskLeftPosX, lerpTime);

            var mposy = maskCenterPos.y;
            var mposz = maskCenterPos.z;

            var m1x = new Vector3(mposx, mposy,mposz);
            var m2x = new Vector3(mposx + mask2OffX, mposy, mposz);
            mask1.transform.position = m1x;
            mask2.transform.position = m2x;


            if (lerpTime == 1 || lerpTime == 0)
            {
                maskedItem1.transform.position = maskedItem1Pos;
                maskedItem2.transform.position = maskedItem2Pos;
                prevScreenDir = ScreenDir;

                previousActivatedScreen.transform.SetParent(canvasRoot.transform);
                previousActivatedScreen.SetActive(false);

                previousActivatedScreen = nextScreen;

                menuClickThroughShield.SetActive(false);

                transitionComplete = true;
            }

        }

        // Done every frame, animating or not, so the masked items stay at their Start positions
        // while the masks move.
        maskedItem1.transform.position = maskedItem1Pos;
        maskedItem2.transform.position = maskedItem2Pos;

    }

    

}
