/*
 * Gaze-driven comfort survey shown in front of a camera. ShowWidget places a prefab along the
 * camera's level forward direction and passes it the camera and distance through statics. The
 * instance grows in, waits before gaze highlighting is allowed, and raycasts from that camera each
 * frame to find the button being looked at. A mouse press reports that button's score or reason.
 * Low scores open a reason page before sending, other non-negative scores are sent with "Ok", and
 * the closing animations destroy the object, which clears the one-open-widget flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Britenia;
using Britenia.Utilities;
using Britenia.Analytics;
using System.Linq;

public class ComfortWidget : MonoBehaviour {

	public GameObject MainPage;
	public GameObject ReasonPage;
    public bool AutoCenter;
	
	private List<GameObject> _smilies;
	private List<GameObject> _reasonBoxes;

	public AnimationCurve ExpandCurve;
	public AnimationCurve CloseCurve;

	private GazeTimerUIButton _currentlyGazedAt;
	private bool _isReadyForInput;
	private float _currentDistance;
    private int _selectedComfortLevel;
	private Camera _eye;

	public Text TopText;
	public Text ReasonTopText;
	public Text BottomText;

	public Text ThankYouText;
	public Image Background;

	/// <summary>
	/// Shared by all instances. It is set by ShowWidget and cleared only in OnDestroy, so a second
	/// ShowWidget is refused while a widget exists.
	/// </summary>
	static bool _isWidgetOpen;
	private bool _canGaze;
	private bool _isRecentering; // true when re-centering animation is in progress

    /// <summary>
    /// Scores at or below this, such as 1 or 2, open the reason page; 3 and above are sent at once.
    /// </summary>
    private static int LOW_COMFORT_REASON_PROMPT_LEVEL = 2;

	/// <summary>
	/// Cosine threshold for recentering: 0.5 is cos 60 degrees, so the widget moves once it is more
	/// than 60 degrees from the view direction.
	/// </summary>
	private float RecenterCosFactor = 0.5f;
	private float RecenterRadiansPerSecond = 10f;
    /// <summary>
    /// WidgetScale multiplies by this, so a scale of 1 gives a local scale of 0.005.
    /// </summary>
    private static float GLOBAL_SCALE_FACTOR = 0.005f;
	public float InitalGazeDelay = 3; // 3 seconds

    private void Awake()
    {
        ThankYouText.enabled = false;

    	_smilies = new List<GameObject>();
    	_reasonBoxes = new List<GameObject>();

    	foreach (ComfortSmily smily in GetComponentsInChildren<ComfortSmily>())
        {
        	smily.ParentMeter = this;
        	_smilies.Add(smily.gameObject);
        }

        foreach (ComfortReason reason in GetComponentsInChildren<ComfortReason>()) {
        	reason.ParentMeter = this;
        	_reasonBoxes.Add(reason.gameObject);
        }

        ReasonPage.SetActive(false);
    }

	/// <summary>
	/// While _canGaze is false, ProcessRay still tracks the target but does not begin its gaze.
	/// Clearing afterwards makes the next frame pick the target up again and start highlighting.
	/// </summary>
	IEnumerator GazeDelay()
	{
		yield return new WaitForSeconds (InitalGazeDelay);
		_canGaze = true;
		ClearCurrentGaze ();
	}

    public float WidgetScale
    {
    	set {
    		float val = value*GLOBAL_SCALE_FACTOR;
    		transform.localScale = new Vector3(val, val, val);
    	}
    }

    private void Start()
    {
        Show(10f, 1f);
    }

    void OnDestroy()
    {
    	_isWidgetOpen = false;
    }
	
	// Update is called once per frame
	private void Update () {

		if (_isReadyForInput)
		{
			ProcessRay();


			// Selection here is by mouse button 0 on whichever button the ray last found, smilies
			// and reasons alike.
			if (Input.GetMouseButtonDown(0))
			{
				if (_currentlyGazedAt != null)
				{
					ComfortSmily smily = _currentlyGazedAt as ComfortSmily;
					if (smily != null)
					{
						ReportWidgetData(smily.Score);
					}
					ComfortReason reason = _currentlyGazedAt as ComfortReason;
					if (reason != null)
					{
						ReportWidgetData(_selectedComfortLevel, reason.Reason);
					}
				}
				

			}
		}

        if (AutoCenter)
        {
            CheckForRecenter();
        }
	}

	private void ProcessRay()
	{
        // _eye is set only by OnWidgetPrefabReady; without it, this and recentering have no
        // camera.
        Camera cam = _eye;
        // Construct the ray to the camera.
        Ray ray = new
			Ray(cam.transform.position,
			    cam.transform.forward);
        
        // Ask the physics engine to pick up any collider from using the ray.
        RaycastHit[] allHits = Physics.RaycastAll(ray, 300f);
        
        // If none found, then
        if (allHits.Length == 0)
        {
        	ClearCurrentGaze();
            return;
        }
        
        // The first hit in the array carrying a GazeTimerUIButton wins. If no hit carries one, the
        // current gaze is cleared.
        bool hitUI = false;
        // For each hit:
        foreach (RaycastHit hit in allHits)
        {
        	// Only select colliders that are "gazeable"
        	GazeTimerUIButton gazedAt = hit.transform.GetComponent<GazeTimerUIButton>();
        	if (gazedAt != null)
        	{
        		// Gaze events fire only when the target changes, so holding the gaze on one button
        		// starts its timer once.
        		if (gazedAt != _currentlyGazedAt)
        		{
        			ClearCurrentGaze();

	        		_currentlyGazedAt = gazedAt;
	    			if (_canGaze)
	    				gazedAt.OnGazeBegin();
        		}

    			hitUI = true;
    			break;
        	}
        }

        if (!hitUI)
			ClearCurrentGaze();
	}

	private void ClearCurrentGaze()
	{
		if (_currentlyGazedAt != null) {
			_canGaze = true;
			_currentlyGazedAt.OnGazeEnd ();
		}
		
		_currentlyGazedAt = null;

	}

    private void CheckForRecenter()
    {

        Camera cam = _eye;

        Vector3 directionToWidget = (transform.position - cam.transform.position);
        directionToWidget.Normalize();

        // Dot product of two unit vectors: it is 1 when the widget is dead ahead and 0.5 at 60
        // degrees off.
        float cosAngle = Vector3.Dot(directionToWidget, cam.transform.forward);

        Vector3 flatForward = cam.transform.forward;
        flatForward.y = 0.0f;
        flatForward.Normalize();

        // This runs every frame while the widget is off-centre; RecenterWidget returns at once
        // while another run is in progress.
        if (cosAngle < RecenterCosFactor)
        {
            StartCoroutine(RecenterWidget(directionToWidget, flatForward));
        }
    }

    IEnumerator RecenterWidget(Vector3 currentDir, Vector3 newDir)
    {
        if (_isRecentering)
        {
            yield break;
        }

        _isRecentering = true;
        Camera cam = _eye;

        // At rate 0.6, t reaches 1 after about 1.67 seconds. The target is the camera's current
        // level forward on each frame, so it follows head turns, and the last step snaps exactly
        // onto it.
        const float rate = 0.6f;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * rate;

            SetPositionFromVector(Vector3.Lerp(currentDir, Flatten(cam.transform.forward), t));
            yield return null;
        }

        SetPositionFromVector(Flatten(cam.transform.forward));

        _isRecentering = false;
    }

    Vector3 Flatten(Vector3 vec)
    {
        vec.y = 0f;
        vec.Normalize();
        return vec;
    }

    void SetPositionFromVector(Vector3 vector)
    {
        Camera cam = _eye;
        Vector3 newPos = cam.transform.position + vector * _currentDistance;
        transform.position = newPos;
        transform.forward = vector;
    }

    public void Show(float distance, float scale)
    {
		StartCoroutine (Expand());
    }

	/// <summary>
	/// Target is the camera position plus its forward with y removed, times distance. For distance
	/// 10 and a camera at the origin facing along +z, tilted up or down, the widget lands at (0, 0,
	/// 10).
	/// </summary>
	public static void ShowWidget(float distance, float scale, Camera eye)
	{
        if (_isWidgetOpen)
        {
            Debug.LogWarning("The comfort meter widget is already open");
            return;
        }

        _isWidgetOpen = true;
        _lastCamera = eye;
        _lastDistance = distance;

        Vector3 camForward = eye.transform.forward;
        camForward.y = 0.0f;
        camForward.Normalize();

        Vector3 position = eye.transform.position + camForward * distance;

        AsyncPrefabFromResource.Instantiate("Britenia/ComfortWidgetPrefab", position, Quaternion.identity, OnWidgetPrefabReady);
	}

    private static float _lastDistance;
    private static Camera _lastCamera;

    static void OnWidgetPrefabReady(GameObject obj)
    {
        // Facing comes from the first enabled camera not named CardboardHead, which need not be
        // the camera stored in _eye. First throws if no such camera exists.
        Transform camTransform = Object.FindObjectsOfType<Camera>().Where(c => c.enabled)
                                                                   .Where(c => c.name != "CardboardHead")
                                                                   .First()
                                                                   .transform;

        obj.transform.forward = (obj.transform.position - camTransform.position).normalized;
        ComfortWidget widget = obj.GetComponent<ComfortWidget>();
        widget._currentDistance = _lastDistance;
        widget._eye = _lastCamera;
    }

	IEnumerator Expand()
	{
		float seconds = 0;

		float scale = 0;

        WidgetScale = scale;

		// The curve is sampled at elapsed seconds until it reaches 1, so the loop ends only if the
		// curve's values reach 1.
		while (scale < 1)
		{
			seconds += Time.deltaTime;

			scale = ExpandCurve.Evaluate(seconds);

            WidgetScale = scale;

            yield return null;
		}

        WidgetScale = 1f;
		// Input opens when the grow-in finishes; gaze highlighting waits a further
		// InitalGazeDelay.
		_isReadyForInput = true;
		StartCoroutine (GazeDelay ());
	}

	/// <summary>
	/// Timing: the smilies collapse over 1 s. From 0.85 s the thank-you text fades in and the two
	/// texts roll away. The window then closes over a further 1 s, starting at about 2.35 s.
	/// </summary>
	IEnumerator Close()
	{
		yield return null;

		// hide smilies
		StartCoroutine(CollapseObjects(_smilies, 1f));
		yield return new WaitForSeconds(0.85f);

		Color textColor = ThankYouText.color;
		textColor.a = 0;

		ThankYouText.color = textColor;
		ThankYouText.enabled = true;

		StartCoroutine(RollText(TopText, 30f, 1f, 1f));
		StartCoroutine(RollText(BottomText, -30f, -1f, 1f));

		StartCoroutine(FadeText(ThankYouText, new Color(1f, 1f, 1f, 1f), 0.5f));

		yield return new WaitForSeconds (1.5f);
		StartCoroutine (CloseWholeWindow (1f));
	}

    /// <summary>
    /// Input stays off for the 2 s of this transition and reopens only once the reason boxes have
    /// grown in.
    /// </summary>
    IEnumerator TransistionToReasonScreen()
    {
        StartCoroutine(CollapseObjects(_smilies, 1f));
        StartCoroutine(RollText(TopText, 30f, 1f, 1f));

        yield return new WaitForSeconds(1f);
        MainPage.SetActive(false);
        ReasonPage.SetActive(true);
        StartCoroutine(ShowObjects(_reasonBoxes, 1f));

        yield return new WaitForSeconds(1f);
    	_isReadyForInput = true;
    }


    IEnumerator CloseReasonScreen(){
		StartCoroutine(CollapseObjects(_reasonBoxes, 1f));
		yield return new WaitForSeconds(0.85f);

		Color textColor = ThankYouText.color;
		textColor.a = 0;

		ThankYouText.color = textColor;
		ThankYouText.enabled = true;

		StartCoroutine(RollText(ReasonTopText, 30f, 1f, 1f));
		StartCoroutine(RollText(BottomText, -30f, -1f, 1f));

		StartCoroutine(FadeText(ThankYouText, new Color(1f, 1f, 1f, 1f), 0.5f));

		yield return new WaitForSeconds (1.5f);
		StartCoroutine (CloseWholeWindow (1f));
    }



    IEnumerator CloseWholeWindow(float duration)
	{
		// Background alpha falls linearly from its starting value to 0 over duration. The scale
		// follows CloseCurve at the elapsed time, not at the 0..1 factor.
		float baseAlpha = Background.color.a;

		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			float factor = t / duration;

            WidgetScale = CloseCurve.Evaluate(t);

			Color bColor = Background.color;
			bColor.a = baseAlpha*(1 - factor);
			Background.color = bColor;
			yield return null;
		}

		Destroy(gameObject);
	}

	IEnumerator RollText(Text text, float distance, float direction, float duration)
	{
		Vector2 textPos = text.rectTransform.anchoredPosition;
		float startY = textPos.y;

		Color textColor = text.color;

		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			float factor = t / duration;


			// Offset and tilt grow with elapsed time, so with duration 1 the text ends 30 units
			// away and turned 90 degrees.
			textPos.y = startY + t*distance;
			text.rectTransform.anchoredPosition = textPos;

			text.rectTransform.localRotation = Quaternion.Euler(t*90f*direction, 0, 0);

			// Alpha stays 1 for the first half and then falls to 0: at factor 0.75 it is 2 - 1.5 =
			// 0.5.
			textColor.a = Mathf.Clamp01(2f - 2f*factor);
			text.color = textColor;

			yield return null;
		}

		text.enabled = false;
	}

	IEnumerator FadeText(Text text, Color targetColor, float duration)
	{
		Color startColor = text.color;

		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			float factor = t / duration;

			text.color = Color.Lerp(startColor, targetColor, factor);

			yield return null;
		}

		text.color = targetColor;
	}

	/// <summary>
	/// Image components are gathered once. Each frame, all objects scale and the images fade
	/// linearly from 1 toward 0, and no final value is set after the loop.
	/// </summary>
	IEnumerator CollapseObjects(IEnumerable<GameObject> objs, float duration)
	{
		float t = 0f;

		List<Image> images = new List<Image>();
		foreach (GameObject o in objs)
		{
			Image image = o.GetComponent<Image>();
			if (image != null)
				images.Add(image);
		}

		while (t < duration)
		{
			t += Time.deltaTime;
			float factor = t / duration;

			float scale = 1f - factor;
			Vector3 newScale = new Vector3(scale, scale, scale);

			foreach (GameObject o in objs)
			{
				o.transform.localScale = newScale;
			}

			foreach (Image i in images)
			{
				Color iColor = i.color;
				iColor.a = 1f - factor;
				i.color = iColor;
			}

			yield return null;
		}

	}

	IEnumerator ShowObjects(IEnumerable<GameObject> objs, float duration)
	{
		float t = 0f;

		List<Image> images = new List<Image>();
		foreach (GameObject o in objs)
		{
			Image image = o.GetComponent<Image>();
			if (image != null)
				images.Add(image);
		}

		while (t < duration)
		{
			t += Time.deltaTime;
			float factor = t / duration;

			float scale = factor;
			Vector3 newScale = new Vector3(scale, scale, scale);

			foreach (GameObject o in objs)
			{
				o.transform.localScale = newScale;
			}

			foreach (Image i in images)
			{
				Color iColor = i.color;
				iColor.a = factor;
				i.color = iColor;
			}

			yield return null;
		}

	}

	IEnumerator CloseFast()
	{
		float baseAlpha = Background.color.a;
		
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			
			WidgetScale = CloseCurve.Evaluate(t);
			
			Color bColor = Background.color;
			bColor.a = baseAlpha*(1 - t);
			Background.color = bColor;
			yield return null;
		}
		
		Destroy(gameObject);
	}


	/// <summary>
	/// Remembers the score for the reason page, then picks a path. A negative score closes fast
	/// without sending, 0 to 2 opens the reason page, and higher scores are sent with "Ok". Every
	/// path turns off input and ends the current gaze, so clicks during the animation are ignored.
	/// </summary>
	public void ReportWidgetData(int comfort)
	{
        _selectedComfortLevel = comfort;

        if (comfort < 0){
            _isReadyForInput = false;
            ClearCurrentGaze();
            StartCoroutine(CloseFast());
            return;
        }

        if (comfort <= LOW_COMFORT_REASON_PROMPT_LEVEL)
        {
            _isReadyForInput = false;
            ClearCurrentGaze();
            StartCoroutine(TransistionToReasonScreen());
            return;
        }

		TransmitData (comfort, "Ok");
    	_isReadyForInput = false;
    	ClearCurrentGaze ();
		StartCoroutine (Close ());
	}

	public void ReportWidgetData(int comfort, string reason)
	{
		TransmitData (comfort, reason);
		_isReadyForInput = false;
		ClearCurrentGaze ();
		StartCoroutine (CloseReasonScreen ());
	}

    public void ReportWidgetData(string reason)
    {
        TransmitData(_selectedComfortLevel, reason);
        _isReadyForInput = false;
        ClearCurrentGaze();
        StartCoroutine(CloseReasonScreen());
    }

	private void TransmitData(int comfort, string reason)
	{
		BriteniaSDK.UnityInterfaceClass.CallStatic ("SubmitComfortRating", comfort, reason);
	}

}
