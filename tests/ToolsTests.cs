/*
 * Checks helper tools: the CurveExtended keyframe utilities that give linear keys the slopes to
 * their neighbours, the end values of every easing function and the overshoot of the back eases, a
 * tween driven by Engine.Run frames, and a child search through intermediate levels. Each test
 * builds its own objects and asserts only on values returned or seen through callbacks.
 */
using CurveExtended;

// J36: curve tangent tools, easing, tweens on the frame loop, deep child search.
public class ToolsTests : World
{
    [Fact]
    public void LinearKeysGetTheSlopeToTheirNeighbours()
    {
        var curve = new AnimationCurve();
        // With keys at (0,0), (1,2) and (3,0), the slope into the middle key is 2/1 = 2 and the
        // slope out of it is (0-2)/2 = -1. Halfway along the first leg the curve gives 1.
        curve.AddKey(KeyframeUtil.GetNew(0, 0, TangentMode.Linear));
        curve.AddKey(KeyframeUtil.GetNew(1, 2, TangentMode.Linear));
        curve.AddKey(KeyframeUtil.GetNew(3, 0, TangentMode.Linear));
        curve.UpdateAllLinearTangents();
        Assert.Equal(2f, curve[0].outTangent, 4);
        Assert.Equal(2f, curve[1].inTangent, 4);
        Assert.Equal(-1f, curve[1].outTangent, 4);
        Assert.Equal(1f, curve.Evaluate(0.5f), 3);
        Assert.Equal(TangentMode.Linear, KeyframeUtil.GetKeyTangentMode(curve[2], 0));
    }

    [Fact]
    public void EasesStartAndEndOnTheirValuesAndBackOvershoots()
    {
        // Every value of the Ease enum must map t=0 to the start 2 and t=1 to the end 6, within
        // three decimals.
        foreach (EasingFunction.Ease e in System.Enum.GetValues(typeof(EasingFunction.Ease)))
        {
            Assert.Equal(2f, EasingFunction.EaseFloat(e, 2f, 6f, 0f), 3);
            Assert.Equal(6f, EasingFunction.EaseFloat(e, 2f, 6f, 1f), 3);
        }
        Assert.True(EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutBack, 0f, 1f, 0.7f) > 1f);
        Assert.True(EasingFunction.EaseFloat(EasingFunction.Ease.EaseInBack, 0f, 1f, 0.2f) < 0f);
        Color32 c = EasingFunction.EaseColor32(EasingFunction.Ease.EaseInOutSine, Color.black, Color.white, 1f);
        Assert.Equal(255, c.r);
    }

    [Fact]
    public void TweenRunsOnTheFrameLoopUntilItsEnd()
    {
        // This local hides the inherited host within this method, and the tween runs on its
        // component.
        var host = Make<MonoBehaviour>("host");
        var seen = new List<float>();
        bool done = false;
        host.animateT(1f, t => seen.Add(t), () => done = true);
        // The 1-second tween is unfinished after 0.5 seconds and finished after 1.1.
        Engine.Run(0.5f);
        Assert.False(done);
        Engine.Run(0.6f);
        Assert.True(done);
        Assert.Equal(0f, seen[0]);
        Assert.Equal(1f, seen[seen.Count - 1]);
        // The values seen run from exactly 0 to exactly 1 and never step back.
        for (int i = 1; i < seen.Count; i++) Assert.True(seen[i] >= seen[i - 1]);
    }

    [Fact]
    public void DeepChildIsFoundBelowOtherChildren()
    {
        var root = new GameObject("root").transform;
        var a = new GameObject("a").transform; a.SetParent(root);
        var b = new GameObject("b").transform; b.SetParent(a);
        var target = new GameObject("target").transform; target.SetParent(b);
        // The target sits three levels below root, and a name found nowhere gives null.
        Assert.Same(target, root.FindDeepChild("target"));
        Assert.Null(root.FindDeepChild("missing"));
    }
}
