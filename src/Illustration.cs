/*
 * Shows a level's picture on a UI Image through its own material copy, and stays hidden from scene
 * start until Activate is called. Under ExecuteInEditMode the editor draws it white with black
 * emission, while play mode applies the serialized tint and emission every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Illustration : MonoBehaviour
{
    public Texture image;
    Material mat;
    [SerializeField]
    private Color imageColor = Color.white;
    [SerializeField]
    private Color imageEmision = Color.white;

    bool ignoreAwake;

    private void Awake()
    {
        // Activate sets ignoreAwake before enabling, so an object first activated from code
        // survives its own Awake.
        if(!ignoreAwake)
            gameObject.SetActive(false);
    }
    public void Start()
    {
        mat = GetComponent<UnityEngine.UI.Image>().material;
        mat.mainTexture = image;
    }

    private void OnEnable()
    {
        // Each illustration draws with its own copy, so the shared UI material is left alone.
        if (mat == null)
            GetComponent<UnityEngine.UI.Image>().material = new Material(GetComponent<UnityEngine.UI.Image>().material);
        mat = GetComponent<UnityEngine.UI.Image>().material;
        mat.mainTexture = image;
        mat.color = imageColor;
        mat.SetColor("_EmissionColor", imageEmision);
    }

    private void Update()
    {
        if(!Application.isPlaying)
        {
            mat.color = Color.white;
            mat.SetColor("_EmissionColor", Color.black);
        }
        else
        {
            mat.color = imageColor;
            mat.SetColor("_EmissionColor", imageEmision);
        }
        
    }

    public void Activate()
    {
        ignoreAwake = true;
        gameObject.SetActive(true);
    }
}
