/*
 * Opens the not-enough-gems menu. The shortfall and the current menu are stored first, so
 * PreviousMenu is read before MenuOpen is overwritten.
 */
using UniRx;
using Zenject;

public class NotEnoughGemsRunner
{
    [Inject]
    private UIState uiState;


    public ReactiveProperty<long> MissingGems = new ReactiveProperty<long>();

    public ReactiveProperty<Menu> PreviousMenu = new ReactiveProperty<Menu>();

    public void NotEnoughGems(long missingAmount)
    {
        MissingGems.Value = missingAmount;
        PreviousMenu.Value = uiState.MenuOpen.Value;

        uiState.MenuOpen.Value = Menu.NotEnoughGems;
    }
}
