using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The quest's result screen: the level, the target slime's icon and each scored part ("right",
/// "wrong" or "na"). A right answer offers Continue and sends the coins flying to the credit
/// counter; a wrong one offers Retry.
/// </summary>
public class QuestSummaryPanel : MonoBehaviour {
    // The credits of a right answer are added after ShowResults, without a counter refresh; the
    // counter is refreshed once the coins have landed, or when the panel closes.
    bool creditRefreshPending;

    public void ShowResults(ChallengeData results, Texture2D icon, int levelNumber1Based, string levelName) {
        SetText("SummaryLevelNumber", "Level " + levelNumber1Based);
        SetText("SummaryLevelName", levelName);

        RawImage iconImage = GameUtils.DeepChild<RawImage>(gameObject, "SummaryIcon");
        if(iconImage != null) {
            iconImage.texture = icon;
        }

        SetText("ProtoResult", results.protoAnswer);
        SetText("ProtoColorResult", results.protoColorAnswer);
        SetText("DecoResult", results.decoAnswer);
        SetText("DecoColorResult", results.decoColorAnswer);
        SetText("Deco2Result", results.decoAnswer2);
        SetText("DecoColor2Result", results.decoColorAnswer2);

        bool isRight = results.levelName == QuestManager.RIGHT;
        SetActive("Continue", isRight);
        SetActive("Retry", !isRight);

        if(isRight && CoinCollector.Instance != null) {
            CoinCollector.Instance.Fly();
            creditRefreshPending = true;
            if(gameObject.activeInHierarchy) {
                StartCoroutine(RefreshCreditsAfterFlightCR());
            }
        }
    }

    IEnumerator RefreshCreditsAfterFlightCR() {
        CoinCollector coins = CoinCollector.Instance;
        float flight = coins.maxWaitAppear + coins.maxWaitFly + coins.maxFlyDuration;
        yield return new WaitForSeconds(flight);
        RefreshCredits();
    }

    void OnDisable() {
        RefreshCredits();
    }

    void RefreshCredits() {
        if(!creditRefreshPending) {
            return;
        }
        creditRefreshPending = false;
        if(Economics.Instance != null) {
            // A zero count redraws the counter without the Pop animation.
            Economics.Instance.AddCredits(0);
        }
    }

    void SetText(string childName, string value) {
        Text text = GameUtils.DeepChild<Text>(gameObject, childName);
        if(text != null) {
            text.text = value;
        }
    }

    void SetActive(string childName, bool isActive) {
        GameObject child = GameUtils.DeepChild(gameObject, childName);
        if(child != null) {
            child.SetActive(isActive);
        }
    }
}
