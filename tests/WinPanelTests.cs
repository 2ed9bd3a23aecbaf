/*
 * Checks that the win panel's image setter, each time the panel is shown, picks one of its five
 * sprites from the level number in the win label.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WinPanelTests : SceneTest
{
    [Fact]
    public void ShowingThePanelPicksTheFloorOfItsLevel()
    {
        GameObject panel = new GameObject("WinPanel");
        panel.SetActive(false);
        SectionImageSetter setter = panel.AddComponent<SectionImageSetter>();
        setter.targets = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        setter.TargetTarget = panel.AddComponent<Image>();
        setter.WinLabel = panel.AddComponent<Text>();

        // Sets the label, then activates the panel and plays two frames so the setter runs.
        // Deactivating it lets the next call show the panel afresh.
        Sprite Show(string level)
        {
            setter.WinLabel.text = level;
            panel.SetActive(true);
            UnityStandIn.PlayFrames(2);
            panel.SetActive(false);
            return setter.TargetTarget.sprite;
        }

        Assert.Same(setter.targets[0], Show("20"));
        Assert.Same(setter.targets[3], Show("61"));
        Assert.Same(setter.targets[4], Show("81"));
        // Zero and non-numeric text both get the last sprite, the same as level 81.
        Assert.Same(setter.targets[4], Show("0"));
        Assert.Same(setter.targets[4], Show("not a number"));
    }
}
