/*
 * When enabled, waits one frame, reads the number shown in WinLabel and sets TargetTarget's sprite
 * to the one for that number's band; unparsable or non-positive text leaves the sprite unchanged.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SectionImageSetter : MonoBehaviour
{
    public Sprite[] targets;

    public Image TargetTarget;
    public Text WinLabel;
    void Start()
    {
     
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator ResetSprite()
    {
        // Skips one frame before reading the label.
        yield return null; 
    
		string sLevel = WinLabel.text;
        int iLevel = 0;

        // On failure TryParse leaves iLevel at 0, so the branch below is skipped.
        int.TryParse(sLevel, out iLevel);
        
        if (iLevel > 0)
        {
            // Bands are 1–20, 21–40, 41–60, 61–80 and above 80. targets needs five sprites.
            if (iLevel <= 20)
            {
                TargetTarget.sprite = targets[0];
            }
            else if (iLevel <=40)
            {
                TargetTarget.sprite = targets[1];
            }
            else if (iLevel <= 60)
            {
                // For example, "45" is above 40 and at most 60, so it picks targets[2].
                TargetTarget.sprite = targets[2];
            }
            else if (iLevel <= 80)
            {
                TargetTarget.sprite = targets[3];
            }
            else
            {
                TargetTarget.sprite = targets[4];
            }

        }
    }

    void OnEnable()
    {
        // Runs on every enable, so the sprite is refreshed each time the object becomes active.
        StartCoroutine(ResetSprite());
    }
}
