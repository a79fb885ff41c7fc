/*
 * One selectable avatar entry. SetupAvatar sets its name, downloads the avatar image, scales it to
 * 150 by 150 and shows it as a sprite pivoted at its centre, and turns on the trial marker when
 * the build data is a trial. Whether the entry is selected is held only by the highlight object's
 * active state.
 */
using System;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.WebRequestRest;

namespace SolriBex.Studio
{
public class UIAvatarDetail : UIImageFetcher
{
    [SerializeField]
    Button btnSelect;

    [SerializeField]
    Image imageBackground, imageAvatar;

    [SerializeField]
    TextMeshProUGUI textAvatarName;

    [SerializeField]
    Transform highlight;

    [SerializeField]
    GameObject trialGameObject;

    public Action OnSelect;

    public void Initialize()
    {
        // Clearing listeners first keeps repeated Initialize calls from adding Select more than
        // once.
        btnSelect.onClick.RemoveAllListeners();
        btnSelect.onClick.AddListener(Select);
    }

    private void OnDestroy()
    {
        btnSelect.onClick.RemoveListener(Select);
    }

    public async void SetupAvatar(Build build)
    {
        textAvatarName.SetText(build.ByteName);

        Texture2D textAvatarData = await Rest.DownloadTextureAsync(build.ByteData.ByteImage.PngUrl);
        Texture2D templateImageComposite = ResizeTexture(textAvatarData, 150, 150);
        imageAvatar.sprite = Sprite.Create(templateImageComposite, new Rect(0, 0, templateImageComposite.width, templateImageComposite.height), new Vector2(0.5f, 0.5f));
        trialGameObject.SetActive(build.ByteData.IsTrial);
    }

    public void Select()
	{
        SelectWithNotify();
    }

    public void SelectWithNotify(bool notify = true)
    {
        // An entry that is already highlighted returns early, so OnSelect fires once per
        // selection. Passing notify false highlights the entry without raising OnSelect.
        if (highlight.gameObject.activeSelf)
            return;
        
        if (notify)
            OnSelect?.Invoke();

        highlight.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hiding the highlight lets the next Select go through and raise OnSelect again.
    /// </summary>
    public void Deselect()
	{
        highlight.gameObject.SetActive(false);
    }


}
}
