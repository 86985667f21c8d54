/*
 * Debug controller that attaches callbacks to the scroll view's drag-start and drop events and
 * fills the view with ten Item models.
 */
using App.Model;
using System.Collections.Generic;
using App.NGUI;
using UnityEngine;
using App.View.Common;
using App.View;
using App.Controller;

public class IconSliderTest : ControllerBase
{
    [SerializeField]
    ScrollView list = null;

    void Start()
    {
        // Each handler only logs the event name, so drags and drops can be traced in the console
        // without other effects.
        list.onDragStart = (GameObject obj) => {
            Debug.LogError("onDragStart");
        };

        list.onDropSuccess = (GameObject obj, UIDragDropContainer container) => {
            Debug.LogError("onDropSuccess");
        };

        list.onDropFailure = (GameObject obj) => {
            Debug.LogError("onDropFailure");
        };

        var comp = base.gameObject.GetComponentInChildren<IconSlider>();

        var items = new List<ModelBase>();
        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());

        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());
        items.Add(new Item());

        this.list.UpdateView(items);
    }
}
