/*
 * Fills a slider from its current value to 1 over a random two or three seconds, pausing briefly
 * at random, then destroys its own object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class LoadingScreenScript : MonoBehaviour
{
    public Slider slider;
    private float duration;

    private void Start()
    {
        // The integer overload excludes its maximum, so duration is 2 or 3, never 4.
        duration = Random.Range(2, 4);
        StartCoroutine(AnimateLoading());
    }

    IEnumerator AnimateLoading()
    {
        float timer = 0f;
        float startValue = slider.value;
        float endValue = 1f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            slider.value = Mathf.Lerp(startValue, endValue, timer / duration);

            if (Random.value < 0.015f)
            {
                float delay = Random.Range(0.1f, 0.3f);
                // The pause counts toward the timer, so stalls do not lengthen the total run.
                timer += delay;
                yield return new WaitForSeconds(delay);
            }

            yield return null;
        }

        Destroy(this.gameObject, 1f);
    }
}
