using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Tool.UI;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>The 015 setting rows as their prefabs hold them: the user types, toggles and presses; the rows' callbacks report it.</summary>
    public class SettingRowTests : EngineTest
    {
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
