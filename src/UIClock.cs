using UnityEngine;
using UnityEngine.UI;

public class UIClock : MonoBehaviour
{
    public Image image;

    public int health;

    Vector2 originalPos;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // The resting spot is captured once, so later edits to the layout won't move it.
        originalPos = ((RectTransform)transform).anchoredPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // The clock stays up while health is at least its own threshold. Below that it drops 1100
        // units.
        bool healthy = TimeManager.i.health >= health;
        var rt = ((RectTransform)transform);
        Vector2 target = healthy ?  originalPos : originalPos + Vector2.down * 1100;
        // Each frame closes about a deltaTime share of the remaining gap. This gives an eased
        // approach that never lands exactly.
        rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, target, 1f * Time.deltaTime);
    }
}
