/*
 * Sets its game object active or inactive from the open menu. With activeWhenOpen true, the object
 * is active while MenuOpen is one of the listed menus; with it false, while it is none of them.
 * Init runs on injection, logs an error for any listed parent menu other than None, and binds
 * activity until the object is destroyed.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class MenuOpener : MonoBehaviour
{

    [Inject]
    private UIState uiState;

    public Menu[] menus;

    public bool activeWhenOpen = true;

    [Inject]
    private void Init()
    {
        var menuSet = menus.ToSet();

        for (int i = 0; i < menus.Count(); i++)
        {
            if (menus[i].isParentMenu() && menus[i] != Menu.None)
            {
                Debug.LogError("Using ParentMenu " + menus[i] + " in gameObject " + gameObject.name);
            }
        }
        // When None is the only listed menu, ParentMenuOpen also counts. With activeWhenOpen true,
        // the object is active only while both the open menu and the parent menu are None.
        if (menuSet.Count == 1 && menuSet.Contains(Menu.None))
        {
            uiState.MenuOpen
              .Select(m => menuSet.Contains(m) == activeWhenOpen)
              .CombineLatest(uiState.ParentMenuOpen,
              (a, b) => a && (b == Menu.None) == activeWhenOpen)
              .TakeUntilDestroy(this)
              .DistinctUntilChanged()
              .SubscribeToActive(gameObject);
        }
        else
        {
            uiState.MenuOpen
                .Select(m => menuSet.Contains(m) == activeWhenOpen)
                .TakeUntilDestroy(this)
                .DistinctUntilChanged()
                .SubscribeToActive(gameObject);
        }
    }
}
