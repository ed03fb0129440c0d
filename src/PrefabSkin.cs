/*
 * Serialized list of pin skins; GetSkin returns a random entry for -1 and otherwise indexes
 * directly. activatePrefab may be null, which Pin checks before using it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Configs/Prefab Config")]
public class PrefabSkin : ScriptableObject
{
    [System.Serializable]
    public struct SkinData
    {
        public GameObject prefab;
        public GameObject activatePrefab;
        public int price;
        public Color color;
    }

    [SerializeField]
    private SkinData[] m_skins;

    public SkinData[] Skins { get { return m_skins; } }

    public SkinData GetSkin(int index = -1)
    {
        if (index == -1)
        {
            return m_skins[UnityEngine.Random.Range(0, m_skins.Length)];
        }
        return m_skins[index];
    }
}
