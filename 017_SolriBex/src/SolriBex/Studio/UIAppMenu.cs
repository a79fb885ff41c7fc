/*
 * Sets up the app menu's controls: the tutorial button opens the tutorial popup, the report button
 * opens the report menu, and the settings toggle shows or hides the settings menu. When the
 * settings menu reports whether it is shown, the toggle is updated without notification, which
 * keeps the two matched without calling ShowSettingMenu again. The base Initialize runs after this
 * setup.
 */
using Cysharp.Threading.Tasks;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.UI;
using SolriBex.Studio;
using VelreLin.Factory;
using UnityEngine.EventSystems;
using SolriBex.Studio.Domain;

namespace SolriBex.Studio
{
public class UIAppMenu : UIResponsiveMenu
{


    [SerializeField]
    Toggle settingsToggle;

    [SerializeField]
    Button tutorialToggle;

    [SerializeField]
    Button reportButton;

    [SerializeField]
    UIPopupTutorial tutorialGameObject;

    [SerializeField]
    UISettingsMenu uiSettingsMenu;

    [SerializeField]
    UIReportMenu uiReportMenu;

    public override void Initialize()
    {
        tutorialGameObject.Initialize();

        tutorialToggle.onClick.AddListener(() =>
        {
            tutorialGameObject.ShowMenu();
		});

        reportButton.onClick.AddListener(() =>
        {
            uiReportMenu.ShowMenu();
        });

		settingsToggle.onValueChanged.AddListener((isToggled) =>
		{
            uiSettingsMenu.ShowSettingMenu(isToggled);
		});

        uiSettingsMenu.OnMenuShown += (isEnabled) =>
        {
            settingsToggle.SetIsOnWithoutNotify(isEnabled);
		};
        
        base.Initialize();
	}
}
}
