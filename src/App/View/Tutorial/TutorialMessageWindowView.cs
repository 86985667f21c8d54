/*
 * Tutorial window type; its fields and behavior all come from ScenarioMessageWindowView.
 */
using UnityEngine;
using App.Controller;
using App.View.Scenario;
using Sy.Util;

namespace App.View.Tutorial
{
    public class TutorialMessageWindowView : App.View.Scenario.ScenarioMessageWindowView
    {
    }
}
