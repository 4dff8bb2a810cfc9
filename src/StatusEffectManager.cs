/*
 * Turns named status effects loaded from JSON into per-unit state. Each manager keeps a list of
 * active effects, counts them down once per Update call, and folds them into move, attack, cast,
 * blindness and flee flags plus multiplied speed, attack and defence modifiers. LoadEffectsLookup
 * must fill the shared EffectsLookup before ApplyEffect can find anything. ApplyEffect and expiry
 * only mark EffectsChanged, so the flags are recomputed on the next Update, or at once by Clear.
 * Periodic life changes build up in LifeChange.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// One entry of the status-effect data, filled field by field from JSON. Active effects refer to it
/// by reference, so all units share one instance per name.
/// </summary>
public class EffectBlueprint
{
    public string Name;

    public bool CannotMove;
    public bool CannotAttack;
    public bool CannotCast;
    public bool IsBlind;
    public bool Flee;
    public int LifeChange;

    public bool Stacking;
    public float Duration;
    public float SpeedModifier = 1.0f;
    public float AttackModifier = 1.0f;
    public float DefenceModifier = 1.0f;
    public Color SpriteColor = Color.white;

    public string AnimationName;

    public float LifeChangeInterval = 0.5f;
}

/// <summary>
/// An active effect; TimeRemaining and TimeToLifeChange are tick counts that
/// StatusEffectManager.Update decrements.
/// </summary>
public class CurrentEffect
{
    public EffectBlueprint Blueprint;
    public int TimeRemaining;
    public int TimeToLifeChange;

    public CurrentEffect(EffectBlueprint eb, int timeremaining)
    {
        Blueprint = eb;
        TimeRemaining = timeremaining;
        // The first life change comes one full interval after the effect starts, not when it is
        // applied.
        TimeToLifeChange = TDMath.TimeToTick(eb.LifeChangeInterval);
    }
}


public class StatusEffectManager
{
    public List<CurrentEffect> CurrentEffects = new List<CurrentEffect>();

    public bool CanMove = true;
    public bool CanAttack = true;
    public bool CanCast = true;

    public float SpeedModifier = 1.0f;
    public float AttackModifier = 1.0f;
    public float DefenceModifier = 1.0f;

    public bool Flee;

    public bool IsBlind;

    public int LifeChange;

    private bool EffectsChanged;

    /// <summary>
    /// Shared by every manager and keyed by the JSON object key, which also becomes the blueprint's
    /// Name.
    /// </summary>
    public static Dictionary<string, EffectBlueprint> EffectsLookup = new Dictionary<string, EffectBlueprint>();

    public static void LoadEffectsLookup()
    {
        JSONClass effectsData = Utilities.LoadJsonClass("data/StatusEffects", false);
        foreach (var c in effectsData.AsObject)
        {
            EffectBlueprint eb = new EffectBlueprint();
            Utilities.PopulateFromJson(c.Value.AsObject, eb);

            eb.Name = c.Key;

            // Dictionary.Add throws on a key that is already present, so loading twice into the
            // same dictionary fails.
            EffectsLookup.Add(eb.Name, eb);
        }
    }

    /// <summary>
    /// Applies the named effect, returns true if we established a new effect
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="effectname">Effectname.</param>
    public bool ApplyEffect(Unit target, string effectname)
    {
        Debug.Log(effectname);
        if (effectname == string.Empty)
        {
            return false;
        }

        EffectBlueprint blueprint = null;
        EffectsLookup.TryGetValue(effectname, out blueprint);

        if (blueprint == null)
        {
            Debug.Log(effectname + " NOT FOUND IN EFFECTS.JSON");
            return false;
        }

        CurrentEffect currentEffect = null;
        bool refresh = false;
        // If not stacking, try to find current effect...
        if (blueprint.Stacking)
        {
            // Stacking effects always add a separate instance with its own timer, so the same slow
            // applied twice multiplies in twice.
            currentEffect = new CurrentEffect(blueprint, TDMath.TimeToTick(blueprint.Duration));
            CurrentEffects.Add(currentEffect);
            refresh = true;
        }
        else
        {
            // Non-stacking effects are matched by blueprint reference. A repeat only extends the
            // timer back to the full duration, never shortens it, and returns false.
            foreach (CurrentEffect e in CurrentEffects)
            {
                if (e.Blueprint == blueprint)
                {
                    currentEffect = e;
                    if (currentEffect.TimeRemaining < TDMath.TimeToTick(blueprint.Duration))
                    {
                        currentEffect.TimeRemaining = TDMath.TimeToTick(blueprint.Duration);
                    }
                    break;
                }
            }
            // no effect of the right category, create it
            if (currentEffect == null)
            {
                currentEffect = new CurrentEffect(blueprint, TDMath.TimeToTick(blueprint.Duration));
                CurrentEffects.Add(currentEffect);
                refresh = true;
            }
        }

        // The flags change only on the next Update, so the unit keeps its old state until then.
        EffectsChanged = true;

        return refresh;
    }

    public void Clear()
    {
        CurrentEffects.Clear();
        // Unlike ApplyEffect, clearing recalculates at once.
        CalculateEffects();
    }

    /// <summary>
    /// Starts from the neutral state; then any effect with a restriction wins and the modifiers
    /// multiply, e.g. speed modifiers 0.5 and 0.8 give 0.4. LifeChange is not touched here.
    /// </summary>
    private void CalculateEffects()
    {
        CanMove = CanAttack = CanCast = true;
        this.IsBlind = false;
        this.Flee = false;

        this.SpeedModifier = 1.0f;
        this.AttackModifier = 1.0f;
        this.DefenceModifier = 1.0f;

        // If any effect says no, no it is
        foreach (CurrentEffect ce in CurrentEffects)
        {
            EffectBlueprint e = ce.Blueprint;

            if (e.CannotMove)
            {
                CanMove = false;
            }
            if (e.CannotAttack)
            {
                CanAttack = false;
            }
            if (e.Flee)
            {
                Flee = true;
            }
            if (e.CannotCast)
            {
                CanCast = false;
            }
            if (e.IsBlind)
            {
                IsBlind = true;
            }

            SpeedModifier *= e.SpeedModifier;
            AttackModifier *= e.AttackModifier;
            DefenceModifier *= e.DefenceModifier;
        }
    }

    public void Update()
    {
        // Handle LifeChanges
        foreach (CurrentEffect ce in CurrentEffects)
        {
            // LifeChange keeps adding up across calls, and nothing in this class resets it. An
            // effect with LifeChange -2 and an interval of N ticks adds -2 every N calls.
            if (ce.Blueprint.LifeChange != 0)
            {
                ce.TimeToLifeChange--;
                if (ce.TimeToLifeChange <= 0)
                {
                    LifeChange += ce.Blueprint.LifeChange;
                    ce.TimeToLifeChange = TDMath.TimeToTick(ce.Blueprint.LifeChangeInterval);
                }
            }
        }

        // Walks backwards so that RemoveAt does not skip the next item. An effect is removed once
        // TimeRemaining drops below zero, so one created with N ticks is removed on the (N+1)th
        // Update.
        for (int i = CurrentEffects.Count-1; i >= 0; i--)
        {
            CurrentEffect c = CurrentEffects[i];
            c.TimeRemaining--;
            if (c.TimeRemaining < 0)
            {
                EffectsChanged = true;

                CurrentEffects.RemoveAt(i);
            }
        }

        if (EffectsChanged)
        {
            EffectsChanged = false;
            CalculateEffects();
        }
    }
}
