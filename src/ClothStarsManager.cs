/*
 * Shows the three like-boost multipliers from the cloth stars service as percentage labels.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using System.Linq;
using Zenject;

public class ClothStarsManager : MonoBehaviour
{
    [Inject]
    ClothStarsService cloths;

    [SerializeField]
    Text NormalBoostText;
    [SerializeField]
    Text LocationBoostText;
    [SerializeField]
    Text TotalBoostText;
    
    void Start() {
        // A multiplier becomes its bonus percentage: 1.25 gives (1.25 − 1) × 100 = 25, shown as
        // "25%"; 1 shows "0%".
        cloths.NormalLikeboostMultiplier
            .Select(lb => Convert.ToInt32((lb - 1) * 100))
            .Select(lb => lb.ToString() + "%")
            .SubscribeToText(NormalBoostText)
            .AddTo(this);

        cloths.LocationLikeboostMultiplier
            .Select(lb => Convert.ToInt32((lb - 1) * 100))
            .Select(lb => lb.ToString() + "%")
            .SubscribeToText(LocationBoostText)
            .AddTo(this);

        cloths.TotalLikeboostMultiplier
            .Select(lb => Convert.ToInt32((lb - 1) * 100))
            .Select(lb => lb.ToString() + "%")
            .SubscribeToText(TotalBoostText)
            .AddTo(this);
    }

}
