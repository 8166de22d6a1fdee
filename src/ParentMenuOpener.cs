/*
 * Activates its GameObject while the open parent menu is one of the listed parent menus, or does
 * the reverse when activeWhenOpen is false.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class ParentMenuOpener : MonoBehaviour
{
  [Inject]
  UIState uiState;
  public Menu[] menus;
  public bool activeWhenOpen = true;

  [Inject]
  void Init()
  {
    var menuSet = menus
      .Where(MenuExt.isParentMenu)
      .ToSet();
    uiState.ParentMenuOpen
      .Select(m => menuSet.Contains(m) == activeWhenOpen)
      .TakeUntilDestroy(this)
      .DistinctUntilChanged()
      .SubscribeToActive(gameObject);
  }
}
