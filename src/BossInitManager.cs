/*
 * Shows the boss's and the player's fame-tier images, destroying those from the previous call and
 * instantiating each prefab from "FameTiers/FameTier_" plus the tier's ToString() under its node.
 */
using UnityEngine;
using Zenject;


public class BossInitManager : MonoBehaviour
{
    [Inject]
    GameInstantiator instantiator;

    [SerializeField]
    Transform BossTierNode;
    [SerializeField]
    Transform MyTierNode;

    GameObject myTierImg;
    GameObject bossTierImg;

    public void SetupTierImages(TierID boss, TierID my)
    {
        if (myTierImg != null)
        {
            Destroy(myTierImg);
        }
        if (bossTierImg != null)
        {
            Destroy(bossTierImg);
        }

        // SetParent(..., false) keeps the prefab's local position, rotation and scale under the
        // node.
        bossTierImg = instantiator.Instantiate("FameTiers/FameTier_" + boss.ToString());
        bossTierImg.transform.SetParent(BossTierNode, false);


        myTierImg = instantiator.Instantiate("FameTiers/FameTier_" + my.ToString());
        myTierImg.transform.SetParent(MyTierNode, false);

    }
}
