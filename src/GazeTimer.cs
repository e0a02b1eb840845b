/*
 * Fills the material's _fill value from 0 to 1 over TimerLength seconds, then resets it and raises
 * OnGazeTimer. StopTimer halts the fill and resets it without raising the event.
 */
using UnityEngine;
using System.Collections;

public class GazeTimer : MonoBehaviour
{
    public float TimerLength = 1.5f;
    private Material _circleMaterial;

    public event System.Action OnGazeTimer;


    void Awake()
    {
        _circleMaterial = GetComponent<MeshRenderer>().material;
        _circleMaterial.SetFloat("_fill", 0f);
    }
    
    public void StartTimer()
    {
        StartCoroutine(GazeTimerProcedure());
    }

    public void StopTimer()
    {
        StopAllCoroutines();
        _circleMaterial.SetFloat("_fill", 0f);
    }

    IEnumerator GazeTimerProcedure()
    {
        float timer = TimerLength;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            // With TimerLength 1.5, after 0.75 s the timer is 0.75 and the fill is 1 - 0.5 = 0.5.
            float factor = 1 - timer / TimerLength;
            _circleMaterial.SetFloat("_fill", factor);

            yield return null;
        }
        
        _circleMaterial.SetFloat("_fill", 0f);

        if (OnGazeTimer != null)
            OnGazeTimer();
    }
}
