/*
 * Plays pin hints for the ropes under this object. StartHints first stops any earlier run. A
 * coroutine then returns every rope at once, waits until all of them finish, and turns on hints
 * for some pins of each rope one after another, 0.1 seconds apart. StopHints halts the coroutines
 * and deactivates each rope's pins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HintSystem : MonoBehaviour
{

    PullRope[] allRopes;

    /// <summary>
    /// Lets StopHints do nothing when no hint run is active.
    /// </summary>
    private bool isOn;

    void Start ()
	{
		allRopes = GetComponentsInChildren<PullRope>();
	}

	public void StartHints()
	{
        StopHints();

        isOn = true;
        StartCoroutine(Hinting());
    }

	public void StopHints()
	{
        if (isOn == false)
            return;

        isOn = false;
        // Stops Hinting and also every rope-return coroutine, since those were started on this
        // component.
        StopAllCoroutines();

		for (int i = 0; i < allRopes.Length; i++)
		{
			var rope = allRopes[i];

			for (int j = 0; j < rope.requiredPins.Count; j++)
			{
				var pinTransform = rope.requiredPins[j];
                var pin = pinTransform.GetComponent<Pin>();

				if(pin)
					pin.DeactivatePin(rope);
			}
		}
	}

	IEnumerator Hinting()
    {
        var wait = new WaitForSeconds(.1f);

        var runningCoroutines = new List<Coroutine>(allRopes.Length);

		for (int i = 0; i < allRopes.Length; i++)
		{			
			var rope = allRopes[i];
			var ropeCoroutine = StartCoroutine(rope.ReturnRope());

			runningCoroutines.Add(ropeCoroutine);
		}

		// Yields each Coroutine in turn, so it resumes only after every rope return has finished.
		foreach (var coroutine in runningCoroutines)
		{
			yield return coroutine;
		}
        
        for (int i = 0; i < allRopes.Length; i++)
        {
            var rope = allRopes[i];

            // Only indices from 1 up to half the pin count, exclusive. With 6 pins, pins 1 and 2
            // get hints; with 3 or fewer pins none do.
            for (int j = 1; j < rope.requiredPins.Count / 2; j++)
            {
                var pinTransform = rope.requiredPins[j];
                var pin = pinTransform.GetComponent<Pin>();

                if (pin)
                    pin.ActivateHint();

                yield return wait;
            }
        }
    }
}
