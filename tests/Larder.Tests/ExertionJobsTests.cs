/*
 * Drives the Exertion settings through a sandboxed game world and measures the stamina and health
 * that simulated frames remove before and after each setting changes. Each test first takes an
 * unmodified baseline from a helper, then calls Set and compares the next measurement with that
 * baseline, so the baseline has to be taken before any Set call. The helpers reset the player
 * fields they read before every measurement, so repeated calls within a test start from the same
 * values.
 */
using UnityEngine;
using Xunit;

public class ExertionJobsTests : SandboxTest
{
    const string Exertion = "5 - Exertion";

    /// <summary>Stamina one frame of sprinting spends from a full bar.</summary>
    float RunSpend()
    {
        // Refills the bar to its maximum and sprints for exactly one frame, so the difference from
        // max is the cost of that frame; the run flag is cleared afterwards so later frames in the
        // test do not keep draining.
        var player = World.Player;
        player.m_stamina = player.GetMaxStamina();
        player.m_run = true;
        World.Frames(1);
        player.m_run = false;
        return player.GetMaxStamina() - player.m_stamina;
    }

    /// <summary>A monster as the game adds one; the frames outlast the quarter-second scan cache.</summary>
    void Enemy(string name, float distance)
    {
        var enemy = World.Piece(name).AddComponent<Humanoid>();
        enemy.m_faction = Character.Faction.ForestMonsters;
        // Enemies are placed along the x axis, so the distance argument is their distance from the
        // origin.
        enemy.transform.position = new Vector3(distance, 0f, 0f);
        World.Frames(3);
    }

    [Fact]
    public void RunCostScalesWhatCheckRunSpends()
    {
        float plain = RunSpend();
        Assert.True(plain > 0f);
        Set(Exertion, "Run Cost", 0.5f);
        // Run Cost 0.5 must halve the baseline, compared to four decimal places.
        Assert.Equal(plain * 0.5f, RunSpend(), 4);
    }

    [Fact]
    public void SafeAreaSprintIsFreeUntilAnEnemyIsInRange()
    {
        float plain = RunSpend();
        Set(Exertion, "Safe Area Stamina", true);
        // With Safe Area Stamina on and no enemy, a sprint frame costs nothing; once a Greyling is
        // 10 units away, the cost goes back to the full baseline.
        Assert.Equal(0f, RunSpend());
        Enemy("Greyling", 10f);
        Assert.Equal(plain, RunSpend(), 4);
    }

    [Fact]
    public void IgnoredNamesAndEnemiesBeyondTheRadiusKeepTheAreaSafe()
    {
        float plain = RunSpend();
        Set(Exertion, "Safe Area Stamina", true);
        Set(Exertion, "Safe Area Radius", 5f);
        // A Troll at 10 lies outside the radius of 5, so sprinting stays free; a Greyling at 3
        // inside the radius ends it.
        Enemy("Troll", 10f);
        Assert.Equal(0f, RunSpend());
        Enemy("Greyling", 3f);
        Assert.Equal(plain, RunSpend(), 4);
        // The list has spaces and a lower-case name, so the test expects entries to be trimmed and
        // matched regardless of case before the Greyling is ignored.
        Set(Exertion, "Safe Area Ignored Creatures", " greyling ,Neck");
        Assert.Equal(0f, RunSpend());
    }

    [Fact]
    public void DrowningDamageScalesAndSafeSwimmingNeitherDrownsNorStopsRegeneration()
    {
        var player = World.Player;
        player.m_swimming = true;
        player.m_onGround = false;
        // Zero stamina while swimming off the ground makes the frame drown the player; health is
        // reset to 20 each call, so the return value is that frame's damage.
        float Drown()
        {
            player.m_stamina = 0f;
            player.m_staminaRegenTimer = 0f;
            player.m_health = 20f;
            World.Frames(1);
            return 20f - player.m_health;
        }
        float plain = Drown();
        Assert.True(plain > 0f);
        Assert.Equal(0f, player.m_stamina);
        Set(Exertion, "Drowning Damage", 2f);
        Assert.Equal(plain * 2f, Drown(), 4);
        Set(Exertion, "Safe Area Stamina", true);
        // In a safe area, swimming with no stamina does no damage and regeneration still runs,
        // leaving stamina above zero.
        Assert.Equal(0f, Drown());
        Assert.True(player.m_stamina > 0f);
    }

