/*
 * Level configuration asset: an ordered list of groups, each with a requiredLevels count and its
 * own ordered list of levels naming a scene, an illustration sprite and ad and VIP flags.
 * GameManager reads AllGroups.Count to know how many "Level" progress keys exist.
 */
using System;
using Malee;
using UnityEngine;

[CreateAssetMenu(menuName = "Levels Config")]
public class LevelData : ScriptableObject
{
    [Serializable]
    public struct GroupData
    {
        public int requiredLevels;
        [Reorderable(paginate = false, sortable = false)]
        public LevelConfigWrapper AllLevels;

        [Serializable]
        public class LevelConfigWrapper : ReorderableArray<LevelConfig>
        {
        }

        [Serializable]
        public class LevelConfig
        {
            public SceneField scene;
            public Sprite illustration;
            public bool requiresAd;
            public bool isVIP;
        }
    }

    [Serializable]
    public class GroupDataWrapper : ReorderableArray<GroupData>
    {
    }

    [Reorderable(paginate = false, sortable = false)]
    public GroupDataWrapper AllGroups;
}
