/*
 * Maps x to y by straight-line interpolation between the points read from a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PiecewiseLinearFunction
{
    public Dictionary<float, float> DataPoints;

    public float Evaluate(float x)
    {
        // Points must be enumerated in ascending x, and x must be at least the smallest x, or Last
        // throws. With points (0,0) and (10,100), x = 5 gives 0 + 5/10 × 100 = 50.
        var lastKnown = DataPoints.Last(dp => dp.Key <= x);
        // Past the last point, a point at twice the last x with the same y is used, so the result
        // stays flat; for x = 20 the result is 100.
        var nextKnown = DataPoints.FirstOr(dp => dp.Key > x,
            () => { var dp = DataPoints.Last(); return new KeyValuePair<float, float>(dp.Key * 2, DataPoints.Last().Value); });

        return lastKnown.Value + (x - lastKnown.Key) / (nextKnown.Key - lastKnown.Key) * (nextKnown.Value - lastKnown.Value);
    }
    

    public static PiecewiseLinearFunction FromJSONArray(JSONObject json)
    {
        var values = json.list.Select(FromJSON).ToList();
        if (values.Count()==0)
        {
            throw new System.SystemException("No values found");
        }

        // Duplicate x values make ToDictionary throw.
        return new PiecewiseLinearFunction { DataPoints = values.ToDictionary(kv=>kv.Key,kv=>kv.Value) };
    }

    public static KeyValuePair<float, float> FromJSON(JSONObject json)
    {
        return new KeyValuePair<float, float>(json. asFloat("x", json.toError<float>()),
                                              json. asFloat("y", json.toError<float>()));
    }
}
