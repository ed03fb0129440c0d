using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Checks for a solved level each time a rope is released, and raises LevelComplete only when every
/// rope is docked and the ropes cover every pin collider.
/// </summary>
public class CompletionVerifier : MonoBehaviour
{
    private PullRope[] allRopes;
    public UnityEvent LevelComplete;
    
    [SerializeField]
    int checkBetweenPoints = 1;

    void Start()
    {
        // Collect all the ropes in the level
        allRopes = this.GetComponentsInChildren<PullRope>();
        
        // Subscribe to the OnMouseRelease event of all the ropes
        foreach (PullRope rope in allRopes)
        {
            rope.OnMouseRelease.AddListener(CheckWin);
        }
    }

    void OnDestroy()
    {
        // OnDestroy can run without Start having run, which leaves allRopes unset.
        if (allRopes == null) return;
        
        // Unsubscribe from the OnMouseRelease event of all the ropes
        foreach (PullRope rope in allRopes)
        {
            rope.OnMouseRelease.RemoveListener(CheckWin);
        }
    }

    // Responds to the OnMouseRelease event of all the ropes
    void CheckWin()
    {
        // Check if all ropes are docked
        foreach (PullRope rope in allRopes)
        {
            // One undocked rope ends the check before any raycasts are made.
            if (!rope.IsDocked) return;
        }
        
        // Then check if the win condition is fulfilled
        if (WinVerification())
        {
            if (LevelComplete != null)
            {
                LevelComplete.Invoke();
            }
        }
    }

    bool WinVerification()
    {
        // Find the colliders of the pins object in the scene
        var pins = GameObject.Find("Pins");
        // Only colliders on the Pins object itself count, not those on its children.
        var pinColliders = pins.GetComponents<Collider>();
        var verifiedColliders = new List<Collider>();
        
        foreach (PullRope rope in allRopes)
        {
            // Check if all the required pins are on
            var requiredPins = rope.requiredPins;
            foreach (Transform pin in requiredPins)
            {
                if (!pin.GetComponent<Pin>().IsOn)
                {
                    return false;
                }
            }

            var linePoints = new List<Vector3>(rope.ConnectedPoints);

            // The bound uses the original point count, so i and i + 1 always index original
            // points, while the samples are added after them.
            for (int i = 0; i < rope.ConnectedPoints.Length - 1; i++)
            {
                for (float j = 1; j <= checkBetweenPoints; j++)
                {
                    // Evenly spaced samples inside each segment: with 1 the alpha is 0.5; with 3
                    // the alphas are 0.25, 0.5 and 0.75.
                    float alpha = 1f / (1 + checkBetweenPoints) * j;
                    var checkPoint = Vector3.Lerp(linePoints[i], linePoints[i + 1], alpha);
                    linePoints.Add(checkPoint);
                }
            }
            
            // Collect the colliders the rope passes through
            foreach (Vector3 point in linePoints)
            {
                Debug.DrawLine(point, point + Vector3.forward, Color.yellow, 2f);
                // The ray starts half a unit behind the point and casts along forward, so it
                // passes through the point's depth.
                var hits = Physics.RaycastAll(point - Vector3.forward / 2f,Vector3.forward,Mathf.Infinity,LayerMask.GetMask("WinCheck"));
                // A single sample point that hits nothing fails the whole level.
                if (hits == null || hits.Length == 0)
                {
                    return false;
                }

                foreach (var hit in hits)
                {
                    if (hit.collider != null)
                    {
                        // Several ropes can hit the same pin, so each collider is recorded once.
                        if (!verifiedColliders.Contains(hit.collider))
                        {
                            verifiedColliders.Add(hit.collider);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        // Every pin collider must be crossed by at least one rope.
        foreach (var pinCollider in pinColliders)
        {
            if (!verifiedColliders.Contains(pinCollider)) return false;
        }

        return true;
    }
}
