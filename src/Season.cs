/*
 * Four seasons numbered 0 to 3 in calendar order.
 */
using UnityEngine;

public enum Season
{
    Spring = 0,
    Summer = 1,
    Autumn = 2,
    Winter = 3
}
