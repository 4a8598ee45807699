/*
 * Debug overlay that, while its info panel is open, shows average frame rate, managed memory,
 * graphics tier and elapsed time. While enabled, it also copies each Unity log message into a
 * colored, auto-scrolling text log. Awake finds all child widgets by name, and Update and the log
 * handler use them without checks. A static alert method and a static skip flag let other code use
 * the panel without a reference to it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class DebugPanel : MonoBehaviour {
    /// <summary>
    /// True from pointer down until pointer up on the skip control.
    /// </summary>
    public static bool SkipPressed;
    protected GameObject DebugInfoPanel;
    protected GameObject LogPanel;

    protected Text FPSLabel;
    protected Text MEMLabel;
    protected Text TierLabel;
    protected Text TimeLabel;
    protected Text LogText;
    protected ScrollRect LogScrollRect;

    public const float INTERVAL = 0.2f;
    private float totalFPS;
    private int frames;
    private float timer;

    public const float Mega = 1048576f;

    /// <summary>
    /// Alerts accumulate for the session, joined with commas: A then B shows ALERT: A, B.
    /// </summary>
    private static string alertText = string.Empty;

    public static void ShowDevAlert(string alert = "") {
        if(alertText != string.Empty) {
            alertText += ", ";
        }
        alertText += alert;
        // Each call finds the panel by name under Canvas and activates it and its alert child, so
        // the alert shows even if the panel was hidden.
        GameObject debugPanel = GameUtils.FindDeepChild(GameObject.Find("Canvas"), "DebugPanel");
        debugPanel.SetActive(true);
        GameObject debugAlert = GameUtils.FindDeepChild(debugPanel, "DebugAlert");
        debugAlert.SetActive(true);
        debugAlert.GetComponentInChildren<Text>().text = "ALERT: " + alertText;
    }

 public void Open() {
     DebugInfoPanel.SetActive(true);
 }

 public void Close() {
     DebugInfoPanel.SetActive(false);
 }

 public void ToggleLog() {
     LogPanel.SetActive(!LogPanel.activeSelf);
     ScrollToBottom();
 }

 public void OnSkipPointerDown() {
     SkipPressed = true;
 }

 public void OnSkipPointerUp() {
     SkipPressed = false;
 }

    public void Awake() {
        DebugInfoPanel = GameUtils.FindDeepChild(gameObject, "DebugInfoPanel");
        LogPanel = GameUtils.FindDeepChild(gameObject, "LogPanel");
        LogPanel.SetActive(false);
        FPSLabel = (GameUtils.FindDeepChild(gameObject, "FPSLabel")).GetComponent<Text>();
        MEMLabel = (GameUtils.FindDeepChild(gameObject, "MEMLabel")).GetComponent<Text>();
        TierLabel = (GameUtils.FindDeepChild(gameObject, "TierLabel")).GetComponent<Text>();
        TimeLabel = (GameUtils.FindDeepChild(gameObject, "TimeLabel")).GetComponent<Text>();
        LogText = (GameUtils.FindDeepChild(gameObject, "LogText")).GetComponent<Text>();
        LogText.text = string.Empty;
        LogScrollRect = (GameUtils.FindDeepChild(gameObject, "LogScrollRect")).GetComponent<ScrollRect>();
        TierLabel.text = Graphics.activeTier.ToString();
        // Starts with the info panel hidden, so Update does no sampling until Open.
        Close();
        timer = 0f;
    }

    public void OnEnable() {
        Application.logMessageReceived += logMessageReceived;
    }

    public void OnDisable() {
        Application.logMessageReceived -= logMessageReceived;
    }

    public void Update() {
        if(!DebugInfoPanel.activeSelf) {
            return;
        }

        timer += Time.deltaTime;
        // Adds this frame's rate scaled by timeScale, so a paused game reads 0 FPS. The label
        // shows the mean over each 0.2-second window.
        totalFPS += Time.timeScale / Time.deltaTime;
        frames++;

        if(timer >= INTERVAL) {
            float fps = totalFPS / frames;
            FPSLabel.text = "FPS: " + fps.ToString("F2");

            // Bytes divided by 1048576 gives megabytes; false takes the count without forcing a
            // collection.
            float mem = System.GC.GetTotalMemory(false) / Mega;
            MEMLabel.text = "MB: " + mem.ToString("F2");

            timer = 0f;
            totalFPS = 0f;
            frames = 0;

            TimeSpan t = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            // Whole minutes and zero-padded seconds since startup: 125 seconds shows Time: 2:05.
            TimeLabel.text = string.Format("Time: {0}:{1:00}", (int)t.TotalMinutes, t.Seconds);
        }

    }


    void logMessageReceived(string logString, string stackTrace, LogType type) {
        // Each case opens a rich-text color tag that the next append closes; the cases cover every
        // LogType value.
        switch (type) {
            case LogType.Error:
                LogText.text += "<color='#FF0000'>ERROR: ";
                break;
            case LogType.Exception:
                LogText.text += "<color='#FF0000'>EXCEPTION: ";
                break;
            case LogType.Warning:
                LogText.text += "<color='#00BA3C'>WARNING: ";
                break;
            case LogType.Log:
                LogText.text += "<color='#0600BA'>LOG: ";
                break;
            case LogType.Assert:
                LogText.text += "<color='#0600BA'>ASSERT: ";
                break;
        }

        LogText.text += logString + "\n" + "</color>";
        ScrollToBottom();
    }

    protected void ScrollToBottom() {
        Vector2 newNV = LogScrollRect.normalizedPosition;
        // A vertical normalized position of 0 is the bottom of the content, which keeps the newest
        // entry in view.
        newNV.y = 0;
        LogScrollRect.normalizedPosition = newNV;
    }

}
