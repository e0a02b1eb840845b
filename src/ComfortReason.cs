/*
 * A gaze-selected option in a comfort widget. While the gaze stays on it, a coroutine fills a bar
 * over GazeTime seconds and then reports Reason to the parent widget. Ending the gaze stops the
 * fill and hides the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Britenia;

public class ComfortReason : GazeTimerUIButton
{

    public string Reason;
    public Image GazeBar;
    public ComfortWidget ParentMeter;
    public float Width = 350.0f;
    public float GazeTime = 1f;

    override public void OnGazeBegin()
    {
        base.OnGazeBegin();
        StartCoroutine(BarProcedure());
    }

    override public void OnGazeEnd()
    {
        // Stops every coroutine on this component, so an unfinished fill never reaches OnSelect.
        StopAllCoroutines();
        base.OnGazeEnd();
        SetBar(0);
    }

    void OnSelect()
    {
        ParentMeter.ReportWidgetData(Reason);
    }

    IEnumerator BarProcedure()
    {
        float t = 0;
		while(t < GazeTime)
		{
            t += Time.deltaTime;
            // p rises from 0 toward 1; for example, with GazeTime 1 and t at 0.25, p is 0.25.
            float p = t / GazeTime;
            SetBar(p);
            yield return null;
        }
        // The bar is hidden before the reason is reported.
        SetBar(0);
        OnSelect();
    }

    void SetBar(float f)
    {
        if (GazeBar == null)
            return;
        if (f <= 0)
        {
            GazeBar.enabled = false;
            return;
        }
        GazeBar.enabled = true;

        var rectTransform = GazeBar.rectTransform;
        // The fill is turned into the amount to trim from the right: at p 0.25 and Width 350,
        // offsetMax.x becomes -262.5.
        f = 1f - f;
        rectTransform.offsetMin = new Vector2(0, rectTransform.offsetMin.y);
        rectTransform.offsetMax = new Vector2(-Width * f, rectTransform.offsetMax.y);
    }
}
