/*
 * A replay list entry fills itself from three text fields: a flag ID, a sprite name and a script
 * name. A locked entry shows the placeholder sprite, disables its button and leaves scriptName
 * unset. Pressing passes the item itself through onPress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ReplayItem : MonoBehaviour
{
    [Serializable]
    public class UnityReplayItemPressEvent : UnityEvent<ReplayItem>
    {
    }

    public Image thumbnailImage;
    public Button button;

    public int flagId;
    public string scriptName;

    public UnityReplayItemPressEvent onPress;

    public void Initialize(string[] dataParams, Sprite noFlagSprite)
    {
        // A negative flag ID skips the flag check, so that entry is always shown as unlocked.
        flagId = int.Parse(dataParams[0].Trim());
        if (flagId >= 0 && !FlagManager.Instance.GetGlobalFlag(flagId))
        {
            thumbnailImage.sprite = noFlagSprite;
            button.enabled = false;
        }
        else
        {
            thumbnailImage.sprite = ResourceManager.LoadSprite(dataParams[1].Trim());
            scriptName = dataParams[2].Trim();
        }
    }

    public void OnPress()
    {
        onPress.Invoke(this);
    }
}
