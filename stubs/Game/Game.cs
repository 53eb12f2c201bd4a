// Stand-in for the host game's own classes that the plug-in reads or patches: plain holders of the
// members it uses. The methods that the plug-in patches are never inlined, so a patch is never
// skipped by an inlined call; the host (the example or the tests) calls them as the game would.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static Character localCharacter;

    public string characterName;
    public bool inAirport;
    public PhotonView photonView;
    public CharacterData data = new();
    public CharacterRefs refs = new();

    public class CharacterData
    {
        public Item currentItem;
    }

    public class CharacterRefs
    {
        public InfiniteStamSphere infiniteStamSphere;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public static class CharacterStats
{
    public static float unitsToMeters = 1f;
}

/// <summary>
/// The game's player object, one per player in the room; PlayerHandler lists them.
/// </summary>
public class Player : MonoBehaviour
{
    public Character character;
    public PhotonView view;

    private void Awake() => PlayerHandler.players.Add(this);
    private void OnDestroy() => PlayerHandler.players.Remove(this);
}

public static class PlayerHandler
{
    internal static readonly List<Player> players = new();

    public static List<Player> GetAllPlayers() => new(players);
}

public class Item : MonoBehaviour
{
    public Character lastThrownCharacter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_SetThrownData(Character thrower) => lastThrownCharacter = thrower;
}

public class Frisbee : MonoBehaviour
{
    public Item item;
    public float throwDistance;

    private void Awake() => item = GetComponent<Item>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter() { }
}

public class CheckpointFlag : MonoBehaviour
{
    public static readonly int FlagColorPropertyId = 1;

    public Renderer flagRenderer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetColor(Color color)
    {
        var properties = new MaterialPropertyBlock();
        properties.SetColor(FlagColorPropertyId, color);
        flagRenderer.SetPropertyBlock(properties);
    }
}

public static class GameUtils
{
    public static int permanentItemsPlaced;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void IncrementPermanentItemsPlaced() => permanentItemsPlaced++;
}

public class Campfire : MonoBehaviour
{
    public enum FireState { Off, Lit }

    public FireState state;
    public ParticleSystem smokeParticlesLit;
    public ParticleSystem smokeParticlesOff;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class TriggerEvent : MonoBehaviour
{
    public bool hasTriggered;
    public bool hasActivated;

    /// <summary>
    /// Fires once: the first character to enter triggers and activates it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider other)
    {
        if (hasTriggered || other.GetComponentInParent<Character>() == null) return;
        hasTriggered = true;
        hasActivated = true;
    }
}

public class CollisionModifier : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerCharacterBouncedEvents(Character bouncedCharacter) { }
}

public enum Rarity { Common, Uncommon, Rare, Epic, Legendary }

public class LootData : MonoBehaviour
{
    public Rarity Rarity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PopulateLootData() => Rarity = Rarity.Common;
}

public class InfiniteStamSphere : MonoBehaviour { }

public class MenuWindow : MonoBehaviour
{
    public bool isOpen { get; private set; }

    public void Open() => isOpen = true;
    public void Close() => isOpen = false;
    public void StartClosed() => Close();
}

public static class LocalizedText
{
    public enum Language
    {
        English, French, Italian, German, Spanish, LatinAmericanSpanish, Portuguese,
        Russian, Ukrainian, SimplifiedChinese, TraditionalChinese, Japanese, Korean, Polish,
    }

    public static Language CURRENT_LANGUAGE = Language.English;

    /// <summary>
    /// Each game text's key to its text in each of the 14 languages (null where there is none).
    /// </summary>
    public static Dictionary<string, List<string>> mainTable = new();
}

namespace Peak
{
    using TMPro;

    /// <summary>
    /// The game's HUD: the interaction prompt's name and prompt lines.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        public static GUIManager instance;

        public GameObject interactName, interactPromptPrimary, interactPromptSecondary, interactPromptHold;
        public TextMeshProUGUI interactNameText, interactPromptText;

        private void Awake()
        {
            instance = this;
            interactName = new GameObject("InteractName", typeof(TextMeshProUGUI));
            interactPromptPrimary = new GameObject("InteractPromptPrimary", typeof(TextMeshProUGUI));
            interactPromptSecondary = new GameObject("InteractPromptSecondary");
            interactPromptHold = new GameObject("InteractPromptHold");
            interactNameText = interactName.GetComponent<TextMeshProUGUI>();
            interactPromptText = interactPromptPrimary.GetComponent<TextMeshProUGUI>();
        }

        public void RefreshInteractablePrompt() { }
    }
}
