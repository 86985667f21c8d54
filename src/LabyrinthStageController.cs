/*
 * Sets up one labyrinth stage button from its status. A cleared stage shows the clear icon and an
 * inactive button with no AP. A challenged stage shows the active button with its AP cost, and any
 * other stage shows the inactive button with its AP cost and no clear icon.
 */
using App.Model.Quest;
using App.Util;
using Sy.Util;
using UnityEngine;
using UnityEngine.UI;

public class LabyrinthStageController : MonoBehaviour
{

    [SerializeField]
    private GameObject iconClear;

    [SerializeField]
    private GameObject buttonActive, buttonInActive;

    [SerializeField]
    private Text activeAp, inActiveAp;

    public int stageId;

    public int ap;

    public void Initialize( LabyrinthArea area, LabyrinthStage stage)
    {

        ap = stage.useAP;

        if (stage.status == LabyrinthStage.Status.cleared)
        {
            iconClear.SetActive(true);

            buttonActive.SetActive(false);
            buttonInActive.SetActive(true);
            // The AP label is hidden through its parent object, so the whole AP container
            // disappears.
            inActiveAp.gameObject.transform.parent.gameObject.SetActive(false);

        }
        else if (stage.status == LabyrinthStage.Status.challenged)
        {
            buttonActive.SetActive(true);
            buttonInActive.SetActive(false);
            // This branch leaves iconClear and the inactive AP container as they were before.
            activeAp.text = this.ap.ToString();
        }
        else
        {
            buttonInActive.SetActive(true);
            buttonActive.SetActive(false);

            iconClear.SetActive(false);
            inActiveAp.gameObject.transform.parent.gameObject.SetActive(true);

            inActiveAp.text = this.ap.ToString();
        }

        stageId = stage.stage_id;
    }
}
