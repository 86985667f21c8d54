/*
 * Draws one 300 by 30 button at screen position 10,10 that calls LoadDialog when clicked.
 */
using UnityEngine;
using App.Controller;
using App.Controller.ItemList;

public class ItemListDialogTest : PanelController
{
  [SerializeField]
  ItemListDialogController itemListDialog;

  private void OnGUI()
  {
    if (GUI.Button(new Rect(10, 10, 300, 30), "load itemListDialog"))
    {
      LoadDialog();
    }
  }

  public void LoadDialog()
  {
  }
}
