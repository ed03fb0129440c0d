/*
 * Shows or hides a loading overlay through a static Toggle. On first use it loads the
 * "LoadingCanvas" prefab from Resources, instantiates it and caches its LoadingCanvas component,
 * which then survives scene loads.
 */
using UnityEngine;

namespace Tabtale
{
    public class LoadingCanvas : MonoBehaviour
    {
        private static LoadingCanvas _instance;
        public GameObject root;
        private static LoadingCanvas Instance
        {
            get
            {
                if (_instance == null)
                {
                    Object prefab = Resources.Load("LoadingCanvas");
                    GameObject loadingCanvasGO = Instantiate(prefab) as GameObject;
                    _instance = loadingCanvasGO.GetComponent<LoadingCanvas>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public static void Toggle(bool toggle)
        {
            // Toggles only root, not the GameObject that holds this component, so the cached
            // instance stays alive while hidden.
            Instance.root.SetActive(toggle);
        }
    }
}
