// Stand-in for the AdMob ad requester: logs an interstitial request and shows nothing.
using UnityEngine;

public class AdmobReq : MonoBehaviour
{
    public void ShowInterstitial()
    {
        Debug.Log("AdmobReq: interstitial requested");
    }
}
