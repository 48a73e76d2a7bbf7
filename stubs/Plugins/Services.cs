// Stand-ins for the test-flight log plug-in (TestFlightPlugin) and the ad plug-in (MobclixAndroid,
// MobclixAndroidManager): they write what they are asked to the log and show no ads.
using System;
using UnityEngine;

public static class TestFlightPlugin
{
  public static void RecordCheckpoint(string checkpoint)
  {
    Debug.Log("Checkpoint: " + checkpoint);
  }
}

public static class MobclixAndroid
{
  public static void requestAndDisplayFullScreenAd()
  {
    Debug.Log("Ads: full screen ad requested");
  }

  public static void hideBanner(bool hide)
  {
    Debug.Log("Ads: banner hidden " + hide);
  }
}

public static class MobclixAndroidManager
{
  public static event Action<string> fullScreenAdDidFailEvent;
  public static event Action fullScreenAdDismissedEvent;
}
