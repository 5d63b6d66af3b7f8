// Stand-in for the Tappx ad SDK: it prints and counts what it would have asked the ad network for,
// shows no ad and reaches no network.
using UnityEngine;

public class TappxManagerUnity : MonoBehaviour {
    public int bannersShown, bannersHidden, interstitialsShown;

    public void show() {
        bannersShown++;
        print("Tappx stand-in: banner requested");
    }

    public void hide() {
        bannersHidden++;
        print("Tappx stand-in: banner hidden");
    }

    public void interstitialShow() {
        interstitialsShown++;
        print("Tappx stand-in: interstitial requested");
    }
}
