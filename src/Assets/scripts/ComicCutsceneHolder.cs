/*
 * Loads every comic cutscene definition from the Config/Cutscenes JSON resource into a dictionary
 * keyed by cutscene id, and serves them through getData. Each JSON row is either a sound row whose
 * ID has the form cutscene_id/sound, or an element row of the form cutscene_id/imageN/name.
 * Element rows append one value to every parallel list of image N, which keeps those lists aligned
 * by index. Only one holder survives as the static instance. Loading runs in Start, so getData
 * returns null and logs a warning for any lookup made before then.
 */
using DarkTonic.MasterAudio;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class ComicCutsceneHolder : MonoBehaviour
{
    public static ComicCutsceneHolder instance = null;

    Dictionary<string, ComicCutsceneData> comicCutsceneDataList = new Dictionary<string, ComicCutsceneData>();

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.LogErrorFormat("Destroying second CutsceneHolder {0}", name);
            // A duplicate holder is destroyed at once, so the first one keeps its data and its
            // instance slot.
            DestroyImmediate(gameObject);
        }
    }

    // Use this for initialization
    void Start ()
    {
        loadCutscenesData("Config/Cutscenes");
	}

    void loadCutscenesData(string fileName)
    {
        //The stuff with gamedata
        TextAsset targetFile = Resources.Load<TextAsset>(fileName);

        // The file must be a JSON array of row objects; each row is handled on its own, and a row
        // with a malformed ID is logged and skipped.
        JsonData[] jsonFile = JsonMapper.ToObject<JsonData[]>(targetFile.text);
        for (int i = 0; i < jsonFile.Length; ++i)
        {
            string ID = string.Empty;
            WRUtil.TryGetString(jsonFile[i], "ID", ref ID);
            // Example: "intro/image2/text1" splits into three parts: cutscene "intro", image
            // "image2", element "text1".
            string[] ids = ID.Split('/');
            // Check counts
            if (ids.Length != 3)
            {
                // Two-part IDs are accepted only as sound rows; any other part count is rejected.
                if (ids.Length != 2 || ids[1] != "sound")
                {
                    Debug.LogErrorFormat("Wrong cutscene id format: {0}\nThe right format is f.e.: cutscene_id/image1/text1 or \nThe right format is f.e.: cutscene_id/sound", ID);
                    continue;
                }
            }
            // A cutscene entry is created on the first row that names it, whatever kind that row
            // is.
            if (!comicCutsceneDataList.ContainsKey(ids[0]))
                comicCutsceneDataList.Add(ids[0], new ComicCutsceneData());
            // A sound name is stored only if MasterAudio knows the group; a later valid sound row
            // for the same cutscene replaces it.
            if (ids[1] == "sound")
            {
                string soundPath = null;
                WRUtil.TryGetString(jsonFile[i], "Text", ref soundPath);
                if (!MasterAudio.SoundGroupExists(soundPath))
                {
                    Debug.LogErrorFormat("Sound doesn't exist in cutscene {0}: {1}", ID, soundPath);
                }
                else
                    comicCutsceneDataList[ids[0]].sound = soundPath;
            }
            else
            {
                int imageIndex = 0;
                // Drops the first five characters of the image part and parses the rest, e.g.
                // "image3" gives 3.
                if (!int.TryParse(ids[1].Remove(0, 5), out imageIndex))
                {
                    Debug.LogErrorFormat("Wrong cutscene image id format: {0}\nThe right format is f.e.: cutscene_id/image1/text1 or \nThe right format is f.e.: cutscene_id/sound", ID);
                    continue;
                }
                // Pads byImages so image N exists at index N - 1. Example: with 1 image stored,
                // image3 adds 2 more, giving a count of 3; rows may come in any image order.
                while (comicCutsceneDataList[ids[0]].byImages.Count < imageIndex)
                    comicCutsceneDataList[ids[0]].byImages.Add(new ComicCutsceneData.ByImage());
                string txt = string.Empty;
                List<float> anchor = new List<float>();
                List<float> pivot = new List<float>();
                List<float> leg = new List<float>();
                // Defaults set before the optional field reads below.
                float inTime = 0;
                float outTime = 1.00f;
                int fontSize = 18;
                int maxCharacterPerRow = 45;
                WRUtil.TryGetString(jsonFile[i], "Text", ref txt);
                WRUtil.TryGetFloatArray(jsonFile[i], "Anchor", ref anchor, ",");
                WRUtil.TryGetFloatArray(jsonFile[i], "Pivot", ref pivot, ",");
                WRUtil.TryGetFloatArray(jsonFile[i], "Leg", ref leg, ",");
                WRUtil.TryGetFloat(jsonFile[i], "In Time", ref inTime);
                WRUtil.TryGetFloat(jsonFile[i], "Out Time", ref outTime);
                WRUtil.TryGetInt(jsonFile[i], "Font Size", ref fontSize);
                WRUtil.TryGetInt(jsonFile[i], "Max Character Per Row", ref maxCharacterPerRow);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].texts.Add(txt);
                // Anchor and pivot need exactly two numbers; any other count falls back to (0, 0),
                // while a missing or malformed leg is stored as null.
                if (anchor.Count == 2)
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].anchors.Add(new Vector2(anchor[0], anchor[1]));
                else
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].anchors.Add(new Vector2(0, 0));
                if (pivot.Count == 2)
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].pivots.Add(new Vector2(pivot[0], pivot[1]));
                else
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].pivots.Add(new Vector2(0, 0));
                if (leg.Count == 2)
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].legAnchors.Add(new Vector2(leg[0], leg[1]));
                else
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].legAnchors.Add(null);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].inTimes.Add(inTime);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].outTimes.Add(outTime);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].fontSizes.Add(fontSize);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].maxCharacterPerRow.Add(maxCharacterPerRow);
                // Element names starting with "text" become Text elements; every other name is
                // treated as a Prefab.
                if (ids[2].StartsWith("text"))
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].types.Add(ComicCutsceneData.Type.Text);
                else
                    comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].types.Add(ComicCutsceneData.Type.Prefab);
                comicCutsceneDataList[ids[0]].byImages[imageIndex - 1].names.Add(ids[2]);
            }
        }
    }
    
    public ComicCutsceneData getData(string name)
    {
        if (comicCutsceneDataList.ContainsKey(name))
            return comicCutsceneDataList[name];

        Debug.LogWarning("Comic Cutscene data not found: " + name);
        return null;
    }
}
