/*
 * Shows one "Combine" button that calls Combine when pressed. Alongside it, the component keeps an
 * inspector-assigned preview object and a fixed list of name strings.
 */
using UnityEngine;
using App;


public class AvatarAtlasMakerTest : MonoBehaviour {

    /// <summary>
    /// Assigned in the inspector; null unless set there.
    /// </summary>
    [SerializeField]
    private GameObject objPreviewTexture = null;

    private string[] filelist = new string[]{
        "ogmam001321_cl",
        "ogmam001321_cm",
        "ogmam001321_m1",
        "ogmam001321_m2",
        "ogmam001321_m3",
        "ogmam001321_sm",
        "ogmbt000522_cl",
        "ogmbt000522_cm",
        "ogmbt000522_m1",
        "ogmbt000522_m2",
        "ogmbt000522_m3",
        "ogmbt000522_sm",
        "ogmhd000552_cl",
        "ogmhd000552_cm",
        "ogmhd000552_m1",
        "ogmhd000552_m2",
        "ogmhd000552_m3",
        "ogmlg001312_cl",
        "ogmlg001312_cm",
        "ogmlg001312_m1",
        "ogmlg001312_m2",
        "ogmlg001312_m3",
        "ogmtp000552_cl",
        "ogmtp000552_cm",
        "ogmtp000552_m1",
        "ogmtp000552_m2",
        "ogmtp000552_m3",
        "ogmtp000552_sm",
    };


    void OnGUI()
    {
        // GUILayout.Button returns true only in the GUI event where the click lands, so Combine
        // runs once per click.
        if (GUILayout.Button("Combine"))
        {
            this.Combine();
        }
    }

    void Combine()
    {
    }
}
