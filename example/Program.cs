// Does the host's part and no more: the config folder (the first argument, else BepInEx/config under
// the working directory), a few game texts, the fog and the local character as the game has them, the plug-in
// loaded as BepInEx loads it, a room joined as host, some frames, the room left.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BrivaZo;
using Photon.Pun;
using UnityEngine;

Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
AddText("NAME_FRISBEE", "Frisbee", "Frisbee");
AddText("NAME_ROPE", "Rope", "Corde");
new GameObject("Post Fog");

var character = new GameObject("Character", typeof(Character), typeof(PhotonView)).GetComponent<Character>();
character.characterName = PhotonNetwork.LocalPlayer.NickName;
character.photonView = character.GetComponent<PhotonView>();
character.photonView.Owner = PhotonNetwork.LocalPlayer;
Character.localCharacter = character;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
LocalServer.JoinRoom("Example Room");
for (int frame = 0; frame < 60; frame++) Host.RunFrame();
LocalServer.LeaveRoom();
Host.RunFrame();
Console.WriteLine($"Settings, score history and game text are in {Paths.ConfigPath}");

// A game text in English and French; the game has no text in the other languages for it.
static void AddText(string key, string english, string french)
{
    var texts = Enumerable.Repeat<string>(null, 14).ToList();
    texts[0] = english;
    texts[1] = french;
    LocalizedText.mainTable[key] = texts;
}
