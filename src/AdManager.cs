/*
 * Counts plays and elapsed seconds on a static singleton and uses them to gate interstitial ads,
 * while also tracking whether a banner is meant to be showing. Start registers the first instance
 * and starts a coroutine that adds one to secondsPassed every second; all the static methods go
 * through instance, so they need Start to have run.
 */
using System.Collections;
using UnityEngine;

public class AdManager : MonoBehaviour {
    public static AdManager instance;

    public float plays;
    public int adsShown;

    /// <summary>
    /// Starting at -50 makes the first interstitial wait about 151 seconds instead of 101.
    /// </summary>
    public int secondsPassed = -50;

    public bool showAds = true;
    public bool isBannerShowing;

    void Start()
    {
        if (null == instance) { instance = this; }
        StartCoroutine(increaseSeconds());
    }

    public static void increasePlays(float i)
    {
        instance.plays = instance.plays + i;
    }

    public static void showAdIntent()
    {
        // Ads must be on and both limits passed; showing an ad resets both counters, so the next
        // one needs another 6 plays and 101 seconds.
        if (instance.showAds && instance.plays > 5 && instance.secondsPassed > 100)
        {
            instance.GetComponent<TappxManagerUnity>().interstitialShow();
            instance.adsShown++;
            instance.plays = 0;
            instance.secondsPassed = 0;
        }
    }

    IEnumerator increaseSeconds()
    {
        while(true)
        {
            secondsPassed++;
            yield return new WaitForSeconds(1f);
        }
    }

    public static void ShowBanner() {
        if (Application.platform == RuntimePlatform.Android && instance.showAds)
            instance.GetComponent<TappxManagerUnity>().show();
        // Set even when nothing was shown, off Android or with ads off.
        instance.isBannerShowing = true;
    }

    public static void HideBanner() {
        if (Application.platform == RuntimePlatform.Android && instance.showAds)
            instance.GetComponent<TappxManagerUnity>().hide();
        instance.isBannerShowing = false;
    }
}
