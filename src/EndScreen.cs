/*
 * Shows the level-complete screen when the scene's CompletionVerifier raises LevelComplete: a
 * success haptic if enabled, LevelManager notified, previous button hidden, illustration shown and
 * the Level object hidden.
 */
using UnityEngine;

public class EndScreen : MonoBehaviour
{
    public Illustration illustration;
    [SerializeField]
    private GameObject prevButton;

    private void Start()
    {
        CompletionVerifier verifier = FindObjectOfType<CompletionVerifier>();

        if(verifier)
        {
            // Removing first leaves exactly one subscription.
            verifier.LevelComplete.RemoveListener(ShowEndScreen);
            verifier.LevelComplete.AddListener(ShowEndScreen);

        }
    }

    public void ShowEndScreen() {

        if (PlayerPrefs.GetInt("Haptics", 1) == 1)
            Vibrations.SuccessVibration();

        GetComponent<LevelManager>().LevelCompleted();
        prevButton.gameObject.SetActive(false);
        illustration.Activate();
        GameObject.Find("Level")?.SetActive(false);
    }
}
