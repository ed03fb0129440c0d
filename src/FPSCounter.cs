/*
 * Shows frames per second on the attached TextMeshPro label. The colour comes from the current
 * frame alone, while the number is the mean of a ring buffer holding the last sampleCount frame
 * times.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class FPSCounter : MonoBehaviour
{
    private TextMeshProUGUI label;
    private float[] lastFrameTimes;
    private int index;

    public int sampleCount = 60;

    private void Awake()
    {
        // The buffer size is fixed here, so changing sampleCount after Awake has no effect.
        lastFrameTimes = new float[sampleCount];
        label = GetComponent<TextMeshProUGUI>();
    }

    private void Update()
    {
        var fps = 1 / Time.deltaTime;
        if (fps > 60)
        {
            label.color = Color.green;
        }
        else if (fps > 30)
        {
            label.color = Color.yellow;
        }
        else
        {
            label.color = Color.red;
        }

        label.text = GetAverageFps().ToString("#");
    }

    private float GetAverageFps()
    {
        lastFrameTimes[index] = Time.deltaTime;
        index++;
        if (index >= lastFrameTimes.Length)
        {
            index = 0;
        }

        // Until the buffer fills, unwritten slots hold zero and lower the mean time: with 60 slots
        // and 30 frames of 0.02 s, the mean is 0.01 s, shown as 100.
        return 1f / (lastFrameTimes.Sum() / lastFrameTimes.Length);
    }
}
