/*
 * Shows a gacha's banner images as pages in a scroll view with one indicator per page, and
 * advances to the next page every five seconds. Initialize builds the pages, loading each image
 * over the web in turn, then starts animationNext, which reschedules itself after each step.
 * Dragging pauses the timer, releasing restarts it, and tapping a banner advances at once.
 */
using UnityEngine;
using System.Collections;

using App.Model;
using App.Model.Feature;
using App.Util;

public class GachaBannerView : MonoBehaviour
{
    [SerializeField]
    PageScrollRect scrollRect;

    [SerializeField]
    Transform contentRoot;

    [SerializeField]
    GameObject content;

    [SerializeField]
    Transform indicatorRoot;

    [SerializeField]
    GameObject indicator;

    Gacha gacha;

    /// <summary>
    /// Page whose indicator marker is lit; animationNext turns that marker off before moving on.
    /// </summary>
    int index;

    public IEnumerator Initialize(Gacha gacha)
	{
        this.gacha = gacha;
        index = 0;
        scrollRect.MovePage(0);
        // The coroutine is started and stopped by name, so the string must match the method name
        // for these stops to find it.
        StopCoroutine("animationNext");

        scrollRect.onBeginDrag = () => { StopCoroutine("animationNext"); };
        scrollRect.onEndDrag = () => { StartCoroutine("animationNext", false); };

        UnityUtil.ClearChild(contentRoot.gameObject);
        InitializeIndicator(gacha.banners.Length);

        for(var i = 0; i < gacha.banners.Length; i++)
        {
            // Pages are added one at a time, each waiting for its image, so child order under
            // contentRoot matches banner order and page index.
            yield return AddContent(i).BeginCoroutine();
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        if(gacha.banners.Length > 1)
        {
            StartCoroutine("animationNext", false);
        }
    }

    IEnumerator AddContent(int index)
    {
        var obj = Instantiate(content);
	    obj.transform.SetParent(contentRoot);
        obj.transform.localScale = Vector3.one;

        var image = obj.GetComponent<UnityEngine.UI.RawImage>();
        // Stays transparent until LoadTexture assigns the texture and sets the color to white.
        image.color = Color.clear;

        yield return LoadTexture(image, index).BeginCoroutine();
    }

    void InitializeIndicator(int count)
    {
        UnityUtil.ClearChild(indicatorRoot.gameObject);
        for(var i = 0; i < count; i++)
        {
            var obj = Instantiate(indicator);
            obj.transform.SetParent(indicatorRoot);
            obj.transform.localScale = Vector3.one;
            obj.SetActive(true);
        }

        // Lights the marker of the indicator at index, which Initialize has just reset to 0.
        indicatorRoot.GetChild(index).GetChild(0).gameObject.SetActive(true);
    }

    IEnumerator LoadTexture(UnityEngine.UI.RawImage image, int index)
    {
        var url = Sy.SyApi.GenerateImageUrl("feature", gacha.id.ToString(), gacha.banners[index]);
        var www = new WWW(url);

        yield return www;

        image.texture = www.textureNonReadable;
        image.color = Color.white;

        www.Dispose();
    }

    public IEnumerator animationNext(bool force)
    {
        if(!force)
        {
            yield return new WaitForSeconds(5.0f);
        }

        indicatorRoot.GetChild(index).GetChild(0).gameObject.SetActive(false);
        // The next page comes from the scroll view's own page, so a manual drag is followed; e.g.
        // with three banners, pageIndex 2 gives 3, which wraps to 0.
        index = scrollRect.pageIndex + 1;
        if(index >= gacha.banners.Length)
        {
            index = 0;
        }
        indicatorRoot.GetChild(index).GetChild(0).gameObject.SetActive(true);
        scrollRect.ShowPage(index);

        StartCoroutine("animationNext", false);
    }

    public void OnClickBanner()
    {
        StopCoroutine("animationNext");
        StartCoroutine("animationNext", true);
    }
}
