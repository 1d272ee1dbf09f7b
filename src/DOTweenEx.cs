using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Tween helpers that DOTween lacks.
/// </summary>
public static class DOTweenEx
{
    /// <summary>
    /// Counts an int from from to to over duration, handing each value to setter (e.g. into text).
    /// </summary>
    public static Tweener DOTextInt(Text text, int from, int to, float duration, System.Action<int> setter)
    {
        int value = from;
        setter(from);
        return DOTween.To(() => value, x =>
        {
            value = x;
            setter(x);
        }, to, duration);
    }
}
