// Stand-in for the game (Assembly-CSharp): the player and what moves them - the teleport with
// its fades, black pause and clean-up, doors and their interactions, E at a door, the map, a
// fight, a quest script and a cutscene. Not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using LazyBearTechnology;
using UnityEngine;

public enum TakenControlType
{
    Teleport,
    Cutscene
}

public enum AnimationState
{
    Idle,
    Walk
}

public class PlayerController : MonoBehaviour
{
    private readonly HashSet<TakenControlType> _taken = new HashSet<TakenControlType>();

    public static event Action OnPlayerTeleported;

    public PlayerInteractionComponent PlayerInteractionComponent { get; } = new PlayerInteractionComponent();
    public PhysicalBody PhysicalBody { get; } = new PhysicalBody();
    public string Point { get; private set; } = "square";
    public bool Teleporting { get; private set; }
    public bool IsControlsEnabled => _taken.Count == 0;

    public bool IsControlEnabledByType(TakenControlType type)
    {
        return !_taken.Contains(type);
    }

    public void TakeControl(TakenControlType type)
    {
        _taken.Add(type);
    }

    public void ReturnControl(TakenControlType type)
    {
        _taken.Remove(type);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(TeleportDataBase data)
    {
        Teleporting = true;
        StartCoroutine(Move(data));
    }

    /// <summary>Fade to black, the black pause, the clean-up, the move, the fade back.</summary>
    private IEnumerator Move(TeleportDataBase data)
    {
        TakeControl(TakenControlType.Teleport);
        var fade = !data.donNotFade;
        if (fade)
        {
            var black = false;
            UIFade.Instance.FadeIn(0.3f, () => black = true, FadeFlag.None, true);
            while (!black)
            {
                yield return null;
            }
            MainGame.Say("black pause " + data.delayInFade.ToString("0.00", CultureInfo.InvariantCulture) + " s");
            var until = Time.unscaledTime + data.delayInFade;
            while (Time.unscaledTime < until)
            {
                yield return null;
            }
        }
        var cleanup = MainGame.HiddenOptimization().GetAwaiter();
        while (!cleanup.IsCompleted)
        {
            yield return null;
        }
        MainGame.PlayerData.currentGameSceneId = data.sceneId;
        Point = data.point;
        PlayerInteractionComponent.WgoUnderInteraction = null;
        MainGame.Say("player at " + data.point + " in " + data.sceneId);
        if (fade)
        {
            var back = false;
            UIFade.Instance.FadeOut(0.3f, () => back = true, FadeFlag.None);
            while (!back)
            {
                yield return null;
            }
        }
        ReturnControl(TakenControlType.Teleport);
        Teleporting = false;
        OnPlayerTeleported?.Invoke();
    }
}

public class PlayerInteractionComponent
{
    public Wgo WgoUnderInteraction { get; set; }
    public Wgo BigDropUnderInteraction { get; set; }
}

public class PhysicalBody
{
    public PlayerView PlayerView { get; } = new PlayerView();
}

public class PlayerView
{
    public PlayerAnimation PlayerAnimation { get; } = new PlayerAnimation();
}

public class PlayerAnimation
{
    public AnimationState AnimationState { get; set; }
}

public class PlayerInputHandler : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            Interact();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Interact()
    {
        var player = MainGame.PlayerController;
        var wgo = player.PlayerInteractionComponent.WgoUnderInteraction;
        if (wgo != null)
        {
            wgo.InteractionHandler.Interact(player);
        }
    }
}

public class TeleportDataBase
{
    public bool donNotFade;
    public float delayInFade = 0.3f;
    public string sceneId;
    public string point;

    public GameSceneData GetDestinationSceneData()
    {
        return new GameSceneData { id = sceneId };
    }
}

public class GameSceneData
{
    public string id;
}

/// <summary>An object of the world; a door teleports through its Target.</summary>
public class Wgo
{
    public Wgo(string id, TeleportDataBase target)
    {
        Id = id;
        Target = target;
        var slot = new CustomInteraction();
        slot.execution.Add(new LazyExpression("Teleport()"));
        Data = new WgoData { Definition = new ObjectDefinition { customInteraction = slot } };
        InteractionHandler = new CustomInteractionHandler(this);
    }

    public string Id { get; }
    public TeleportDataBase Target { get; }
    public WgoData Data { get; }
    public InteractionHandlerBase InteractionHandler { get; }
}

public class WgoData
{
    public ObjectDefinition Definition;
    public List<string> Events = new List<string>();
    public bool locked;
}

public class ObjectDefinition
{
    public CustomInteraction customInteraction;
    public CustomInteraction customInteraction2;
}

public class CustomInteraction
{
    public List<LazyExpression> execution = new List<LazyExpression>();
    public Func<WgoData, bool> condition;

    public bool IsInteractable(WgoData data)
    {
        return condition == null || condition(data);
    }
}

public interface IInteractionHandler
{
    bool HasInteraction();
}

public abstract class InteractionHandlerBase
{
    public abstract void Interact(PlayerController player);
}

public class CustomInteractionHandler : InteractionHandlerBase, IInteractionHandler
{
    private readonly Wgo _wgo;

    public CustomInteractionHandler(Wgo wgo)
    {
        _wgo = wgo;
    }

    bool IInteractionHandler.HasInteraction()
    {
        return !_wgo.Data.locked && Slot() != null;
    }

    private CustomInteraction Slot()
    {
        var def = _wgo.Data.Definition;
        return def.customInteraction != null && def.customInteraction.IsInteractable(_wgo.Data) ? def.customInteraction
            : def.customInteraction2 != null && def.customInteraction2.IsInteractable(_wgo.Data) ? def.customInteraction2 : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Interact(PlayerController player)
    {
        var slot = Slot();
        if (_wgo.Data.locked || slot == null)
        {
            MainGame.Say(_wgo.Id + " is locked");
            return;
        }
        foreach (var expression in slot.execution)
        {
            expression.Execute(_wgo, player);
        }
    }
}

public class MapPageWidget
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TravelTo(string sceneId)
    {
        MainGame.PlayerController.Teleport(new TeleportDataBase { sceneId = sceneId, point = "map sign" });
    }
}

public class FightingGameController
{
    /// <summary>The fight is over: the player comes to at home.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndFight()
    {
        MainGame.PlayerController.Teleport(new TeleportDataBase { sceneId = "village", point = "home" });
    }
}

public class QuestScript
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Run()
    {
        MainGame.PlayerController.Teleport(new TeleportDataBase { sceneId = "church", point = "altar" });
    }
}

public class CutscenePlayer
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play()
    {
        var player = MainGame.PlayerController;
        player.TakeControl(TakenControlType.Cutscene);
        player.Teleport(new TeleportDataBase { donNotFade = true, sceneId = "village", point = "square" });
        player.ReturnControl(TakenControlType.Cutscene);
    }
}

namespace LazyBearTechnology
{
    public class LazyExpressionBase
    {
        private readonly string expressionString;

        protected LazyExpressionBase(string expression)
        {
            expressionString = expression;
        }

        protected string Text => expressionString;
    }

    /// <summary>One step of an interaction; this world knows only Teleport(), through the object's own target.</summary>
    public class LazyExpression : LazyExpressionBase
    {
        public LazyExpression(string expression) : base(expression)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(Wgo wgo, PlayerController player)
        {
            if (Text.StartsWith("Teleport", StringComparison.Ordinal))
            {
                player.Teleport(wgo.Target);
            }
        }
    }
}
