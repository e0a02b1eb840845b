/*
 * A gaze-selected face in a comfort widget: it gives its gaze timer a material in its own colour,
 * and when triggered it reports Score to the parent widget.
 */
using UnityEngine;
using Britenia;

public class ComfortSmily : GazeTimerUIButton
{
    public ComfortWidget ParentMeter;
    public int Score;
    public Color GazeColor;

    /// <summary>
    /// A new Material is copied from the renderer's material so that setting GazeColor affects only
    /// this face's timer.
    /// </summary>
    private void Awake()
    {
        _rectTx = GetComponent<RectTransform>();
        _gazeTimer = GetComponentInChildren<GazeTimer>();
        if (_gazeTimer != null)
        {
            _gazeTimer.OnGazeTimer += OnGazeTimerFinished;
            var mr = _gazeTimer.GetComponent<MeshRenderer>();
            var newmtrl = new Material(mr.material);
            newmtrl.SetColor("_finalColor", GazeColor);
            mr.material = newmtrl;
        }
        OnTrigger += () => ParentMeter.ReportWidgetData(Score);
    }
}
