/*
 * Holds a mission's named score entries and a score for each resource type. ScoreSum adds up the
 * named entries. appendToResourceManager sends each non-zero pillar score to
 * ResourceManager.instance as a resource delta.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceBundle
{
    public List<KeyValuePair<string, int>> scoreList;
    public int maxScore;
    public int[] ranks;

    Dictionary<WRResource.Type, int> _pillarScores;

    public ResourceBundle(List<KeyValuePair<string, int>> scoreList)
    {
        this.scoreList = scoreList;
        pillarScores = new Dictionary<WRResource.Type, int>();
    }

    /// <summary>
    /// Setting this adds 0 for each type value from 0 up to, but not including, INVALID that the
    /// dictionary lacks. After the constructor every such type has an entry. The given dictionary
    /// is filled in place.
    /// </summary>
    public Dictionary<WRResource.Type, int> pillarScores
    {
        get { return _pillarScores; }
        set
        {
            _pillarScores = value;
            for (int i = 0; i < (int)WRResource.Type.INVALID; i++)
            {
                if (!_pillarScores.ContainsKey((WRResource.Type)i))
                {
                    _pillarScores[(WRResource.Type)i] = 0;
                }
            }
        }
    }

    public int ScoreSum
    {
        get
        {
            int sum = 0;
            foreach (KeyValuePair<string, int> score in scoreList)
            {
                sum += score.Value;
            }
            return sum;
        }
    }

    public void appendToResourceManager()
    {
        foreach (KeyValuePair<WRResource.Type, int> pillar in pillarScores)
        {
            // Zero scores are skipped, so a zero entry causes no resource change and no save
            // notification.
            if (pillar.Value != 0)
            {
                ResourceManager.instance.setResourceDelta(pillar.Key, pillar.Value, "Mission", ResourceManager.GA_itemType.INVALID, true);
            }
        }
    }
}
