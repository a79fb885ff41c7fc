using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Tool.UI;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    public class UiTests : EngineTest
    {
        /// <summary>The searchable dropdown as its prefab holds it: a search field, open/clear/close buttons and a list with a row template.</summary>
        private class DropdownPrefab
        {
            public UISettingDropdown Dropdown;
            public TMP_InputField Field;
            public Button Open, Close;
            public GameObject List;
            public RectTransform Rows;

            public DropdownPrefab()
            {
                var canvas = Node<Canvas>("Canvas");
                Dropdown = Node<UISettingDropdown>("UISettingDropdown", canvas.transform);
                Field = InputField("Search", Dropdown.transform);
                Persist(Field.onValueChanged, Dropdown, nameof(UISettingDropdown.TextInputEdited));
                Persist(Field.onEndEdit, Dropdown, nameof(UISettingDropdown.TextInputEditEnd));
                Open = Node<Button>("BtnOpenList", Dropdown.transform);
                Persist(Open.onClick, Dropdown, nameof(UISettingDropdown.BtnOpenDropdown));
                var clear = Node<Button>("BtnClearSearch", Dropdown.transform);
                Persist(clear.onClick, Dropdown, nameof(UISettingDropdown.BtnClearSearch));
                List = Node("DropdownList", Dropdown.transform);
                Close = Node<Button>("BtnClose", List.transform);
                Persist(Close.onClick, Dropdown, nameof(UISettingDropdown.BtnCloseDropDown));
                Rows = (RectTransform)Node("Content", List.transform).transform;

                var template = Node<UISettingDropdownItem>("Item", Rows);
                Wire(template, "imgBackground", template.gameObject.AddComponent<Image>());
                Persist(template.gameObject.AddComponent<Button>().onClick, template, nameof(UISettingDropdownItem.BtnSelect));
                Node<TextMeshProUGUI>("Label", template.transform);
                Wire(template, "goCheckmark", Node("Checkmark", template.transform));

                Wire(Dropdown, "goDropdownListRoot", List);
                Wire(Dropdown, "goBtnOpenList", Open.gameObject);
                Wire(Dropdown, "goBtnClearSearch", clear.gameObject);
            }

            public string[] ShownRows => Rows.GetComponentsInChildren<UISettingDropdownItem>().Select(r => r.Key).ToArray();
        }

        [Fact]
        public void SearchableDropdown_TypingNarrowsRows_PickingRaisesKey_OpenCloseKeepsValue()
        {
            var ui = new DropdownPrefab();
            var picked = new List<string>();
            ui.Dropdown.OnDropdownSelected += picked.Add;
            ui.Dropdown.Init();
            ui.Dropdown.SetValues(new[] { "Red", "Green", "Blue" });
            ui.Dropdown.SetValue("Green");
            Assert.Equal("Green", ui.Field.textComponent.text);

            ui.Field.Select();
            ui.Field.text = "bl";
            Assert.True(ui.List.activeInHierarchy);
            Assert.Equal(new[] { "Blue" }, ui.ShownRows);

            Click(ui.Rows.GetComponentsInChildren<UISettingDropdownItem>().Single().GetComponent<Button>());
            Assert.Equal(new[] { "Blue" }, picked);
            Assert.Equal("Blue", ui.Field.textComponent.text);
            Assert.False(ui.List.activeInHierarchy);

            Click(ui.Open);
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { "Red", "Green", "Blue" }, ui.ShownRows);
            Click(ui.Close);
            Assert.Equal("Blue", ui.Dropdown.GetValue());
            Assert.Equal("Blue", ui.Dropdown.Selected);
            Assert.Single(picked);
        }

        [Fact]
        public void ValueInput_TypedValueMovesSlider_RaisesEditAndEditEnd()
        {
            var row = Node<UISettingItemValueInput>("UISettingItemValueInput");
            var field = InputField("Input", row.transform);
            var slider = Node<Slider>("Slider", row.transform);
            Persist(field.onEndEdit, row, nameof(UISettingItemValueInput.OnInputOnEditEnd));
            Persist(slider.onValueChanged, row, nameof(UISettingItemValueInput.OnSliderDrag));
            Wire(row, "inputValue", field);
            Wire(row, "slider", slider);
            var edits = new List<float>();
            var ends = new List<float>();
            row.Init(80, 0, 100, edits.Add);
            row.OnEditEnd = ends.Add;

            field.Select();
            field.text = "42.5";
            field.DeactivateInputField();

            Assert.Equal(42.5f, slider.value);
            Assert.Equal(new[] { 42.5f }, edits);
            Assert.Equal(new[] { 42.5f }, ends);
            Assert.Equal(42.5f, row.GetValue());
        }

        [Fact]
        public void ColorRow_PickingSwatch_RaisesEdit_AndGetValueGivesIt()
        {
            var row = Node<UISettingItemColor>("UISettingItemColor");
            var preview = Node<Image>("Preview", row.transform);
            Wire(row, "imgColorPreview", preview);
            var swatches = new Dictionary<Color, Button>();
            foreach (var (name, color) in new[] { ("Red", Color.red), ("Blue", Color.blue) })
            {
                var swatch = Node<UISettingItemColorItem>("UISettingColorItem-" + name, row.transform);
                var image = swatch.gameObject.AddComponent<Image>();
                image.color = color;
                Wire(swatch, "imgColor", image);
                Wire(swatch, "goSelected", Node("Selected", swatch.transform));
                var button = swatch.gameObject.AddComponent<Button>();
                Persist(button.onClick, swatch, nameof(UISettingItemColorItem.BtnPressed));
                swatches[color] = button;
            }
            var edits = new List<Color>();
            row.OnEdit = edits.Add;
            EngineHost.RunFrames(1);

            Click(swatches[Color.blue]);

            Assert.Equal(new[] { Color.blue }, edits);
            Assert.Equal(Color.blue, row.GetValue());
        }

        [Fact]
        public void DebugPanel_SelectTabShowsOnlyItsSection_StateShowsAndHides()
        {
            var panel = Node<UIDebug>("UIDebug");
            var root = Node("Root", panel.transform);
            var showHide = Node("ShowHide", panel.transform);
            Wire(panel, "goRoot", root);
            Wire(panel, "goShowHideRoot", showHide);
            Wire(panel, "goBtnShow", Node("BtnShow", showHide.transform));
            Wire(panel, "goBtnHide", Node("BtnHide", showHide.transform));
            var tab = Node<UIDebugTab>("Tabs", root.transform);
            var sections = new List<GameObject>();
            for (int i = 0; i < 3; i++)
            {
                var item = Node<UIDebugTabItem>("Tab" + i, tab.transform);
                var section = Node<UIDebugTabSection>("Section" + i, root.transform);
                Wire(item, "goSelected", Node("Selected", item.transform));
                Wire(item, "childSection", section);
                sections.Add(section.gameObject);
            }
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { true, false, false }, sections.Select(s => s.activeSelf));

            tab.SelectTab(2);
            Assert.Equal(new[] { false, false, true }, sections.Select(s => s.activeSelf));

            panel.State(false);
            Assert.False(root.activeInHierarchy || showHide.activeInHierarchy);
            panel.State(true);
            Assert.True(root.activeInHierarchy && showHide.activeInHierarchy && sections[2].activeInHierarchy);
        }

        [Fact]
        public void StringRow_ShowsItsValue_TypingRaisesEdit()
        {
            var row = Node<UISettingItemValueString>("UISettingItemValueString");
            var field = InputField("Input", row.transform);
            Persist(field.onValueChanged, row, nameof(UISettingItemValueString.OnInputValueChanged));
            Wire(row, "inputValue", field);
            var edits = new List<string>();
            EngineHost.RunFrames(1);
            row.Init("Velre", edits.Add);
            Assert.Equal("Velre", field.textComponent.text);

            field.Select();
            field.text = "Lin";

            Assert.Equal(new[] { "Lin" }, edits);
            Assert.Equal("Lin", row.GetValue());
        }

        [Fact]
        public void Vector2Row_ShowsBothValues_TypingEitherRaisesBoth()
        {
            var row = Node<UISettingItemValueVector2>("UISettingItemValueVector2");
            var x = InputField("X", row.transform);
            var y = InputField("Y", row.transform);
            Persist(x.onValueChanged, row, nameof(UISettingItemValueVector2.OnInputValueChanged));
            Persist(y.onValueChanged, row, nameof(UISettingItemValueVector2.OnInputValueChanged));
            Wire(row, "inputValueX", x);
            Wire(row, "inputValueY", y);
            var edits = new List<Vector2>();
            EngineHost.RunFrames(1);
            row.Init(new Vector2(1.5f, 2f), edits.Add);
            Assert.Equal(new Vector2(1.5f, 2f), row.GetValue());

            y.Select();
            y.text = "-3";

            Assert.Equal(new[] { new Vector2(1.5f, -3f) }, edits);
        }

        [Fact]
        public void ToggleRow_ShowsItsValue_ClickRaisesEdit()
        {
            var row = Node<UISettingItemToggle>("UISettingItemToggle");
            var toggle = Node<Toggle>("Toggle", row.transform);
            Persist(toggle.onValueChanged, row, nameof(UISettingItemToggle.ToggleEditValue));
            Wire(row, "toggle", toggle);
            var edits = new List<bool>();
            row.Init(true, edits.Add);
            Assert.True(toggle.isOn);
            Assert.Empty(edits);

            Click(toggle);

            Assert.Equal(new[] { false }, edits);
            Assert.False(row.GetValue());
        }

        [Fact]
        public void ButtonRow_ShowsLabelColourAndMarker_ClickRaisesPressed()
        {
            var row = Node<UISettingButtonSub>("UISettingButtonSub");
            var button = row.gameObject.AddComponent<Button>();
            Persist(button.onClick, row, nameof(UISettingButtonSub.BtnPress));
            var background = Node<Image>("Background", row.transform);
            var label = Node<TextMeshProUGUI>("Label", row.transform);
            var active = Node("Active", row.transform);
            Wire(row, "imgBtnBackground", background);
            Wire(row, "goActive", active);
            int pressed = 0;
            row.OnPressed = () => pressed++;

            row.SetLabel("Idle");
            row.SetColor(Color.red);
            row.ActiveState(false);
            Click(button);

            Assert.Equal("Idle", label.text);
            Assert.Equal(Color.red, background.color);
            Assert.False(active.activeSelf);
            Assert.Equal(1, pressed);
        }

        [Fact]
        public void LabelRow_ShowsItsText()
        {
            var row = Node<UISettingItemLabelSub>("UISettingItemLabelSub");
            var text = Node<TextMeshProUGUI>("Text", row.transform);
            Wire(row, "text", text);

            row.SetValue("Version 1.2");

            Assert.Equal("Version 1.2", text.text);
        }

        [Fact]
        public void OverrideToggle_DrivesTheRowVisuals_ClickRaisesOverrideEdit()
        {
            var row = Node<UISettingItemToggle>("UISettingItemToggle");
            var toggle = Node<Toggle>("Override", row.transform);
            Persist(toggle.onValueChanged, row, nameof(UISettingItem.ToggleOverride));
            var enabledLook = Node("Enabled", row.transform);
            var disabledLook = Node("Disabled", row.transform);
            Wire(row, "toggleOverride", toggle);
            Wire(row, "goEnabled", enabledLook);
            Wire(row, "goDisabled", disabledLook);
            var edits = new List<bool>();
            row.OnOverrideEdit = edits.Add;
            row.EnableWithOverride(true);

            row.SetOverride(false);
            Assert.False(enabledLook.activeSelf);
            Assert.True(disabledLook.activeSelf);
            Assert.Empty(edits);

            Click(toggle);

            Assert.Equal(new[] { true }, edits);
            Assert.True(enabledLook.activeSelf);
            Assert.False(disabledLook.activeSelf);
            Assert.True(row.GetOverride());
        }

        [Fact]
        public void TexturePreview_ShowsTheTextureAndItsIcon()
        {
            var row = Node<UISettingItemTextureFile>("UISettingItemTextureFile");
            var preview = Node<Image>("Preview", row.transform);
            preview.material = new Material(Shader.Find("UI/Default"));
            var icon = Node<Image>("Icon", row.transform);
            Wire(row, "imgTexture", preview);
            Wire(row, "imgIcon", icon);
            var texture = new Texture2D(64, 32);

            row.SetValue(texture);
            row.Init(texture, true);

            Assert.Same(texture, preview.mainTexture);
            Assert.Same(texture, icon.sprite.texture);
            Assert.Equal(new Rect(0, 0, 64, 32), icon.sprite.rect);
        }
    }
}
