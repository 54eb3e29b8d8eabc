/*
 * Types a message into a panel that slides up from below its rest position, then holds it and
 * slides back down. Show stores the text, stops any running sequence, snaps the panel to the
 * hidden position and starts Show_IE. Show_IE raises the panel, reveals one character at a time
 * with a click and punctuation pauses, waits, then lowers it. Awake must run before Show, since it
 * records both heights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Text : MonoBehaviour
{
    public static Text I;

    public float moveSpeed = 150;
    public float waitBeforeGoingOut = 1;
    public float textDelay = 0.02f;

    public AudioSource typingAudio;
    
    public RectTransform rectTransform;
    public TextMeshProUGUI textMeshPro;
    public TextMeshProUGUI textMeshProSkip;

    string text;

    bool running;

    public float inY, outY;

    void Awake()
    {
        I = this;
        inY = rectTransform.anchoredPosition.y;
        // The hidden height is one panel height below the rest height, so with inY 40 and a height
        // of 200, outY is -160.
        outY = inY - rectTransform.sizeDelta.y;

        typingAudio.Stop();
        textMeshProSkip.enabled = false;
    }

    void ResetValues()
    {
        textMeshPro.text = "";
        rectTransform.anchoredPosition = new Vector3(0, outY, 0);
    }
    
    void Update()
    {
    }

    public void Show(string text)
    {
        this.text = text;
        running = true;

        // Stopping first makes a repeated Show restart from the hidden position rather than run
        // two sequences on one panel.
        StopAllCoroutines();
        ResetValues();
        StartCoroutine("Show_IE");
    }
    
    IEnumerator Show_IE()
    {
        // Move up
        while (rectTransform.anchoredPosition.y < inY)
        {
            rectTransform.anchoredPosition += new Vector2(0, Time.deltaTime * moveSpeed);
            yield return new WaitForEndOfFrame();
        }
        rectTransform.anchoredPosition = new Vector3(0, inY, 0);

        // Text
        for(int i = 0; i < text.Length; i++)
        {
            textMeshPro.text = text.Substring(0, i + 1);

            // Pauses
            float pause = 0;
            if(text[i] == '.')
                pause = 1;
            if(text[i] == ',')
                pause = 0.5f;
            if(text[i] == ' ')
                pause = 0.02f;

            // Sound
            if(typingAudio.isPlaying)
                typingAudio.Stop();
            typingAudio.Play();

            // Delay
            yield return new WaitForSeconds(textDelay + UnityEngine.Random.Range(0f, 0.015f) + pause);

            if(running == false)
                break;        
        }
            typingAudio.Stop();
            textMeshProSkip.enabled = false;
        // Wait
        yield return new WaitForSeconds(waitBeforeGoingOut);

        // Move down
        while (rectTransform.anchoredPosition.y > outY)
        {
            rectTransform.anchoredPosition -= new Vector2(0, Time.deltaTime * moveSpeed);
            yield return new WaitForEndOfFrame();
        }        
        rectTransform.anchoredPosition = new Vector3(0, outY, 0);
    }

}
