using System;
using System.Collections.Generic;

/// <summary>
/// One quest level as listed in QuestData.json: the answers, and the options offered for each
/// step. An empty options list skips that step. "None" as an answer means no colour or no
/// decoration; a decoration colour answer defaults to "Default", the decoration's own colours
/// (as the data gives for a decoration with no colour to choose). QuestManager also uses this
/// class for the player's picks and for the scored results ("right", "wrong" or "na" in each
/// answer, the level's outcome in levelName).
/// </summary>
[Serializable]
public class ChallengeData {
    /// <summary>
    /// What a right answer unlocks: the level's base (protoAnswer) or first decoration (decoAnswer).
    /// </summary>
    public enum RewardType {
        None = 0,
        Proto = 1,
        Deco = 2,
    }

    public string levelName;
    public string uuid;
    public bool isTutorial;
    public RewardType rewardType = RewardType.None;

    public string protoAnswer = "None";
    public string protoColorAnswer = "None";
    public string decoAnswer = "None";
    public string decoColorAnswer = "Default";
    public string decoAnswer2 = "None";
    public string decoColorAnswer2 = "Default";

    public List<string> protoOptions = new List<string>();
    public List<string> protoColorOptions = new List<string>();
    public List<string> decoOptions = new List<string>();
    public List<string> decoOptions2 = new List<string>();
    public List<string> decoColorOptions = new List<string>();
    public List<string> decoColorOptions2 = new List<string>();

    public bool HasProtoOptions {
        get {
            return protoOptions != null && protoOptions.Count > 0;
        }
    }

    public bool HasProtoColorOptions {
        get {
            return protoColorOptions != null && protoColorOptions.Count > 0;
        }
    }

    public bool HasDecoOptions {
        get {
            return decoOptions != null && decoOptions.Count > 0;
        }
    }

    public bool HasDecoOptions2 {
        get {
            return decoOptions2 != null && decoOptions2.Count > 0;
        }
    }

    public bool HasDecoColorOptions {
        get {
            return decoColorOptions != null && decoColorOptions.Count > 0;
        }
    }

    public bool HasDecoColorOptions2 {
        get {
            return decoColorOptions2 != null && decoColorOptions2.Count > 0;
        }
    }
}
