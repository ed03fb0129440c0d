/// <summary>
/// A serializable reference to a scene asset.
/// </summary>
[System.Serializable]
public class SceneField
{
}
