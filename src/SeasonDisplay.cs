/*
 * Pairs a season with a fraction that the Inspector slider keeps between 0 and 1.
 */
using UnityEngine;

[System.Serializable]
public struct SeasonDisplay
{
    public Season season;
    [Range(0f, 1f)]
    public float percent;
    public SeasonDisplay(Season _season, float _percent)
    {
        season = _season;
        percent = _percent;
    }
}