    [Fact]
    public void BaseAndSkillStaminaApplyAndTheOriginalsComeBack()
    {
        var player = World.Player;
        player.m_skills.m_levels[Skills.SkillType.Run] = 50f;
        float stamina = player.GetMaxStamina();
        Set(Exertion, "Base Stamina", 80f);
        Set(Exertion, "Run Skill Stamina", 20f);
        Set(Exertion, "Base Health", 40f);
        // Worked values: Base Stamina 80 against the 50 restored later adds 30; Run Skill Stamina
        // 20 at Run level 50 adds 20 × 50/100 = 10.
        Assert.Equal(stamina + 30f + 10f, player.GetMaxStamina());
        Assert.Equal(40f, player.m_baseHP);
        Set(Exertion, "Base Stamina", 50f);
        Set(Exertion, "Run Skill Stamina", 0f);
        Set(Exertion, "Base Health", 25f);
        // Writing 50, 0 and 25 back must return max stamina to the value read before any change.
        Assert.Equal(stamina, player.GetMaxStamina());
    }

    [Fact]
    public void WorldRatesAndSkillGainFollowTheirSettings()
    {
        // Reading World builds the sandbox, so ZoneSystem.instance exists before its modifiers are
        // touched.
        _ = World;
        var zones = ZoneSystem.instance;
        zones.m_worldModifiers["StaminaRate"] = 1.5f;
        Set(Exertion, "Stamina Rate", 3f);
        // A non-zero Stamina Rate overrides the world modifier of 1.5, and 0 falls back to it; the
        // modifiers are then cleared and the rates recomputed so the 1.5 does not carry into the
        // rest of the test.
        Assert.Equal(3f, Game.m_staminaRate);
        Set(Exertion, "Stamina Rate", 0f);
        Assert.Equal(1.5f, Game.m_staminaRate);
        zones.m_worldModifiers.Clear();
        Game.UpdateWorldRates();

        Set(Exertion, "Jump Skill Gain", 2f);
        World.Player.RaiseSkill(Skills.SkillType.Jump, 1f);
        // With gain 2, one raise of 1 takes Jump from 0 to 2; at gain 1 the same raise adds 1,
        // giving 3.
        Assert.Equal(2f, World.Player.GetSkillLevel(Skills.SkillType.Jump));
        Set(Exertion, "Jump Skill Gain", 1f);
        World.Player.RaiseSkill(Skills.SkillType.Jump, 1f);
        Assert.Equal(3f, World.Player.GetSkillLevel(Skills.SkillType.Jump));
    }

    [Fact]
    public void ActionCostsScaleTheSpendAndLeaveTheGameFieldsAsTheyWere()
    {
        var player = World.Player;
        player.m_rightItem = new ItemDrop.ItemData();
        player.m_blocking = true;
        var harpoon = new SE_Harpoon { m_attacker = player };
        var line = World.Piece("FishingFloat").AddComponent<FishingFloat>();
        line.m_owner = player;
        line.m_pulling = true;
        float Spend(System.Action act)
        {
            player.m_stamina = 50f;
            act();
            return 50f - player.m_stamina;
        }
        foreach (var key in new[] { "Attack Cost", "Tool Cost", "Block Cost", "Fishing Cost", "Harpoon Cost" })
            Set(Exertion, key, 0.5f);
        // Each action is charged at half: an attack with 20 attack stamina costs 10, a block and
        // one second of harpoon drain at 10 cost 5, and one fixed update of pulling costs 0.5.
        Assert.Equal(10f, Spend(() => player.StartAttack(null, false)));
        Assert.Equal(10f, Spend(() => player.UpdatePlacement(true, 0.1f)));
        Assert.Equal(5f, Spend(() => player.BlockAttack(new HitData(), null)));
        Assert.Equal(5f, Spend(() => harpoon.UpdateStatusEffect(1f)));
        Assert.Equal(0.5f, Spend(line.FixedUpdate), 4);
        // After every call the game fields still hold their unscaled values, so the scaling lasts
        // only while the action runs.
        Assert.Equal((20f, 10f, 10f, 10f), (player.m_rightItem.m_shared.m_attack.m_attackStamina, player.m_blockStaminaDrain, harpoon.m_staminaDrain, line.m_pullStaminaUse));
    }

    [Fact]
    public void EncumberedCostScalesTheDrainAndSafeEncumbranceNeedsItsSwitch()
    {
        var player = World.Player;
        player.m_encumbered = true;
        float Drain()
        {
            // Each call resets stamina to 40 and runs one encumbered frame, so the result is that
            // frame's drain.
            player.m_stamina = 40f;
            World.Frames(1);
            return 40f - player.m_stamina;
        }
        float plain = Drain();
        Set(Exertion, "Encumbered Cost", 0.5f);
        Assert.Equal(plain * 0.5f, Drain(), 4);
        Set(Exertion, "Safe Area Stamina", true);
        // Safe Area Stamina alone does not change the encumbered drain; only with Safe Area
        // Encumbered as well does the frame regenerate, giving a negative drain, while the drain
        // field stays at 10.
        Assert.Equal(plain * 0.5f, Drain(), 4);
        Set(Exertion, "Safe Area Encumbered", true);
        Assert.True(Drain() < 0f);
        Assert.Equal(10f, player.m_encumberedStaminaDrain);
    }
}
