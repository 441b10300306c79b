/*
 * Harmony patches that scale player stamina costs for running, jumping, dodging, sneaking,
 * swimming and carrying too much, add a custom regeneration pass, and override world rates from
 * configuration. Most cost patches share one pattern: a prefix multiplies a stamina field through
 * CostRules.Scale and keeps the returned ScaledFields in __state, and a finalizer hands it back to
 * CostRules.Restore. This means the changed value exists only while the game method runs.
 * UpdateStatsPatch coordinates the regeneration and encumbrance rules around Player.UpdateStats
 * and opens a StaminaCapture window for the status-effect multiplier. WorldRates recomputes world
 * rates when relevant settings change.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster
{
    [HarmonyPatch(typeof(Player), nameof(Player.CheckRun))]
    public static class RunCostPatch
    {
        /// <summary>
        /// Harmony skips the whole patch when Prepare returns false, so CheckRun stays untouched
        /// unless a run-cost setting is customized or safe stamina applies to sprinting.
        /// </summary>
        public static bool Prepare() => Customized.Any(
            Settings.RunCost,
            Settings.OutOfCombatRunCost) || SafeStamina.Applies(SafeStaminaAction.Sprint);

        [HarmonyPrefix]
        public static void Prefix(
            Player __instance,
            out ScaledFields __state)
        {
            // The configured cost and the out-of-combat factor multiply. For example, if RunCost
            // is 0.5 and OutOfCombatFactor returns 0.5, the drain is scaled by 0.25.
            var factor = NativeFeastMaster.Value<float>(Settings.RunCost) *
                         CostRules.OutOfCombatFactor(
                             __instance,
                             NativeFeastMaster.Value<float>(Settings.OutOfCombatRunCost));

            // Safe stamina receives the already combined factor and returns the one actually used,
            // so it is applied after the configured multipliers.
            factor = SafeStamina.Multiplier(
                __instance,
                SafeStaminaAction.Sprint,
                factor);

            // The field is passed by ref and the returned ScaledFields travels through __state to
            // the finalizer, which needs it to put the drain back.
            __state = CostRules.Scale(
                ref __instance.m_runStaminaDrain,
                factor);
        }

        /// <summary>
        /// A finalizer runs whether CheckRun returns or throws, so the drain is restored on every
        /// call and repeated calls do not compound the scaling.
        /// </summary>
        [HarmonyFinalizer]
        public static void Finalizer(
            Player __instance,
            ScaledFields __state)
        {
            CostRules.Restore(
                ref __instance.m_runStaminaDrain,
                __state);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Jump))]
    public static class JumpCostPatch
    {
        public static bool Prepare() => Customized.Any(
            Settings.JumpCost,
            Settings.OutOfCombatJumpCost,
            Settings.SkillDiscount) || SafeStamina.Applies(SafeStaminaAction.Jump);

        [HarmonyPrefix]
        public static void Prefix(
            Character __instance,
            out ScaledFields __state)
        {
            // __state is an out parameter and must be assigned on every path; non-players leave it
            // default, and the finalizer still passes that default to Restore.
            __state = default;
            // Jump is patched on Character, so it also fires for non-player characters; only
            // players get their jump usage rescaled.
            if (__instance is not Player player)
            {
                return;
            }

            // Jumping multiplies three factors: configured cost, out-of-combat factor and a skill
            // discount based on the Jump skill.
            var factor = NativeFeastMaster.Value<float>(Settings.JumpCost) *
                         CostRules.OutOfCombatFactor(
                             player,
                             NativeFeastMaster.Value<float>(Settings.OutOfCombatJumpCost)) *
                         CostRules.SkillDiscountFactor(player, Skills.SkillType.Jump);

            factor = SafeStamina.Multiplier(
                player,
                SafeStaminaAction.Jump,
                factor);

            __state = CostRules.Scale(
                ref __instance.m_jumpStaminaUsage,
                factor);
        }

        [HarmonyFinalizer]
        public static void Finalizer(
            Character __instance,
            ScaledFields __state)
        {
            CostRules.Restore(
                ref __instance.m_jumpStaminaUsage,
                __state);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.GetDodgeStaminaUse))]
    public static class DodgeCostPatch
    {
        /// <summary>
        /// Dodging has no safe-stamina term, unlike the run, jump, sneak and swim patches.
        /// </summary>
        public static bool Prepare() => Customized.Any(
            Settings.DodgeCost,
            Settings.OutOfCombatDodgeCost,
            Settings.SkillDiscount);

        /// <summary>
        /// The cost is adjusted on the returned value instead of a field, so there is nothing to
        /// restore afterwards.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(
            Player __instance,
            ref float __result)
        {
            __result *= NativeFeastMaster.Value<float>(Settings.DodgeCost) *
                        CostRules.OutOfCombatFactor(
                            __instance,
                            NativeFeastMaster.Value<float>(Settings.OutOfCombatDodgeCost)) *
                        CostRules.SkillDiscountFactor(
                            __instance,
                            Skills.SkillType.Dodge);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSneaking))]
    public static class SneakCostPatch
    {
        public static bool Prepare() => Customized.Any(
            Settings.SneakCost,
            Settings.OutOfCombatSneakCost,
            Settings.FreeSneakingWithoutEnemies) || SafeStamina.Applies(SafeStaminaAction.Sneak);

        [HarmonyPrefix]
        public static void Prefix(
            Player __instance,
            out ScaledFields __state)
        {
            // When sneaking is free the factor starts at 0, but it still passes through
            // SafeStamina.Multiplier, which returns the factor that is finally used.
            var factor = CostRules.SneakingIsFree(__instance)
                ? 0f
                : NativeFeastMaster.Value<float>(Settings.SneakCost) *
                  CostRules.OutOfCombatFactor(
                      __instance,
                      NativeFeastMaster.Value<float>(Settings.OutOfCombatSneakCost));

            factor = SafeStamina.Multiplier(
                __instance,
                SafeStaminaAction.Sneak,
                factor);

            __state = CostRules.Scale(
                ref __instance.m_sneakStaminaDrain,
                factor);
        }

        [HarmonyFinalizer]
        public static void Finalizer(
            Player __instance,
            ScaledFields __state)
        {
            CostRules.Restore(
                ref __instance.m_sneakStaminaDrain,
                __state);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSwimming))]
    public static class SwimCostPatch
    {
        public static bool Prepare() => Customized.Any(Settings.SwimCost) || SafeStamina.Applies(SafeStaminaAction.Swim);

        [HarmonyPrefix]
        public static void Prefix(
            Player __instance,
            out ScaledFields __state)
        {
            // Swimming uses only the SwimCost setting, with no out-of-combat or skill term.
            var factor = SafeStamina.Multiplier(
                __instance,
                SafeStaminaAction.Swim,
                NativeFeastMaster.Value<float>(Settings.SwimCost));

            // Both the min-skill and max-skill drain fields are scaled by the same factor and
            // restored together from one ScaledFields.
            __state = CostRules.Scale(
                ref __instance.m_swimStaminaDrainMinSkill,
                ref __instance.m_swimStaminaDrainMaxSkill,
                factor);
        }

        [HarmonyFinalizer]
        public static void Finalizer(
            Player __instance,
            ScaledFields __state)
        {
            CostRules.Restore(
                ref __instance.m_swimStaminaDrainMinSkill,
                ref __instance.m_swimStaminaDrainMaxSkill,
                __state);
        }
    }

    /// <summary>
    /// Carries no Harmony attribute; UpdateStatsPatch calls Scale in its prefix and Restore in its
    /// finalizer.
    /// </summary>
    public static class EncumberedCostRule
    {
        public static bool Rules() => Customized.Any(Settings.EncumberedCost) || SafeStamina.Applies(SafeStaminaAction.Encumbered);

        public static ScaledFields Scale(Player player)
        {
            // A negative configured cost is raised to 0 here before safe stamina sees it; the
            // other cost patches do not clamp.
            var factor = UnityEngine.Mathf.Max(
                0f,
                NativeFeastMaster.Value<float>(Settings.EncumberedCost));

            factor = SafeStamina.Multiplier(
                player,
                SafeStaminaAction.Encumbered,
                factor);

            return CostRules.Scale(
                ref player.m_encumberedStaminaDrain,
                factor);
        }

        public static void Restore(Player player, ScaledFields saved) =>
            CostRules.Restore(
                ref player.m_encumberedStaminaDrain,
                saved);
    }

    /// <summary>
    /// Returns a multiplier that is strength at fraction 0, 1 at pivot, and 1/strength at fraction
    /// 1, linear in between. With strength 2 and pivot 0.5, fraction 0.25 gives Lerp(2,1,0.5)=1.5
    /// and fraction 0.75 gives Lerp(1,0.5,0.5)=0.75.
    /// </summary>
    public static class RegenCurve
    {
        public static float Factor(
            float fraction,
            float strength,
            float pivot)
        {
            // A non-positive or near-1 strength yields the neutral 1, which also keeps 1/strength
            // from dividing by zero.
            if (strength <= 0f || UnityEngine.Mathf.Approximately(strength, 1f))
            {
                return 1f;
            }

            fraction = UnityEngine.Mathf.Clamp01(fraction);
            pivot = UnityEngine.Mathf.Clamp01(pivot);
            // After clamping, fraction < pivot implies pivot > 0, so fraction / pivot cannot
            // divide by zero.
            if (fraction < pivot)
            {
                return UnityEngine.Mathf.Lerp(
                    strength,
                    1f,
                    fraction / pivot);
            }

            var tail = 1f - pivot;
            // Pivot 1 leaves no tail; fraction can then only equal 1, and 1 is returned instead of
            // dividing by zero.
            return tail <= 0f
                ? 1f
                : UnityEngine.Mathf.Lerp(
                    1f,
                    1f / strength,
                    (fraction - pivot) / tail);
        }
    }

    public static class RestrictedStaminaRegen
    {
        public static bool Rules() => Customized.Any(
            Settings.EncumberedRegenFraction,
            Settings.SwimmingRegenFraction,
            Settings.SwimmingRegenDelay);

        /// <summary>
        /// Called from the UpdateStats postfix, so the stamina it adds is on top of whatever the
        /// game's own update already did this frame.
        /// </summary>
        public static void Apply(Player player, float dt)
        {
            var blockedRegenAllowed = SafeStamina.AllowsBlockedRegeneration(player);
            // Intro and teleporting always stop this pass; attacking, dodging and wall running
            // stop it only when safe stamina does not allow blocked regeneration.
            if (player.InIntro() ||
                player.IsTeleporting() ||
                (!blockedRegenAllowed &&
                 (player.InAttack() ||
                  player.InDodge() ||
                  player.m_wallRunning)))
            {
                return;
            }

            // With blocked regeneration allowed, regen runs at full strength; otherwise
            // RegenFraction yields 0 except while encumbered or swimming off the ground.
            var fraction = blockedRegenAllowed ? 1f : RegenFraction(player);
            if (fraction <= 0f)
            {
                return;
            }

            var maxStamina = player.GetMaxStamina();
            // Nothing is added at full stamina or while the regen delay timer is still positive.
            if (player.m_stamina >= maxStamina || player.m_staminaRegenTimer > 0f)
            {
                return;
            }

            var regen = Regen(player, maxStamina);
            if (player.IsBlocking())
            {
                // Blocking keeps 80% of the regeneration.
                regen *= 0.8f;
            }

            regen *= fraction;
            // For example, regen 6, fraction 0.5, dt 0.02 and world regen rate 1 add 0.06 stamina,
            // clamped to the maximum.
            player.m_stamina = UnityEngine.Mathf.Min(
                maxStamina,
                player.m_stamina + regen * dt * Game.m_staminaRegenRate);
            // The new stamina is written to the ZDO so the networked value matches the local one.
            player.m_nview.GetZDO().Set(ZDOVars.s_stamina, player.m_stamina);
        }

        private static float RegenFraction(Player player)
        {
            // Encumbrance is checked before swimming and takes precedence over it.
            if (player.IsEncumbered())
            {
                return UnityEngine.Mathf.Clamp01(
                    NativeFeastMaster.Value<float>(Settings.EncumberedRegenFraction));
            }

            // Only swimming while off the ground gets a swim fraction; everything else gets 0.
            if (!player.IsSwimming() || player.IsOnGround())
            {
                return 0f;
            }

            // Swim regeneration starts only after the configured delay since the last stroke.
            return SwimmingRegenDelayPatch.DelayElapsed()
                ? UnityEngine.Mathf.Clamp01(
                    NativeFeastMaster.Value<float>(Settings.SwimmingRegenFraction))
                : 0f;
        }

        private static float Regen(Player player, float maxStamina)
        {
            // Regen grows as stamina drops: base + (1 - stamina/max) × base × timeMultiplier. With
            // base 5, stamina 25 of 100 and multiplier 1, this gives 5 + 0.75 × 5 = 8.75.
            var regen = player.m_staminaRegen +
                        (1f - (player.m_stamina / maxStamina)) *
                        player.m_staminaRegen *
                        player.m_staminaRegenTimeMultiplier;
            // The status-effect multiplier captured during this update is preferred; without a
            // capture the status effects are asked directly, starting from 1.
            if (!StaminaCapture.TryGet(player, out var multiplier))
            {
                multiplier = 1f;
                player.m_seman.ModifyStaminaRegen(ref multiplier);
            }

            return regen * multiplier;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSwimming))]
    public static class SwimmingRegenDelayPatch
    {
        /// <summary>
        /// Second patch on OnSwimming, active only when restricted regeneration rules changed; it
        /// only records stroke times.
        /// </summary>
        public static bool Prepare() => ChangedRules.RestrictedRegen;

        [HarmonyPostfix]
        public static void Postfix(UnityEngine.Vector3 targetVel)
        {
            // A target velocity above 0.1 counts as a swim stroke.
            if (targetVel.magnitude > 0.1f)
            {
                lastStrokeTime = UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// A negative configured delay counts as 0.
        /// </summary>
        public static bool DelayElapsed() =>
            UnityEngine.Time.time - lastStrokeTime >=
            UnityEngine.Mathf.Max(
                0f,
                NativeFeastMaster.Value<float>(Settings.SwimmingRegenDelay));

        /// <summary>
        /// Static and shared by every player. Starting at -1000 makes the delay count as elapsed
        /// from the beginning unless it is set to about 1000 seconds or more.
        /// </summary>
        private static float lastStrokeTime = -1000f;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateStats), new[] { typeof(float) })]
    public static class UpdateStatsPatch
    {
        public static bool Prepare() => ChangedRules.RegenBasics ||
                                       ChangedRules.EncumberedCost ||
                                       ChangedRules.RestrictedRegen ||
                                       SafeStamina.Enabled;

        [HarmonyPrefix]
        public static void Prefix(
            Player __instance,
            out UpdateStatsSaved __state)
        {
            // Fields whose rule is off stay default and are still handed to Restore in the
            // finalizer.
            __state = default;
            if (ChangedRules.RegenBasics)
            {
                __state.Regen = RegenBasicsRule.Scale(__instance);
            }

            if (ChangedRules.EncumberedCost)
            {
                __state.Encumbered = EncumberedCostRule.Scale(__instance);
            }

            if (ChangedRules.RestrictedRegen || SafeStamina.Enabled)
            {
                // Begin opens the capture window for this player's SEMan before the original runs;
                // calls to Seen during the window can record the regen multiplier.
                StaminaCapture.Begin(__instance);
            }
        }

        [HarmonyPostfix]
        public static void Postfix(Player __instance, float dt)
        {
            if (ChangedRules.RestrictedRegen || SafeStamina.Enabled)
            {
                RestrictedStaminaRegen.Apply(__instance, dt);
            }
        }

        [HarmonyFinalizer]
        public static void Finalizer(
            Player __instance,
            UpdateStatsSaved __state)
        {
            // End runs first so later Seen calls are ignored and TryGet fails outside an update;
            // the two restores then undo the prefix scaling.
            StaminaCapture.End();
            RegenBasicsRule.Restore(
                __instance,
                __state.Regen);
            EncumberedCostRule.Restore(
                __instance,
                __state.Encumbered);
        }
    }

    /// <summary>
    /// Holds static state for one stats update at a time: the SEMan being watched and the first
    /// regen multiplier reported for it.
    /// </summary>
    internal static class StaminaCapture
    {
        private static SEMan? watched;
        private static bool seen;
        private static float multiplier;

        public static void Begin(Player player)
        {
            watched = player.m_seman;
            seen = false;
        }

        public static void End() => watched = null;

        public static void Seen(SEMan seman, float value)
        {
            // Only the first value per window is kept, and only from the watched SEMan.
            if (seen || watched == null || seman != watched)
            {
                return;
            }

            multiplier = value;
            seen = true;
        }

        public static bool TryGet(Player player, out float value)
        {
            value = multiplier;
            // The stored multiplier may be stale, so TryGet also requires a value seen in this
            // window from the same player's SEMan.
            return seen && watched != null && player.m_seman == watched;
        }
    }

    public static class WorldRates
    {
        public static void HookConfig(BepInEx.Configuration.ConfigFile config)
        {
            config.SettingChanged += Changed;
            config.ConfigReloaded += Reloaded;
        }

        public static void UnhookConfig(BepInEx.Configuration.ConfigFile config)
        {
            config.SettingChanged -= Changed;
            config.ConfigReloaded -= Reloaded;
        }

        private static void Changed(
            object sender,
            BepInEx.Configuration.SettingChangedEventArgs args)
        {
            // Only changes in the "5 - Exertion" section trigger a refresh; a full reload always
            // does.
            if (args.ChangedSetting.Definition.Section ==
                "5 - Exertion")
            {
                Refresh();
            }
        }

        private static void Reloaded(object? sender, System.EventArgs args) =>
            Refresh();

        public static void Refresh()
        {
            // Both instances must exist, which is only the case while a world is loaded.
            if (ZoneSystem.instance != null && Game.instance != null)
            {
                ZoneSystem.instance.UpdateWorldRates();
            }
        }

        public static void ApplyOverrides()
        {
            Override(ref Game.m_foodRate, NativeFeastMaster.Value<float>(Settings.FoodRate));
            Override(
                ref Game.m_staminaRate,
                NativeFeastMaster.Value<float>(Settings.StaminaRate));
            Override(
                ref Game.m_moveStaminaRate,
                NativeFeastMaster.Value<float>(Settings.MoveStaminaRate));
            Override(
                ref Game.m_staminaRegenRate,
                NativeFeastMaster.Value<float>(Settings.StaminaRegenRate));
        }

        private static void Override(ref float rate, float value)
        {
            // A non-positive setting leaves the rate the game computed.
            if (value > 0f)
            {
                rate = value;
            }
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.UpdateWorldRates))]
    public static class WorldRatesPatch
    {
        public static bool Prepare() => Customized.Any(
            Settings.FoodRate,
            Settings.StaminaRate,
            Settings.MoveStaminaRate,
            Settings.StaminaRegenRate);

        /// <summary>
        /// Recomputing on install and removal makes the rates reflect whether the override patch is
        /// active.
        /// </summary>
        public static void Installed() => WorldRates.Refresh();

        public static void Removed() => WorldRates.Refresh();

        /// <summary>
        /// Running after UpdateWorldRates lets the configured overrides replace the rates the game
        /// just set.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix() => WorldRates.ApplyOverrides();
    }
}
