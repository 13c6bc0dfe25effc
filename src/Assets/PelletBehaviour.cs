/*
 * Puts a pellet at a random X/Z spot at height 1 when it is created and whenever it hits another
 * pellet.
 */
using System;
using UnityEngine;

public class PelletBehaviour : MonoBehaviour
{
    // Awake is called once when the MonoBehaviour is created
    void Awake()
    {
        SetPosition();
    }

    public void SetPosition() {
        // The integer Range(0, 2) yields 0 or 1, so each axis gets a magnitude in [0.5, 48) with a
        // random sign.
        transform.localPosition = new Vector3(
            UnityEngine.Random.Range(0.5f, 48) * (UnityEngine.Random.Range(0, 2) * 2 - 1),
            1,
            UnityEngine.Random.Range(0.5f, 48) * (UnityEngine.Random.Range(0, 2) * 2 - 1)
        );
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Pellet"))
        {
            SetPosition();
        }
    }
}
