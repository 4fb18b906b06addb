using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using TimeSpan = System.TimeSpan;


/// <summary>
/// This class has no behaviour yet.
/// </summary>
public class ClockManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
