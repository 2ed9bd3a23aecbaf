// The start: does Unity's part for the scripts' scene, and what the game's level screen does once
// the player is signed in. Usage: Example LEVEL, with PLAY_GAMES_ACCOUNT naming the account and
// http_proxy pointing at the rewards server stand-in.
using System;
using UnityEngine;
using UnityEngine.UI;

int level = int.Parse(args[0]);

SurrealDORRANOLogin login = new GameObject("Login").AddComponent<SurrealDORRANOLogin>();

PrestigeSetter prestige = new GameObject("Prestige").AddComponent<PrestigeSetter>();
prestige.PrestigeControl = new GameObject("PrestigeControl");
prestige.PrestigeControl.SetActive(false);

GameObject winPanel = new GameObject("WinPanel");
winPanel.SetActive(false);
SectionImageSetter sectionImage = winPanel.AddComponent<SectionImageSetter>();
sectionImage.targets = new Sprite[5];
for (int floor = 0; floor < 5; floor++)
    sectionImage.targets[floor] = new Sprite { name = "floor " + (floor + 1) };  // blank placeholders
sectionImage.TargetTarget = winPanel.AddComponent<Image>();
sectionImage.WinLabel = winPanel.AddComponent<Text>();

// Start signs in on the first frame
for (int frame = 0; frame < 300 && !SurrealDORRANOLogin.GooglePlayAuthenticated; frame++)
    UnityStandIn.PlayFrames(1);
if (!SurrealDORRANOLogin.GooglePlayAuthenticated)
{
    Console.WriteLine("not signed in: PLAY_GAMES_ACCOUNT names no account");
    return 1;
}

login.StartCoroutine(SurrealDORRANOLogin.DetermineDORRANOStatus());
SurrealDORRANOLogin.LastCompletedLevel = level;
login.StartCoroutine(SurrealDORRANOLogin.UpdateAllGifts(level, login));
sectionImage.WinLabel.text = level.ToString();
winPanel.SetActive(true);

// Long enough for the delayed trophy posts
UnityStandIn.PlayFrames(60 * 13);

Console.WriteLine("win panel shows " + (sectionImage.TargetTarget.sprite == null ? "no sprite" : sectionImage.TargetTarget.sprite.name));
Console.WriteLine("prestige control is " + (prestige.PrestigeControl.activeSelf ? "on" : "off"));
return 0;
