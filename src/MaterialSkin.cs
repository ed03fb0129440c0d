/*
 * Serialized list of material skins, used by GameManager for both board and string skins.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Configs/Material Config")]
public class MaterialSkin : ScriptableObject
{
    [System.Serializable]
    public struct SkinData
    {
        public Material material;
        public int price;
        public Color skinColor;
        public Color shadowColor;
        /// <summary>
        /// Keeps data saved under the old field names.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("stringShadow")]public Color ropeShadow;
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("floorGlowColor")]public Color floorGlow;
        public Color topShadow;
        public Sprite background;
        public Sprite image;
    }

    [SerializeField]
    private SkinData[] m_skins;

    public SkinData[] Skins { get { return m_skins; } }

    /// <summary>
    /// Index -1 picks a random skin from 0 to Length - 1, as integer Random.Range excludes its
    /// maximum; any other index is used directly.
    /// </summary>
    public SkinData GetSkin(int index = -1)
    {
        if(index == -1)
        {
            return m_skins[UnityEngine.Random.Range(0, m_skins.Length)];
        }
        return m_skins[index];
    }
}
