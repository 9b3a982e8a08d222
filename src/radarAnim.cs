/*
 * Spins its UI image two degrees per frame about its forward axis while a coroutine swaps the
 * image's sprite every 0.05 seconds in a repeating cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class radarAnim : MonoBehaviour
{
    Image img;
    public Sprite[] sprites;

    int minframeNumber;
    private int frameNum;
    int maxFrameNumber = 3;

    Vector3 rot = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        img = GetComponent<Image>();
        StartCoroutine(radarAnimation());
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward, 2);
    }

    IEnumerator radarAnimation()
    {
        while (true)
        {
            yield return new WaitForSeconds(.05f);
            img.sprite = sprites[frameNum];

            // Frames 0 to 3 are shown, so sprites needs at least four entries; after frame 3 the
            // index returns to minframeNumber.
            if (frameNum < maxFrameNumber)
                frameNum++;
            else
            {
                frameNum = minframeNumber;
            }
        }

    }

}
