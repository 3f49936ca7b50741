// Stand-in for the AdMob service: prints what it would show; no ad is shown here.
using UnityEngine;

public static class AdmobHandler
{
    public static bool BannerShown { get; private set; }

    public static void Show() { BannerShown = true; Engine.Log("ad: banner shown"); }
    public static void Hide() { BannerShown = false; Engine.Log("ad: banner hidden"); }
    public static void ShowInterstitial() { Engine.Log("ad: interstitial shown"); }
}
