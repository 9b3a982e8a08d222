// Stand-in for the Bleed effect's BleedBehavior: a screen blood overlay whose strength fades back to
// its floor while the effect runs; it draws nothing.
using UnityEngine;

public class BleedBehavior : MonoBehaviour
{
    const float FadePerSecond = 0.5f;

    public static float BloodAmount;
    public static float minBloodAmount;

    void Update()
    {
        if (BloodAmount > minBloodAmount) BloodAmount = Mathf.Max(minBloodAmount, BloodAmount - FadePerSecond * Time.deltaTime);
    }
}
