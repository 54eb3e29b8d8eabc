/*
 * Each icon lights while its sibling index is below MovesLeft, so three moves left lights the
 * first three.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattery : MonoBehaviour
{
    public Sprite on;
    public Sprite off;
    public Image image;
    
    void Start()
    {
        
    }

    void Update()
    {
        image.sprite = (transform.GetSiblingIndex() < TimeManager.i.MovesLeft) ? on : off;
    }
}
