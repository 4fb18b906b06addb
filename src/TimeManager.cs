/*
 * Keeps one persistent instance that advances a Slider as the days of a month and shows the
 * in-game year and month.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeManager : MonoBehaviour
{

    static TimeManager instance = null;
    public static TimeManager Instance
    {
        get
        {
            return instance;
        }
    }

    Slider slider;

    int month = 1;
    int year = 1;
    public static float num_of_day_per_second_in_game = 10.0f;
    public Text txtDate;

    void Awake()
    {
        // A second instance destroys its own GameObject, leaving the first as Instance.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
        }
        DontDestroyOnLoad(this.gameObject);
    }
    void Start()
    {
        Month _month = (Month)month;
        txtDate.text = (2016 + year).ToString() + ' ' + _month.ToString();
        slider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update()
    {
        // The slider gains num_of_day_per_second_in_game per real second; with a maxValue of 30
        // one month lasts about 3 seconds. The step that would reach maxValue resets it to 0
        // instead.
        if (slider.value + Time.deltaTime * num_of_day_per_second_in_game < slider.maxValue)
        {
            slider.value += Time.deltaTime * num_of_day_per_second_in_game;
            return;
        }
        else
        {
            slider.value = 0;
            // Month runs from 1 to 12; after December it wraps to 1 and the year increments, so
            // year 1 is shown as 2017.
            if (month < 12)
            {
                month++;
            }
            else
            {
                month = 1;
                year++;
            }
        }
        Month _month = (Month)month;
        txtDate.text = (2016 + year).ToString() + ' ' + _month.ToString();
    }
}
