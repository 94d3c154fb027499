/*
 * Tweens the transform's scale with a bouncing ease: after 1.5 seconds it grows to 2 over one
 * second, then after another 1.5 seconds it shrinks to 0.5.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScaleChanger : MonoBehaviour
{
    private void Update()
    {
        // A new scaling coroutine is started from Update on each frame.
        StartCoroutine(ScaleChange());
    }
    private IEnumerator ScaleChange()
    {
        yield return new WaitForSeconds(1.5f);
        transform.DOScale(new Vector3(2, 2, 2), 1).SetEase(Ease.InOutBounce);
        yield return new WaitForSeconds(1.5f);
        transform.DOScale(new Vector3(.5f, .5f, .5f), 1).SetEase(Ease.InOutBounce);
    }
}
