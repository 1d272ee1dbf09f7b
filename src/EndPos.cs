using DG.Tweening;
using UnityEngine;

/// <summary>
/// Ground marker of where a hit will land: size wide, back to the "EndPos" pool after time.
/// </summary>
public class EndPos : MonoBehaviour
{
    public void Init(float time, float size)
    {
        transform.localScale = new Vector3(size, transform.localScale.y, transform.localScale.z);
        DOTween.Sequence().InsertCallback(time, () =>
        {
            if (this != null)
            {
                MNObjectPool.instance.PushToPool("EndPos", gameObject);
            }
        });
    }
}
