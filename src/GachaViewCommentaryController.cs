/*
 * Fills a panel with the title and detail text for a gacha item's contents. One of the three
 * Initialize*Content methods stores the contents, the evolved flag and the item kind, then draws
 * the panel. UpdateContent later redraws those stored contents with a new evolved flag, so it
 * relies on an earlier Initialize call having set contents. The InitializeSkillContent overloads
 * work separately: they look up an artifact's first active skill and show its icon, name and
 * description. They enable the movie button only when a movie name is given, and store the URL
 * that OnClickPlayMovieButton opens.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model.Feature;
using BattleServer.Shared.Logic;
using App.Model.Master;

public class GachaViewCommentaryController : MonoBehaviour
{
    // === Properties ===
    #region プロパティ
    [SerializeField]
    private GameObject playMovieButton;

    [SerializeField]
    private Text title;

    [SerializeField]
    private Text detail;

    [SerializeField]
    private Image_NGUI mysteryImage;

    [SerializeField]
    private float maskWidth;

    /// <summary>
    /// Defaults to true, so UpdateContent called before any Initialize method takes the weapon
    /// branch.
    /// </summary>
    private bool isWeapon = true;

    private bool isEvolved;

    private bool isAnima;

    private GachaContents contents;

    private string movieUrl;

    #endregion

    // === Public methods ===
    #region プロパティ(Public)
    public void UpdateContent(bool isEvolved)
    {
        this.isEvolved = isEvolved;
        // The kind flags left by the last Initialize call pick the builder, with weapon checked
        // before anima.
        if (isWeapon)
        {
            InitializeWeapon();
        }
        else if (isAnima)
        {
            InitializeAnima();
        }
        else
        {
            InitializeArmor();
        }
    }

    public void InitializeArmorContents(ArmorGachaContents contents, bool isEvolved)
    {
        this.isEvolved = isEvolved;
        this.contents = contents;
        this.isWeapon = false;
        this.isAnima = false;
        InitializeArmor();
    }

    public void InitializeWeaponContent(WeaponGachaContents contents, bool isEvolved)
    {
        this.isEvolved = isEvolved;
        this.contents = contents;
        this.isWeapon = true;
        this.isAnima = false;
        InitializeWeapon();
    }

    public void InitializeAnimaContent(AnimaGachaContents contents, bool isEvolved)
    {
        this.isEvolved = isEvolved;
        this.contents = contents;
        this.isWeapon = false;
        this.isAnima = true;
        InitializeAnima();
    }

    public void InitializeSkillContent(WeaponGachaContents contents)
    {
        // Prefers the pre-evolution entry and falls back to the evolved one only when before is
        // null.
        WeaponGachaContent weaponGachaContent = contents.before != null ? contents.before : contents.after;
        // The label is set before delegating, even though the int overload may hide the button
        // again.
        playMovieButton.GetComponentInChildren<Text>().text = Localization.Get("mysteryMovieButtonLabel");
        InitializeSkillContent(weaponGachaContent.artifact_id, weaponGachaContent.movie);
    }

    public void InitializeSkillContent(AnimaGachaContents contents)
    {
        playMovieButton.GetComponentInChildren<Text>().text = Localization.Get("skillMovieButtonLabel");
        InitializeSkillContent(contents.before.artifact_id, contents.before.movie);
    }

    public void InitializeSkillContent(int artifact_id, string movie = "")
    {
        // Hidden first so the button stays off unless there is both an active skill and a
        // non-empty movie name.
        playMovieButton.SetActive(false);
        Artifact artifact = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(artifact_id);
        if (artifact.activeSkillIds.Length > 0)
        {
            if (!string.IsNullOrEmpty(movie))
            {
                playMovieButton.SetActive(true);
                // The movie name is appended directly to the configured base URL with no separator
                // added.
                movieUrl = SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.constant.activeSkillMovieUrl + movie;
            }
            // Only the first active skill id is shown; any others are ignored.
            Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(artifact.activeSkillIds[0]);
            ((Component)(object)mysteryImage).gameObject.SetActive(true);
            mysteryImage.atlas = skill.GetAtlas(null);
            // The sprite name is the resource file name up to its first slash, e.g. "icon/sk"
            // gives "icon"; a name without a slash is used whole.
            mysteryImage.UpdateSprite(skill.GetResourceFileName().Split(new string[] { "/" }, System.StringSplitOptions.None)[0]);
            title.text = skill.name;
            detail.text = skill.description;
        }
        else
        {
            // An artifact with no active skill hides the whole panel.
            gameObject.SetActive(false);
        }
    }
    #endregion

    // === Private methods ===
    #region プライベートメソッド(Private Method)
    private void InitializeAnima()
    {
        AnimaGachaContents obj = contents as AnimaGachaContents;
        // Anima always shows the before entry, so the evolved flag has no effect here.
        AnimaGachaContent before = obj.before;
        Artifact artifact = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(before.artifact_id);
        title.text = artifact.description;
        detail.text = before.passive;
    }

    private void InitializeArmor()
    {
        ArmorGachaContents source = contents as ArmorGachaContents;
        ArmorGachaContent item;
        // Evolved shows after; otherwise before is used only when it exists and has non-empty
        // text, else after.
        if (isEvolved)
        {
            item = source.after;
        }
        else if (source.before != null && !string.IsNullOrEmpty(source.before.text))
        {
            item = source.before;
        }
        else
        {
            item = source.after;
        }

        title.text = item.text;
        // An empty passive leaves whatever detail text was shown before.
        if (!string.IsNullOrEmpty(item.passive))
        {
            detail.text = item.passive;
        }
    }

    private void InitializeWeapon()
    {
        WeaponGachaContents source = contents as WeaponGachaContents;
        WeaponGachaContent item;
        // Shows the side matching the evolved flag, falling back to the other side when that one
        // is null.
        if (isEvolved)
        {
            if (source.after == null)
            {
                item = source.before;
            }
            else
            {
                item = source.after;
            }
        }
        else if (source.before == null)
        {
            item = source.after;
        }
        else
        {
            item = source.before;
        }

        Artifact weaponArtifact = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(item.artifact_id);

        title.text = weaponArtifact.description;
        detail.text = item.passive;
    }

    public void OnClickPlayMovieButton()
    {
        // Opens the URL stored by InitializeSkillContent; it stays unset if no movie was ever
        // given.
        Application.OpenURL(movieUrl);
    }
    #endregion
}
