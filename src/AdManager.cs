/*
 * Decides whether an ad may be shown for a game flow and, if so, which ad network shows it. Awake
 * registers the singleton, builds the priority-ordered network list and maps each flow to an ad
 * type. InitAds reads the remote limits and seeds the three persistent counters in PlayerPrefs; it
 * runs again on start, on every remote settings update and on resume. GetNetworkIfAvailable chains
 * a time gate, a weighted network pick and the per-flow counter. IsAvailable runs that chain
 * without writing counters, and ShowIfAvailable runs it with writes and then starts the ad, while
 * HandleAdResult restores graphics and music and routes the outcome to the caller's action.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections.Generic;

public class AdManager : MonoBehaviour
{
    public static readonly bool DEBUG_ADS_FORCE_SHOW = false;
    private int debugNetCounter = 0;

    private const string AD_CHANGE_COUNTER_KEYNAME = "AdChangeCounter";
    private const string AD_CREATE_COUNTER_KEYNAME = "AdCreateCounter";
    private const string AD_FUN_COUNTER_KEYNAME = "AdFunCounter";

    /// <summary>
    /// Set by the first Awake; a second AdManager logs an error and this one is kept.
    /// </summary>
    private static AdManager instance;

    /// <summary>
    /// Cycle lengths for the three counters: the ad slot comes round once every MAX counted
    /// actions.
    /// </summary>
    private int AD_CREATE_COUNTER_MAX;
    private int AD_CHANGE_COUNTER_MAX;
    private int AD_FUN_COUNTER_MAX;

    /// <summary>
    /// InitAds starts each counter at MAX minus this value, so the action with this number is the
    /// first to land on the ad slot.
    /// </summary>
    private int AD_CREATES_BEFORE_FIRST_AD;
    private int AD_CHANGES_BEFORE_FIRST_AD;
    private int AD_FUN_BEFORE_FIRST_AD;

    /// <summary>
    /// Minimum gap between interstitials, and the shorter first gap after start; both are in
    /// minutes and set in InitAds.
    /// </summary>
    private float AD_DELAY_MINUTES;
    private float AD_INITIAL_DELAY_MINUTES;

    /// <summary>
    /// When true, Cancel steps the create counter back; it is read from the remote setting of the
    /// same name.
    /// </summary>
    private bool AD_IGNORE_CANCELS = true;

    /// <summary>
    /// Every flow passed to the public methods must be a key here, or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<AdFlow, AdType> FlowToType;

    /// <summary>
    /// Index order matters: GetNetworkIfAvailable treats indexes 1 and 2 as the networks weighted
    /// by AdSecondaryProb and AdThirdProb.
    /// </summary>
    private List<IAdNetwork> networks;

    /// <summary>
    /// A Time.time value in seconds before which rewarded ads are withheld; it is pushed 90 s ahead
    /// after a failed show.
    /// </summary>
    private float nextAllowedRewardedTime = 0;

    public static AdManager Instance { get { return instance; } }

    /// <summary>
    /// UTC start of the last shown ad; IsAdAllowed measures the interstitial gap from it.
    /// </summary>
    private DateTime lastAdTime;

    public AdManager()
    {

    }

    void Awake()
    {
        // A duplicate returns before creating networks, so its networks list stays null and it
        // never subscribes to RemoteSettings.Updated.
        if (instance != null)
        {
            Debug.LogError("Multiple AdManager objects found in: " + name);
            return;
        }
        else
        {
            instance = this;
        }

        // add networks in order of priority
        networks = new List<IAdNetwork>() { new UnityAds(), new AdmobAds(gameObject), new IronSourceAds(gameObject) };

        // Rewarded flows skip the time gap in IsAdAllowed and are held back by the rewarded
        // cooldown instead; GetEnergyBackup is an interstitial that also skips the gap.
        FlowToType = new Dictionary<AdFlow, AdType>()
        {
            {AdFlow.Change, AdType.Interstitial},
            {AdFlow.Create, AdType.Interstitial},
            {AdFlow.Quest, AdType.Interstitial},
            {AdFlow.Colorize, AdType.Interstitial},
            {AdFlow.Greenscreen, AdType.Interstitial},
            {AdFlow.BuySlime, AdType.Rewarded},
            {AdFlow.Guess, AdType.Rewarded},
            {AdFlow.GetEnergy, AdType.Rewarded},
            {AdFlow.GetEnergyBackup, AdType.Interstitial},
        };

        RemoteSettings.Updated += RemoteSettingsUpdated;
    }

    public void RemoteSettingsUpdated()
    {
        // Reloading before the event is logged can also reseed the counters when the last session
        // ended more than four hours ago.
        InitAds();

        // log actually used values
        string evt = "AdSettings";
        var parameters = new Dictionary<string, object>
        {
            {"AD_CREATE_COUNTER_MAX", AD_CREATE_COUNTER_MAX.ToString()},
            {"AD_CHANGE_COUNTER_MAX", AD_CHANGE_COUNTER_MAX.ToString()},
            {"AD_FUN_COUNTER_MAX", AD_FUN_COUNTER_MAX.ToString()},
            {"AD_IGNORE_CANCELS", AD_IGNORE_CANCELS.ToString()},
        };
        Slimer.AnalyticsEvent(evt, parameters);
    }

    void Start()
    {
        if (DEBUG_ADS_FORCE_SHOW)
        {
            DebugPanel.ShowDevAlert("DEBUG_ADS_FORCE_SHOW");
        }

        // Backdating by the normal gap means the first interstitial becomes allowed
        // AD_INITIAL_DELAY_MINUTES after start. Example: 1/3 - 1.3 = -0.97 min, so IsAdAllowed
        // passes after about 20 seconds, or at once when the initial delay is 0. InitAds sets both
        // delays first.
        InitAds();
        lastAdTime = DateTime.UtcNow.AddMinutes(AD_INITIAL_DELAY_MINUTES - AD_DELAY_MINUTES);

        // The editor moves lastAdTime back five more minutes, far past the 0.1-minute editor gap
        // in IsAdAllowed, so an interstitial is allowed at once.
        if (Application.isEditor)
        {
            lastAdTime = lastAdTime.AddMinutes(-5);
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only resume reinitialises, but every network hears both pause and resume; networks is
        // null on a duplicate instance, hence the check below.
        if (!pauseStatus)
        {
            // restart the ads system when we come out of the background
            InitAds();
        }

        if (networks != null)
        {
            foreach (var net in networks)
            {
                net.OnApplicationPause(pauseStatus);
            }
        }
    }

    /// <summary>
    /// Every limit is reset to its default before the late-player override is applied, so repeated
    /// calls never compound earlier values.
    /// </summary>
    public void InitAds()
    {
        // Hours since first run; past 8, the create and change counters are seeded one step from
        // the slot and the initial delay drops to zero.
        var ttfInHours = (DateTime.UtcNow - Slimer.Instance.firstRunTime).TotalHours;

        AD_CREATE_COUNTER_MAX = RemoteSettings.GetInt("AD_CREATE_COUNTER_MAX", 3);
        AD_CHANGE_COUNTER_MAX = RemoteSettings.GetInt("AD_CHANGE_COUNTER_MAX", 5);
        AD_FUN_COUNTER_MAX = RemoteSettings.GetInt("AD_FUN_COUNTER_MAX", 3);
        AD_IGNORE_CANCELS = RemoteSettings.GetBool("AD_IGNORE_CANCELS", true);

        AD_CREATES_BEFORE_FIRST_AD = 2;
        AD_CHANGES_BEFORE_FIRST_AD = 3;
        AD_FUN_BEFORE_FIRST_AD = 2;
        AD_DELAY_MINUTES = 1.3f;
        AD_INITIAL_DELAY_MINUTES = 1.0f/3f;

        // players past their first hours see ads sooner
        if (ttfInHours > 8)
        {
            AD_CREATES_BEFORE_FIRST_AD = 1;
            AD_CHANGES_BEFORE_FIRST_AD = 1;
            AD_INITIAL_DELAY_MINUTES = 0f;
        }

        // GetPrefsDate falls back to now, so with no stored session time this is 0 hours and only
        // a missing counter key triggers seeding.
        var hoursOnLastSession = DateTime.UtcNow.Subtract(GameUtils.GetPrefsDate("lastSessionTime", DateTime.UtcNow)).TotalHours;

        // reset if no ads done yet (and reset occasionally)
        if (!PlayerPrefs.HasKey(AD_CREATE_COUNTER_KEYNAME) || hoursOnLastSession > 4)
        {
            // With the defaults, a new player is seeded at create 3-2=1, change 5-3=2 and fun
            // 3-2=1; only the create key is tested, and all three are written together.
            PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, AD_CREATE_COUNTER_MAX - AD_CREATES_BEFORE_FIRST_AD);
            PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, AD_CHANGE_COUNTER_MAX - AD_CHANGES_BEFORE_FIRST_AD);
            PlayerPrefs.SetInt(AD_FUN_COUNTER_KEYNAME, AD_FUN_COUNTER_MAX - AD_FUN_BEFORE_FIRST_AD);
        }
    }

    /// <summary>
    /// Counter walk with the defaults: seeded at 2, calls see 2 (no ad, moves to 3), 3 (no ad,
    /// moves to 4) and 4 (ad, wraps to 0), and after that every fifth change lands on 4. With
    /// modifyCounters false nothing is written, so IsAvailable can probe without using up a step.
    /// </summary>
    private bool RequestAdChange(bool modifyCounters, IAdNetwork readyNet)
    {
        if (DEBUG_ADS_FORCE_SHOW) return true;

        int counter = PlayerPrefs.GetInt(AD_CHANGE_COUNTER_KEYNAME, 0);
        bool showAd = counter == AD_CHANGE_COUNTER_MAX - 1;

        if (modifyCounters)
        {
            // stay on the ad slot until a network can serve it
            if (!showAd || readyNet != null)
            {
                counter += 1;

                // Using >= also wraps a stored value left above a remotely lowered MAX.
                if (counter >= AD_CHANGE_COUNTER_MAX)
                    counter = 0;

                PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, counter);
            }
        }

        return showAd;
    }

    /// <summary>
    /// Same walk as RequestAdChange on the create counter: seeded at 1 with MAX 3, the second
    /// create lands on slot 2, and then every third does.
    /// </summary>
    private bool RequestAdCreate(bool modifyCounters, IAdNetwork readyNet)
    {
        if (DEBUG_ADS_FORCE_SHOW) return true;

        int counter = PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0);
        bool showAd = counter == AD_CREATE_COUNTER_MAX - 1;

        if (modifyCounters)
        {
            if (!showAd || readyNet != null)
            {
                counter += 1;

                if (counter >= AD_CREATE_COUNTER_MAX)
                    counter = 0;

                PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, counter);
            }
        }

        return showAd;
    }

    /// <summary>
    /// Colorize and Greenscreen both advance this one counter.
    /// </summary>
    private bool RequestAdFun(bool modifyCounters, IAdNetwork readyNet)
    {
        if (DEBUG_ADS_FORCE_SHOW) return true;

        int counter = PlayerPrefs.GetInt(AD_FUN_COUNTER_KEYNAME, 0);
        bool showAd = counter == AD_FUN_COUNTER_MAX - 1;

        if (modifyCounters)
        {
            if (!showAd || readyNet != null)
            {
                counter += 1;

                if (counter >= AD_FUN_COUNTER_MAX)
                    counter = 0;

                PlayerPrefs.SetInt(AD_FUN_COUNTER_KEYNAME, counter);
            }
        }

        return showAd;
    }

    /// <summary>
    /// Quests share the create counter. Below quest display level 4 the counter still advances but
    /// false is returned; with readyNet cleared, a counter already on the slot stays there, leaving
    /// that ad for a later create or quest.
    /// </summary>
    private bool RequestAdQuest(bool modifyCounters, IAdNetwork readyNet)
    {
        var questLevel = QuestManager.Instance.GetCurrentDisplayLevel();
        if (questLevel < 4)
        {
            readyNet = null;
            RequestAdCreate(modifyCounters, readyNet);
            return false;
        }

        return RequestAdCreate(modifyCounters, readyNet);
    }

    /// <summary>
    /// Stepping back one undoes the advance made when the cancelled create was counted; for
    /// example, a move from 1 to 2 goes back to 1, so the next create counts as that step again.
    /// Other flows are left alone.
    /// </summary>
    public void Cancel(AdFlow flow)
    {
        if (AD_IGNORE_CANCELS && flow == AdFlow.Create)
        {
            // reuse previous ad served
            var counter = PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0) - 1;
            PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, counter);
        }
    }

    /// <summary>
    /// Checks run in this order: a NoAds purchase blocks every flow, rewarded flows and
    /// GetEnergyBackup then pass without the time gap, and the rest need AD_DELAY_MINUTES since
    /// lastAdTime (1.3 min, 78 s), or 0.1 min (6 s) in the editor.
    /// </summary>
    private bool IsAdAllowed(AdFlow flow)
    {
        AdType type = FlowToType[flow];

        if (IAPManager.Instance.NoAds)
        {
            return false;
        }

        if (type == AdType.Rewarded)
        {
            return true;
        }

        // get energy might lead to an interstitial if no rewarded

        if (flow == AdFlow.GetEnergyBackup)
        {
            return true;
        }

        DateTime timeNow = DateTime.UtcNow;
        var totalMinutes = (timeNow - lastAdTime).TotalMinutes;

        if (Application.isEditor)
        {
            return totalMinutes >= 0.1f;
        }

        return (totalMinutes >= AD_DELAY_MINUTES);
    }

    /// <summary>
    /// Runs the time gate, then the network choice, then the per-flow counter, then the rewarded
    /// cooldown. The counter step comes after the choice because it only moves past the ad slot
    /// when readyNet is non-null. A null result means no ad now, whichever stage refused.
    /// </summary>
    private IAdNetwork GetNetworkIfAvailable(AdFlow flow, bool performChanges)
    {
        var type = FlowToType[flow];

        // not allowed
        if (!DEBUG_ADS_FORCE_SHOW)
        {
            if (!IsAdAllowed(flow))
            {
                return null;
            }
        }

        IAdNetwork readyNet = null;

        // Percent weights for networks[1] and networks[2]; the -1 default means unset. With 30 and
        // 20, rnd 25 tries networks[1], rnd 40 becomes 10 and tries networks[2], and rnd 70
        // becomes 40 and picks neither. Both that case and a weighted pick that is not ready fall
        // to the priority loop.
        float netProb1 = RemoteSettings.GetFloat("AdSecondaryProb", -1);
        float netProb2 = RemoteSettings.GetFloat("AdThirdProb", -1);
        float rnd = UnityEngine.Random.Range(0f, 100f);

        if (netProb1 > 0 && rnd <= netProb1)
        {
            if (networks[1].IsReady(type))
            {
                readyNet = networks[1];
            }
        }
        else
        {
            rnd -= netProb1;
            if (netProb2 > 0 && rnd <= netProb2)
            {
                if (networks[2].IsReady(type))
                {
                    readyNet = networks[2];
                }
            }
        }

        // In debug mode each call, IsAvailable probes included, tries the next network in turn and
        // replaces the weighted pick when that network is ready.
        if (DEBUG_ADS_FORCE_SHOW)
        {
            if (networks[debugNetCounter].IsReady(type))
            {
                readyNet = networks[debugNetCounter];
            }

            debugNetCounter = (debugNetCounter + 1) % networks.Count;
        }

        if (readyNet == null)
        {
            // The fallback goes in list order; networks whose weight is unset are skipped, while a
            // weight of 0 keeps them in.
            for (int i = 0; i < networks.Count; i++)
            {
                // skipping network based on remote setting
                if (i == 1 && netProb1 < 0) continue;
                if (i == 2 && netProb2 < 0) continue;

                var net = networks[i];

                if (net.IsReady(type))
                {
                    readyNet = net;
                    break;
                }
            }
        }

        // For counted flows a false from the counter ends the call here. When the slot is reached
        // without a ready network the counter returns true, so the null readyNet goes on to the
        // AdNotReady event.
        if (flow == AdFlow.Create)
        {
            if (!RequestAdCreate(performChanges, readyNet))
            {
                return null;
            }
        }

        if (flow == AdFlow.Change)
        {
            if (!RequestAdChange(performChanges, readyNet))
            {
                return null;
            }
        }

        if (flow == AdFlow.Colorize || flow == AdFlow.Greenscreen)
        {
            if (!RequestAdFun(performChanges, readyNet))
            {
                return null;
            }
        }

        if (flow == AdFlow.Quest)
        {
            if (!RequestAdQuest(performChanges, readyNet))
            {
                return null;
            }
        }

        // Rewarded flows are checked after any counter step and are refused for 90 s after a
        // failed show.
        if (type == AdType.Rewarded && Time.time < nextAllowedRewardedTime)
        {
            return null;
        }

        // Logged for every null pick that reaches this point, IsAvailable probes included.
        if (readyNet == null)
        {
            string evt = "AdNotReady";
            var parameters = new Dictionary<string, object>
            {
                {"placement", FlowToType[flow].ToString()},
                {"flow", flow.ToString()},
            };
            Slimer.AnalyticsEvent(evt, parameters);
        }


        return readyNet;
    }

    public bool IsAvailable(AdFlow flow)
    {
        // Counters are not written; apart from logging, only the debug-mode network rotation
        // changes state.
        IAdNetwork net = GetNetworkIfAvailable(flow, false);
        return net != null;
    }

    /// <summary>
    /// Returns true once a network has the ad; the outcome arrives later through HandleAdResult,
    /// which calls exactly one action, with a null actionError or actionSkip falling back to
    /// actionOk.
    /// </summary>
    public bool ShowIfAvailable(AdFlow flow, Action actionOk, Action actionError = null, Action actionSkip = null)
    {
        AdType type = FlowToType[flow];

        IAdNetwork net = GetNetworkIfAvailable(flow, true);

        if (net == null)
        {
            return false;
        }

        Slimer.Instance.DisableSlimeGraphics();

        // The music track is read before the ad, so that it can be restored when the ad finishes.
        // FadeTo below then silences playback while the ad runs.
        string musicTrackId = MusicManager.Instance.TrackId;
        net.Show(type, res =>
        {
            HandleAdResult(flow, res, net, actionOk, actionError, actionSkip, musicTrackId);
        });

        Debug.Log("Showing ad: " + type + ", using network: " + net.GetName());

        string evt = "AdShow";
        var parameters = new Dictionary<string, object>
        {
            {"placement", FlowToType[flow].ToString()},
            {"flow", flow.ToString()},
            {"network", net.GetName()},
        };
        Slimer.AnalyticsEvent(evt, parameters);

        // Set when the show starts, rewarded ads included, so the next interstitial gap counts
        // from the start of this ad.
        lastAdTime = DateTime.UtcNow;

        MusicManager.Instance.FadeTo(string.Empty, 0, 0.5f);

        return true;
    }

    private void HandleAdResult(AdFlow flow, ShowResult result, IAdNetwork net, Action actionOk, Action actionError, Action actionSkip, string musicTrackId)
    {
        // Restores the track captured before the show, fading it back in over 0.5 s, and
        // re-enables the graphics hidden in ShowIfAvailable.
        MusicManager.Instance.FadeTo(musicTrackId, 0, 0.5f);
        Slimer.Instance.EnableSlimeGraphics();

        var netName = net == null ? "None" : net.GetName();

        string evt = "AdDone";
        var parameters = new Dictionary<string, object>
        {
            {"result", result.ToString()},
            {"placement", FlowToType[flow].ToString()},
            {"flow", flow.ToString()},
            {"network", netName},
        };
        Slimer.AnalyticsEvent(evt, parameters);

        switch (result)
        {
            // A failure from any network, interstitials included, sets the rewarded cooldown
            // checked in GetNetworkIfAvailable.
            case ShowResult.Failed:
                // ad request error
                nextAllowedRewardedTime = Time.time + 90;

                if (actionError == null)
                {
                    actionError = actionOk;
                }
                actionError();
                break;

            case ShowResult.Skipped:
                if (actionSkip == null)
                {
                    actionSkip = actionOk;
                }
                actionSkip();
                break;

            default:
                actionOk();
                break;
        }
    }
}
