using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Player")]
public class ComfortWidgetTests
{
    /// <summary>
    /// Opens the widget 2 units in front of the camera and lets it expand while the camera looks
    /// down at the floor, so that no gaze ends the initial delay early.
    /// </summary>
    private static ComfortWidget Open()
    {
        Game.Camera.transform.position = Vector3.zero;
        Game.Camera.transform.rotation = Quaternion.identity;
        // Clears the native log so that Ratings() sees only this test's submissions.
        Game.Native.Clear();
        ComfortWidget.ShowWidget(2f, 1f, Game.Camera);
        Game.Camera.transform.rotation = Quaternion.Euler(30, 0, 0);
        Game.Seconds(1);
        return Object.FindObjectsOfType<ComfortWidget>().Single();
    }

    private static string[] Ratings()
    {
        return Game.Native.Where(c => c.StartsWith("SubmitComfortRating")).ToArray();
    }

    private static ComfortSmily Smily(int score)
    {
        return Object.FindObjectsOfType<ComfortSmily>().Single(s => s.Score == score);
    }

    private static void LookAt(Component target)
    {
        Game.Camera.transform.forward = target.transform.position - Game.Camera.transform.position;
    }

    private static void Tap()
    {
        Player.Tap();
        Game.Seconds(0.1f);
    }

    [Fact]
    public void GazingAtAHighScore_SendsItWithOk_ThenTheWidgetIsDestroyed()
    {
        var widget = Open();
        LookAt(Smily(4));
        Game.Seconds(2);
        // Two seconds of gaze is not yet a choice, but five seconds is.
        Assert.Empty(Ratings());
        Game.Seconds(3);
        Assert.Equal(new[] { "SubmitComfortRating(4, Ok)" }, Ratings());
        Game.Seconds(4);
        // The overloaded == makes a destroyed widget equal null.
        Assert.True(widget == null);
    }

    [Fact]
    public void ALowScore_TurnsToTheReasonPage_WhereATappedReasonIsSentWithTheScore()
    {
        var widget = Open();
        LookAt(Smily(1));
        Tap();
        Game.Seconds(2.5f);
        // The low score turns to the reason page instead of sending a rating.
        Assert.False(widget.MainPage.activeSelf);
        Assert.Empty(Ratings());
        LookAt(Object.FindObjectsOfType<ComfortReason>().Single(r => r.Reason == "Eye strain"));
        Tap();
        // The reason is sent within the tap's tenth of a second, together with the earlier score.
        Assert.Equal(new[] { "SubmitComfortRating(1, Eye strain)" }, Ratings());
        Game.Seconds(4);
        Assert.True(widget == null);
    }

    [Fact]
    public void ASecondShowWidgetOnlyWarns_ANegativeScoreClosesSendingNothing_ThenItOpensAgain()
    {
        var widget = Open();
        ComfortWidget.ShowWidget(2f, 1f, Game.Camera);
        Game.Seconds(1);
        // The second call adds no widget.
        Assert.Single(Object.FindObjectsOfType<ComfortWidget>());

        Smily(-1).OnPress();
        Game.Seconds(1.5f);
        Assert.True(widget == null);
        Assert.Empty(Ratings());

        // A widget opens again after the first has closed. It is then closed, so none is left in
        // the shared scene.
        Open();
        Smily(-1).OnPress();
        Game.Seconds(1.5f);
    }

    [Fact]
    public void WithAutoCenter_LookingAwayGlidesTheWidgetBackInFront()
    {
        var widget = Open();
        Game.Camera.transform.rotation = Quaternion.Euler(0, 90, 0);
        Game.Seconds(2);
        var toWidget = (widget.transform.position - Game.Camera.transform.position).normalized;
        // A dot above 0.99 puts the widget within about 8 degrees of the view.
        Assert.True(Vector3.Dot(toWidget, Game.Camera.transform.forward) > 0.99f);

        // Closes the widget so the next test starts without one.
        Smily(-1).OnPress();
        Game.Seconds(1.5f);
    }
}
