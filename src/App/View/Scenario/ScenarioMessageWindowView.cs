/*
 * Holds the parts of one scenario message window that ScenarioScriptView fills.
 */
using App.View.Common;
using UnityEngine;

namespace App.View.Scenario
{
  public class ScenarioMessageWindowView : MonoBehaviour
  {
    public TextView nameText;
    public TextView messageText;
    public UISprite windowFrame;
    public GameObject keyWaitCursor;
  }
}
