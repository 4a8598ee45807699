using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The creator's bases, decorations and their colours, read from Resources/CreateData.json on first
/// use. The dictionaries index the lists by name.
/// </summary>
[Serializable]
public class CreateData {
    static CreateData instance;

    public static CreateData Instance {
        get {
            if(instance == null) {
                instance = Load();
            }
            return instance;
        }
    }

    public List<CreateElementData> protos = new List<CreateElementData>();
    public List<CreateColorData> protoColors = new List<CreateColorData>();
    public List<CreateElementData> decos = new List<CreateElementData>();
    public List<CreateColorData> decoColors = new List<CreateColorData>();

    [NonSerialized]
    public Dictionary<string, CreateElementData> allProtos;
    [NonSerialized]
    public Dictionary<string, CreateColorData> allProtoColors;
    [NonSerialized]
    public Dictionary<string, CreateElementData> allDecos;
    [NonSerialized]
    public Dictionary<string, CreateColorData> allDecoColors;

    static CreateData Load() {
        TextAsset asset = Resources.Load<TextAsset>("CreateData");
        CreateData data = JsonUtility.FromJson<CreateData>(asset.text);
        data.BuildIndex();
        return data;
    }

    void BuildIndex() {
        allProtos = new Dictionary<string, CreateElementData>();
        allProtoColors = new Dictionary<string, CreateColorData>();
        allDecos = new Dictionary<string, CreateElementData>();
        allDecoColors = new Dictionary<string, CreateColorData>();

        foreach(CreateElementData e in protos) {
            e.OnLoaded();
            allProtos[e.elementName] = e;
        }
        foreach(CreateColorData c in protoColors) {
            allProtoColors[c.colorName] = c;
        }
        foreach(CreateElementData e in decos) {
            e.OnLoaded();
            allDecos[e.elementName] = e;
        }
        foreach(CreateColorData c in decoColors) {
            allDecoColors[c.colorName] = c;
        }
    }

    /// <summary>
    /// The bases, then the decorations.
    /// </summary>
    IEnumerable<CreateElementData> Elements {
        get {
            foreach(CreateElementData e in protos) {
                yield return e;
            }
            foreach(CreateElementData e in decos) {
                yield return e;
            }
        }
    }

    public void ZeroAllCosts() {
        foreach(CreateElementData e in Elements) {
            e.cost = 0;
        }
    }

    /// <summary>
    /// Sum of the costs of all bases and decorations, bought or not.
    /// </summary>
    public int GetTotalCost() {
        int total = 0;
        foreach(CreateElementData e in Elements) {
            total += e.cost;
        }
        return total;
    }

    /// <summary>
    /// Marks every base and decoration bought and every quest-locked one unlocked, as for a player
    /// who had them all before purchases and quest rewards existed. Time locks are left alone.
    /// </summary>
    public void UnlockAll() {
        foreach(CreateElementData e in Elements) {
            e.MarkPurchased();
            e.QuestUnlock();
        }
    }
}
