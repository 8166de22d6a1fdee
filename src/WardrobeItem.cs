using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// One item icon of the wardrobe: a toggle in its category's group that selects the item, its gem
/// price while not owned, and a "new" badge for an item the player was given (hidden items appear
/// only once owned) and has not worn yet.
/// </summary>
public class WardrobeItem : MonoBehaviour
{
    [Inject] private PlayerData player;

    [SerializeField] private Toggle toggle;
    [SerializeField] private Text priceText;
    [SerializeField] private GameObject priceNode;
    [SerializeField] private GameObject newBadge;

    public void SetupItem(EquippableItemData item, ToggleGroup group, ReactiveProperty<bool> newIndicator)
    {
        toggle.group = group;
        toggle.onValueChanged.AddListener(on =>
        {
            if (on)
            {
                player.Avatar.SelectedItemData.Value = item;
            }
        });

        priceText.text = item.price.ToString();
        var owned = player.OwnedItems.ObserveCountChanged(true).Select(_ => player.OwnedItems.Contains(item.id));
        owned.Select(o => !o).SubscribeToActive(priceNode).AddTo(this);

        bool isNew = item.tags != null && item.tags.Contains(EquippableItemData.TAG_HIDDEN)
                     && player.OwnedItems.Contains(item.id) && !player.Avatar.EquippedItems.Values.Contains(item.id);
        newBadge.SetActive(isNew);
        if (isNew)
        {
            newIndicator.Value = true;
            // The badge goes once the item is picked.
            player.Avatar.SelectedItemData.Where(selected => selected == item).Take(1)
                .Subscribe(_ => newBadge.SetActive(false))
                .AddTo(this);
        }
    }
}
