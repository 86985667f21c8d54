/*
 * Sets up one floor entry of the labyrinth. The clear and locked icons follow the area status, the
 * label shows the floor number through a localized format, and the area id, floor id and owning
 * top panel controller are stored on the instance.
 */
using System;
using App.Controller.Quest;
using App.Model.Quest;
using App.Service;
using Sy.Util;
using UnityEngine;
using UnityEngine.UI;
using App.Controller;
using App.Util;
using App.Model;

public class LabyrinthFloorController : MonoBehaviour
{
    [SerializeField]
    private Text FloorText;

    [SerializeField]
    private GameObject iconClear, iconLocked;



    [SerializeField]
    private Button buttonOpen, buttonClose;

    private int areaId, floorId;

    private LabyrinthTopPanelController labyrinthTopPanelController;

    public void Initialize(LabyrinthTopPanelController controller, LabyrinthArea area)
    {
        // Each icon is set from the status, so an area in any other status shows neither icon.
        iconClear.SetActive(area.status == LabyrinthArea.Status.clear);
        iconLocked.SetActive(area.status == LabyrinthArea.Status.locked);

        FloorText.text = String.Format(Localization.Get("LabyrinthFloor"), area.floorId);

        areaId = area.areaId;
        floorId = area.floorId;

        labyrinthTopPanelController = controller;
    }

    public void OnClickFloor()
    {
	}
}
