/*
 * Test screen that shows a per-frame counter and, on a button press, hides the button, waits for
 * NTP.Instance.CoRequestDate and then shows "Failed" or the returned time with milliseconds. The
 * counter keeps advancing during the request because the wait runs as a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NetworkTimeExample : MonoBehaviour
{
    [SerializeField] private Button buttonGetTime;
    [SerializeField] private TextV2 textTimer;
    [SerializeField] private TextV2 textTime;

    private int counter;

    private void Awake()
    {
        buttonGetTime.onClick.AddListener(OnGetTimeButtonClicked);
    }

    private void Update()
    {
        counter++;
        textTimer.text = counter.ToString();
    }

    private void OnGetTimeButtonClicked()
    {
        // The button is hidden while a request runs, so this check prevents a second concurrent
        // request.
        if (!buttonGetTime.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("Button is not active");
            return;
        }

        StartCoroutine(CoRequestTime());
    }

    private IEnumerator CoRequestTime()
    {
        buttonGetTime.gameObject.SetActive(false);
        textTime.text = string.Empty;

        yield return StartCoroutine(NTP.Instance.CoRequestDate());
        
        buttonGetTime.gameObject.SetActive(true);

        if (NTP.Instance.IsSuccess == false )
        {
            textTime.text = string.Format("Failed");
            yield break;
        }

        var time = NTP.Instance.Date;
        textTime.text = string.Format("{0:HH:mm:ss:fff}", time);
    }
}
