/*
 * Keeps a toggle and the UI menu state in sync both ways. A click publishes the toggle's menu, or
 * Menu.None when the toggle ends up off, to ParentMenuOpen for parent menus and to MenuOpen
 * otherwise. The toggle in turn follows whichever of those two properties matches its menu's kind.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class TogglingManager : MonoBehaviour
{
    [Inject]
    private UIState uiState;

    public Toggle Toggle;
    public Menu Menu;

    [Inject]
    private void Init()
    {
        // The toggle's isOn is read on each click, and the click streams end when this object is
        // destroyed.
        var pointerClicks = Toggle.OnPointerClickAsObservable()
            .Select(_ => Toggle.isOn ? Menu : global::Menu.None)
            .TakeUntilDestroy(this);

        pointerClicks.Where(MenuExt.isParentMenu).Subscribe(m => uiState.ParentMenuOpen.Value = m);
        pointerClicks.Where(m => !MenuExt.isParentMenu(m)).Subscribe(m => uiState.MenuOpen.Value = m);

        updateToggleState(Toggle, Menu);
    }

    private void updateToggleState(Toggle toggle, Menu menu)
    {
        // The branch tests the Menu field, which Init also passes in as menu.
        if (Menu.isParentMenu())
        {
            uiState.ParentMenuOpen.Select(m => m == menu)
                .Subscribe(isOn => toggle.isOn = isOn)
                .AddTo(this);
        }
        else
        { 
            uiState.MenuOpen.Select(m => m == menu)
                .Subscribe(isOn => toggle.isOn = isOn)
                .AddTo(this);
        }
    }
}
