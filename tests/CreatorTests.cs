/*
 * Runs the full game through StartGame, Restart and scripted Do steps such as tap, touch, type and
 * wait. Results are read from active panels, Text contents, the analytics lines in log,
 * PlayerPrefs and the saved gallery. Several tests set prefs or element data before StartGame so
 * that start-up sees them, and use Restart to check what persists.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The slime creator as a player runs it: a slime made and saved, cancel, locks and NEW badges, purchases, the greenscreen photo.</summary>
public class CreatorTests : SceneTest
{
    /// <summary>
    /// Stores the first-run time as the current UTC time minus the given minutes, so 540 makes the
    /// first run nine hours ago.
    /// </summary>
    void BackdateFirstRun(double minutes)
    {
        GameUtils.SetPrefsDate(Slimer.FIRST_RUN_TIME_KEY, DateTime.UtcNow.AddMinutes(-minutes));
    }

    /// <summary>
    /// Uses activeInHierarchy, so an object under a hidden panel counts as not active.
    /// </summary>
    static bool Active(string name) { return Find(name).activeInHierarchy; }

    static string Txt(string name) { return Find(name).GetComponent<Text>().text; }

    /// <summary>
    /// Reads the saved ad counter, which is 0 when it was never set.
    /// </summary>
    int AdCreateCounter { get { return PlayerPrefs.GetInt("AdCreateCounter", 0); } }

    [Fact]
    public void CreatesASlimeThroughTheCreateAdAndSavesItToTheGallery()
    {
        BackdateFirstRun(9 * 60); // past the first hours: the first Create shows an ad
        StartGame();
        Do("wait 1", "tap Create");
        Assert.Contains(log, m => m.StartsWith("Analytics: AdShow") && m.Contains("flow=Create"));
        // The ad is shown first, so the creator panel is not up yet.
        Assert.False(Active("CreatePanel"));
        Do("wait 1", "tap CreateProtoButton-Glitter", "touch 13");
        Do("tap CreateProtoColorButton-Red", "touch 12");
        Do("tap CreateDecoButton-Stars", "tap CreateDecoColorButton-Gold", "tap CreateChildColorDone", "touch 8");
        // One decoration has been chosen, so the creator now asks for the second.
        Assert.Equal("Choose Decoration #2", Txt("CreateChildrenText"));
        Do("tap CreateDecoButton-None", "wait 1");
        Assert.True(Active("CreateLabelPanel"));
        // A label made only of spaces counts as empty, so Skip is offered instead of OK.
        Do("type LabelInput   ");
        Assert.True(Active("CreateLabelSkipButton") && !Active("CreateLabelOkButton"));
        Do("type LabelInput שלום abc");
        Assert.True(Active("CreateLabelOkButton") && !Active("CreateLabelSkipButton"));
        // The preview shows the Hebrew run in reversed character order, while the label saved
        // below keeps the typed order.
        Assert.Equal("םולש abc", Txt("DisplayText"));
        Do("tap CreateLabelOkButton");
        Assert.Equal("םולש abc", Txt("LabelText"));
        Do("tap Done", "wait 1");

        // The log line joins decos with semicolons and includes the None pick, while the saved
        // decoNames holds only Stars.
        Assert.Contains("Analytics: CreateDone {proto=Glitter, color=E62626, decos=Stars;None;, decosColors=Gold;", log.Last(m => m.Contains("CreateDone")));
        SlimeData saved = Assert.Single(SlimeStorage.LoadGallery());
        Assert.Equal("שלום abc", saved.label);
        Assert.Equal("Glitter", saved.proto);
        Assert.Equal(new[] { "Stars" }, saved.decoNames);
        // Saving also makes the new slime the current one.
        Assert.Equal(saved.name, Slimer.Instance.slimeName);
        Assert.True(Active("MainMenu") && !Active("CreatePanel"));
        Assert.Empty(errors);
    }

    [Fact]
    public void CancelAtAnyStepReturnsToTheMenuAndGivesBackTheAdCounter()
    {
        StartGame();
        foreach (string[] steps in new[] {
            new[] { "tap CreateProtoButton-Glitter", "touch 3" },
            new[] { "tap CreateProtoButton-Classic", "touch 13", "tap CreateProtoColorButton-None", "wait 1", "tap CreateDecoButton-Beads" } })
        {
            Do("wait 1", "tap Create", "wait 1");
            // Read after the creator opens, so cancelling must leave the counter one lower than
            // this value.
            int counter = AdCreateCounter;
            Do(steps);
            Do("tap CreateCancel", "tap CreateCancelConfirm", "wait 1");
            Assert.True(Active("MainMenu") && !Active("CreatePanel"));
            Assert.Equal(counter - 1, AdCreateCounter);
            // Cancelling also restores the default slime instead of keeping the partly made one.
            Assert.Equal(Slimer.DEFAULT_SLIME_NAME, Slimer.Instance.slimeName);
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void QuestAndTimeLocksAndNewBadges()
    {
        CreateElementData beads = CreateData.Instance.allDecos["Beads"];
        // Gives Beads a 60-minute time lock, and calls OnLoaded again so the element picks up the
        // changed value before the game starts.
        beads.lockMinutes = 60;
        beads.OnLoaded();
        StartGame();
        Do("wait 1", "tap Create", "wait 1", "tap CreateProtoButton-Glow");
        // Glow is locked by a quest, and its panel names the level to complete.
        Assert.Contains("complete level 3", GameUtils.DeepChild<Text>(Find("QuestLockPanel"), "Description").text);
        Do("tap GotoQuest", "wait 1");
        Assert.True(Active("QuestPanel") && !Active("CreatePanel"));
        // Going to the quest from the lock panel is logged with DIY as the start point.
        Assert.Contains(log, m => m.Contains("QuestStartLevel {startFrom=DIY"));

        Do("tap QuestCancel", "tap QuestCancelConfirm", "wait 2", "tap Create", "wait 1");
        Assert.False(Active("CreateProtoButton-Marble")); // later locks stay hidden
        Do("tap CreateProtoButton-Galaxy", "wait 1");
        // On a fresh first run, Galaxy's lock has under a minute left.
        Assert.Matches("^00:00:5[0-9]$", Txt("ProtoNewTimer"));
        // Moving the first run two minutes back ends Galaxy's lock while the creator is open. The
        // next frame must not show the unavailable panel and must show the NEW badge.
        Slimer.Instance.firstRunTime = DateTime.UtcNow.AddMinutes(-2);
        Do("wait 0.1");
        Assert.False(Active("ElementUnavailablePanel"));
        GameObject galaxy = Find("CreateProtoButton-Galaxy");
        Assert.True(GameUtils.FindDeepChild(galaxy, "NewBadge").activeSelf);
        Do("tap CreateProtoButton-Galaxy", "wait 0.1");
        Assert.False(Active("CreateProtoPanel"));
        // Picking the element closes the base panel and clears its badge.
        Assert.False(GameUtils.FindDeepChild(galaxy, "NewBadge").activeSelf);
        Do("touch 13", "tap CreateProtoColorButton-None", "wait 1", "tap CreateDecoButton-Beads", "wait 0.1");
        Assert.Matches("^00:57:5[0-9]$", Txt("ProtoNewTimer")); // a time-locked decoration
        // The badge stays cleared after the restart, so its seen state is kept in storage.
        Restart();
        Do("wait 1", "tap Create", "wait 1");
        Assert.False(GameUtils.FindDeepChild(Find("CreateProtoButton-Galaxy"), "NewBadge").activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void LongLockModeLocksTheLastEightBases()
    {
        PlayerPrefs.SetInt("ElementQuestUnlocked.Glow", 1);
        StartGame("\"LongLock\": true");
        // Glow is marked quest-unlocked through prefs, so only the LongLock time lock remains on
        // it.
        Do("wait 1", "tap Create", "wait 1", "tap CreateProtoButton-Glow", "wait 1");
        Assert.Matches("^00:59:5[0-9]$", Txt("ProtoNewTimer"));
        Do("tap ElementUnavailableClose", "tap CreateProtoButton-Metallic", "wait 0.1");
        // In LongLock mode some bases are disabled for a number of days instead: Metallic for 1
        // and Icee for 7, while Crunchy opens with neither panel.
        Assert.Equal("1 day", Txt("DaysText") + " " + Txt("DaysTextSuffix"));
        Do("tap ElementDisabledClose", "tap CreateProtoButton-Icee", "wait 0.1");
        Assert.Equal("7 days", Txt("DaysText") + " " + Txt("DaysTextSuffix"));
        Do("tap ElementDisabledClose", "tap CreateProtoButton-Crunchy");
        Assert.False(Active("ElementDisabledPanel") || Active("ElementUnavailablePanel"));
        Do("tap CreateCancel", "tap CreateCancelConfirm", "wait 1");

        // With the first run 61 minutes back, Glow's one-hour lock is over, and picking it goes
        // straight on.
        Slimer.Instance.firstRunTime = DateTime.UtcNow.AddMinutes(-61);
        Do("tap Create", "wait 1", "tap CreateProtoButton-Glow", "wait 0.1");
        Assert.False(Active("ElementUnavailablePanel") || Active("CreateProtoPanel"));
        Assert.Empty(errors);
    }

    [Fact]
    public void BuysAnElementWithCreditsAndKeepsItAfterARestart()
    {
        PlayerPrefs.SetInt("credits", 40);
        StartGame("\"EconomicsActive\": true");
        Do("wait 1", "tap Create", "wait 1", "tap CreateProtoButton-Crunchy");
        // 40 credits are not enough for Crunchy, so only the unavailable purchase panel opens.
        Assert.True(Active("PurchaseUnavailablePanel") && !Active("PurchaseAvailablePanel"));
        Do("tap PurchaseUnavailableClose", "tap CreateProtoButton-Cloud");
        Assert.Equal("Get Slime", Txt("Title"));
        Assert.Equal("30", Find("PurchaseAvailablePanel").transform.Find("Price").GetComponent<Text>().text);
        // Buying Cloud at 30 from 40 credits leaves 10.
        Do("tap BuyButton");
        Assert.Equal(10, Economics.Instance.Credits);
        Assert.True(Active("PurchaseDonePanel"));
        GameObject cloud = Find("CreateProtoButton-Cloud");
        Assert.False(GameUtils.FindDeepChild(cloud, "LockPurchase").activeSelf);

        Restart("\"EconomicsActive\": true");
        Do("wait 1", "tap Create", "wait 1");
        Assert.False(GameUtils.FindDeepChild(Find("CreateProtoButton-Cloud"), "LockPurchase").activeSelf);
        // The purchase is kept across the restart, so Cloud opens with no purchase panel and no
        // second charge.
        Do("tap CreateProtoButton-Cloud");
        Assert.False(Active("PurchaseAvailablePanel") || Active("CreateProtoPanel"));
        Assert.Equal(10, Economics.Instance.Credits);
    }

    [Fact]
    public void GreenscreenBlendsThePickedImageKeepsItAndNoChoiceCancels()
    {
        // A 6 by 4 all-red image is written as a PNG and set as the file FileDialog returns.
        Texture2D red = new Texture2D(6, 4);
        red.SetPixels(Enumerable.Repeat(new Color(1, 0, 0, 1), 24).ToArray());
        FileDialog.path = Path.Combine(dataPath, "red.png");
        File.WriteAllBytes(FileDialog.path, red.EncodeToPNG());
        StartGame();
        Do("wait 1", "tap Create", "wait 1", "tap CreateProtoButton-__greenscreen", "touch 13");
        Assert.True(Active("GreenScreenOnboardPanel"));
        Do("tap GreenScreenLoad", "wait 0.1");
        Texture2D tex = (Texture2D)Find("Slime").GetComponent<MeshRenderer>().material.mainTexture;
        Assert.Equal("__user", tex.name);
        Color stock = Slimer.Instance.reusablePixels[100], blended = tex.GetPixels()[100];
        // The photo is blended half and half with the stock pixels. A red value of 1 turns a stock
        // r of 0.2 into 0.6, and a green value of 0 halves the stock g.
        Assert.Equal((stock.r + 1) / 2, blended.r, 3);
        Assert.Equal(stock.g / 2, blended.g, 3);
        Do("tap CreateDecoButton-Beads", "tap CreateChildColorDone", "touch 6");
        Assert.NotEmpty(Slimer.Instance.decoData[0].children);
        // Adding decorations must keep the same blended texture object rather than rebuilding it.
        Assert.Same(tex, Find("Slime").GetComponent<MeshRenderer>().material.mainTexture);
        Do("tap CreateDecoButton-None", "wait 1", "tap CreateLabelSkipButton", "tap Done", "wait 1");
        Assert.Equal("__user", Find("Slime").GetComponent<MeshRenderer>().material.mainTexture.name);
        SlimeData saved = Assert.Single(SlimeStorage.LoadGallery());
        Restart();
        Slimer.Instance.OnChangeSlime(saved.name);
        Do("wait 1");
        Texture2D photo = (Texture2D)Find("Slime").GetComponent<MeshRenderer>().material.mainTexture;
        Assert.Equal("__user", photo.name);
        // After saving and reloading, the pixel is compared only to two decimals, a looser match
        // than before the save.
        Assert.Equal(blended.r, photo.GetPixels()[100].r, 2);
        Assert.Equal(blended.g, photo.GetPixels()[100].g, 2);

        // The second run expects no file to come back from the dialog, which must cancel the
        // creator from the GreenSelect state.
        FileDialog.path = "";
        Do("tap Create", "wait 1", "tap CreateProtoButton-__greenscreen", "touch 13", "wait 1");
        Assert.Contains(log, m => m.Contains("CreateCancel {state=GreenSelect"));
        Assert.True(Active("MainMenu") && !Active("CreatePanel") && !Active("GreenScreenOnboardPanel"));
        Assert.Empty(errors);
    }

    [Fact]
    public void ScrollToElementCentresTheBaseAndShowsItsPurchaseFX()
    {
        StartGame();
        Do("wait 1", "tap Create", "wait 1");
        SlimeCreator.Instance.ScrollToElement(CreateData.Instance.allProtos["Crunchy"]);
        Do("wait 1");
        RectTransform button = (RectTransform)Find("CreateProtoButton-Crunchy").transform;
        RectTransform content = (RectTransform)button.parent;
        // Gives the x of the button's middle after the content's scroll offset: the content offset
        // plus the button position plus the distance from its pivot to its middle. With a pivot x
        // of 0 and a width of 200, that last term adds 100.
        float centre = content.anchoredPosition.x + button.anchoredPosition.x + button.rect.width * (0.5f - button.pivot.x);
        Assert.True(content.anchoredPosition.x < 0);
        // The content is scrolled left so that the button's middle sits at half the viewport
        // width.
        Assert.Equal(((RectTransform)content.parent).rect.width / 2, centre, 1);
        Assert.True(GameUtils.FindDeepChild(button.gameObject, "PurchaseDoneFX").activeSelf);
    }
}
