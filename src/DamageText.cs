/*
 * A pooled floating damage number: ActDamage sets the colour and text, hops the label sideways,
 * fades it out and returns the object to the "DamageText" pool.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DamageText : MonoBehaviour
{
    public Text _textDamage;
    public CanvasGroup _cg;
    public Color txtColor;
    public GameObject go;

    /// <summary>
    /// Falls back to its own GameObject when no target object was assigned.
    /// </summary>
    void Awake()
    {
        if(go == null)
        {
            go = gameObject;
        }
        _cg = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// The default Color() (transparent black) works as a marker for "use txtColor", so passing
    /// that colour explicitly also yields txtColor.
    /// </summary>
    public void ActDamage(int ad, Color color = new Color(), string damageStr = "", int fontSize = 35)
    {
        go.SetActive(true);
        if(color.Equals(new Color()))
        {
            _textDamage.color = txtColor;
        }else
        {
            _textDamage.color = color;
        }
        // Raises the label 155 local units above wherever the pool left it before the hop starts.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 155f, 0f);
        _cg.alpha = 1f;
        _textDamage.text = string.Format("{0} -{1}", damageStr, ad);
        _textDamage.fontSize = fontSize;
        var rand = 0;
        // Random.Range(1, 3) returns 1 or 2. On 1 the label drifts right by 10 to 19 units; on 2
        // the negative-range expression is used.
        rand = Random.Range(1, 3) != 1 ? Random.Range(-10, -20) : Random.Range(10, 20);
        // The full effect takes 0.65 seconds: a 0.5-second single jump 40 to 49 units high, then a
        // 0.15-second fade, then release to the pool.
        var seq = DOTween.Sequence();
        seq.Append(transform.DOLocalJump(new Vector3(transform.localPosition.x + rand, transform.localPosition.y, transform.localPosition.z), Random.Range(40, 50), 1, 0.5f));
        seq.Append(DOTween.To(()=>_cg.alpha, x => _cg.alpha = x, 0f, 0.15f));
        seq.AppendCallback(()=> {
            MNObjectPool.instance.PushToPool("DamageText", gameObject);
        });
    }
}
