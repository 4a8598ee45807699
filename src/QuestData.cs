using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The quest levels, read from Resources/QuestData.json on first use. The last level is the
/// "all done" level that only shows the Complete panel.
/// </summary>
public class QuestData {
    /// <summary>
    /// The file's shape, for JsonUtility.
    /// </summary>
    [Serializable]
    class QuestDataFile {
        public string version;
        public List<ChallengeData> challenges = new List<ChallengeData>();
    }

    static QuestData instance;

    public static QuestData Instance {
        get {
            if(instance == null) {
                instance = new QuestData();
            }
            return instance;
        }
    }

    QuestDataContainer container;

    public List<ChallengeData> levels {
        get {
            return container.challenges;
        }
    }

    QuestData() {
        TextAsset asset = Resources.Load<TextAsset>("QuestData");
        QuestDataFile file = JsonUtility.FromJson<QuestDataFile>(asset.text);
        container = new QuestDataContainer(file.version, file.challenges ?? new List<ChallengeData>());
    }
}
