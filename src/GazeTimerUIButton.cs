/*
 * Scales a button between BaseScale and HighlightScale while it is gazed at, and drives an
 * optional child GazeTimer. A finished gaze timer raises OnGazeTrigger, a press raises
 * OnTapTrigger, and either one then raises OnTrigger.
 */
using UnityEngine;
using System.Collections;

public class GazeTimerUIButton : MonoBehaviour
{
	public float BaseScale = 1;
	public float HighlightScale = 1.15f;
	
    public float AnimRate = 2f;
    private float animPos = 0f;
	
    public event System.Action OnTrigger;
    public event System.Action OnGazeTrigger;
    public event System.Action OnTapTrigger;
    
    protected RectTransform _rectTx;

    protected float CurrentScale
    {
    	set {
    		transform.localScale = new Vector3(value, value, value);
    	}
    }
    
	void Awake()
	{
		_rectTx = GetComponent<RectTransform>();
		GazeTimer gazeTimer = GetComponentInChildren<GazeTimer>();
		if (gazeTimer != null)
		{
			gazeTimer.OnGazeTimer += OnGazeTimerFinished;
			_gazeTimer = gazeTimer;
		}
	}

	protected GazeTimer _gazeTimer;

	//gaze callback
    public virtual void OnGazeBegin()
    {
		// Stopping running animations first keeps Grow and Shrink from fighting. Both move the
		// shared animPos, so a reversal starts from the current scale.
		StopAllCoroutines();
		StartCoroutine(Grow());
		if (_gazeTimer != null)
			_gazeTimer.StartTimer();
	}

    public virtual void OnGazeEnd()
    {
		StopAllCoroutines();
		StartCoroutine(Shrink());
		if (_gazeTimer != null)
			_gazeTimer.StopTimer();
	}
    
	public void OnGazeTimerFinished()
    {
		if (OnGazeTrigger != null)
			OnGazeTrigger();
		if (OnTrigger != null)
			OnTrigger();
	}
    
    IEnumerator Grow()
    {
		while (animPos < 1f)
		{
			yield return null;
			// At AnimRate 2 a full grow or shrink takes 0.5 s. The value may overshoot in the last
			// frame and is snapped to the end afterwards.
			animPos += Time.deltaTime*AnimRate;

			SetScaleAndPopoutFromAnimPos(animPos);
		}
		animPos = 1f;
		SetScaleAndPopoutFromAnimPos(animPos);
	}
    
    IEnumerator Shrink()
    {

		while (animPos > 0f)
		{
			yield return null;
			animPos -= Time.deltaTime*AnimRate;
			SetScaleAndPopoutFromAnimPos(animPos);
		}
		animPos = 0f;
		SetScaleAndPopoutFromAnimPos(animPos);
	}

    void SetScaleAndPopoutFromAnimPos(float animPos)
    {
		// Mathf.Lerp clamps its factor to 0..1.
		CurrentScale = Mathf.Lerp(BaseScale, HighlightScale, animPos);
	}
    
    public void OnPress()
    {
        if(OnTapTrigger != null)
        {
            OnTapTrigger();
        }

        if(OnTrigger != null)
        {
            OnTrigger();
        }
    }
}
