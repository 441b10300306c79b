// Stand-in for the game's assembly: Player, with plain food, stamina and skill rules (only what Larder calls or patches).
using System.Collections.Generic;
using UnityEngine;

public class Player : Humanoid
{
    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }

    public const int MaxFoods = 3;

    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_stamina;
    public float m_eitr;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_staminaRegenTimer;
    public float m_staminaRegenTimeMultiplier = 1f;
    public float m_eiterRegen = 5f;
    public float m_eitrRegenDelay = 1f;
    public float m_eitrRegenTimer;
    public bool m_resting;
    public float m_restTimer;
    public float m_restDelay = 20f;
    public int m_comfortLevel = 1;
    public SE_Rested m_restedEffect = new SE_Rested { m_name = "Rested" };
    public float m_runStaminaDrain = 10f;
    public float m_sneakStaminaDrain = 5f;
    public float m_swimStaminaDrainMinSkill = 5f;
    public float m_swimStaminaDrainMaxSkill = 2f;
    public float m_encumberedStaminaDrain = 10f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_foodUpdateTimer;
    public float m_foodRegenTimer;
    public float m_wakeupTimer = -1f;
    public List<Food> m_foods = new List<Food>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Skills m_skills = new Skills();
    public CraftingStation m_currentStation;
    public Animator m_animator;
    public Vector3 m_moveDir;
    public bool m_run;
    public bool m_crouchToggled;
    public bool m_inDodge;
    public bool m_encumbered;
    public bool m_wallRunning;
    public bool m_teleporting;
    public bool m_inIntro;
    public bool m_inCutscene;

    public override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        m_foods = new List<Food>();
        m_customData = new Dictionary<string, string>();
        m_skills = new Skills();
        m_animator = GetComponent<Animator>();
        s_players.Add(this);
        m_health = GetMaxHealth();
        m_stamina = GetMaxStamina();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
            m_localPlayer = null;
    }

    // Becomes the local player and wakes up over one second.
    public void OnSpawned()
    {
        m_localPlayer = this;
        m_wakeupTimer = 0f;
        if (m_nview != null && m_nview.IsValid())
            m_nview.GetZDO().Set(ZDOVars.s_wakeup, true);
    }

    public void Update()
    {
        float dt = Time.deltaTime;
        if (m_wakeupTimer >= 0f && (m_wakeupTimer += dt) > 1f)
        {
            m_wakeupTimer = -1f;
            if (m_nview != null && m_nview.IsValid())
                m_nview.GetZDO().Set(ZDOVars.s_wakeup, false);
        }
        UpdateFood(dt, false);
        CheckRun(m_moveDir, dt);
        if (m_crouchToggled)
            OnSneaking(dt);
        if (IsSwimming())
            OnSwimming(m_moveDir, dt);
        UpdateStats(dt);
        UpdateEnvStatusEffects(dt);
    }

    public long GetPlayerID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_playerID, 0L) : 0L;

    public void SetPlayerID(long playerID, string name)
    {
        m_name = name;
        m_nview.GetZDO().Set(ZDOVars.s_playerID, playerID);
        m_nview.GetZDO().Set(ZDOVars.s_playerName, name);
    }

    public bool InIntro() => m_inIntro;
    public bool IsCrouching() => m_crouchToggled;
    public bool IsTeleporting() => m_teleporting;
    public bool InCutscene() => m_inCutscene;
    public bool InDodge() => m_inDodge;
    public bool IsEncumbered() => m_encumbered;
    public float GetStamina() => m_stamina;
    public float GetEitr() => m_eitr;
    public List<Food> GetFoods() => m_foods;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    public bool HaveStamina(float amount = 0f) => m_stamina > amount;

    // A free action neither spends stamina nor delays its regeneration.
    public void UseStamina(float stamina)
    {
        if (stamina <= 0f)
            return;
        m_stamina = Mathf.Max(0f, m_stamina - stamina * Game.m_staminaRate);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    public override float GetMaxHealth()
    {
        GetTotalFoodValue(out float hp, out _, out _);
        return hp;
    }

    public float GetMaxStamina()
    {
        GetTotalFoodValue(out _, out float stamina, out _);
        return stamina;
    }

    public float GetMaxEitr()
    {
        GetTotalFoodValue(out _, out _, out float eitr);
        return eitr;
    }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        Food food = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        bool can = food != null ? food.CanEatAgain() : m_foods.Count < MaxFoods;
        if (!can && showMessages)
            Message(MessageHud.MessageType.Center, food != null ? "$msg_nomore " + item.m_shared.m_name : "$msg_cantconsumemore");
        return can;
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        Food food = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (food == null)
        {
            if (m_foods.Count >= MaxFoods)
                return false;
            food = new Food();
            m_foods.Add(food);
        }
        else if (!food.CanEatAgain())
            return false;
        food.m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
        food.m_item = item;
        food.m_time = item.m_shared.m_foodBurnTime;
        food.m_health = item.m_shared.m_food;
        food.m_stamina = item.m_shared.m_foodStamina;
        food.m_eitr = item.m_shared.m_foodEitr;
        return true;
    }

    // Eats a food or drinks a mead, then takes one of it from the inventory.
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item == null || !inventory.ContainsItem(item) || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
            return;
        ItemDrop.ItemData.SharedData shared = item.m_shared;
        if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
        {
            if (!CanEat(item, true) || !EatFood(item))
                return;
        }
        else if (shared.m_consumeStatusEffect == null)
            return;
        if (shared.m_consumeStatusEffect != null)
            m_seman.AddStatusEffect(shared.m_consumeStatusEffect, true);
        inventory.RemoveItem(item, 1);
    }

    // Food burns once a second (or at once when forced) at the world's food rate; food heals every ten seconds.
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer >= 1f || forceUpdate)
        {
            float elapsed = m_foodUpdateTimer;
            m_foodUpdateTimer = 0f;
            foreach (Food food in m_foods.ToArray())
            {
                food.m_time -= elapsed * Game.m_foodRate;
                if (food.m_time <= 0f)
                    m_foods.Remove(food);
            }
            m_health = Mathf.Min(m_health, GetMaxHealth());
            m_stamina = Mathf.Min(m_stamina, GetMaxStamina());
            m_eitr = Mathf.Min(m_eitr, GetMaxEitr());
        }
        m_foodRegenTimer += dt;
        if (m_foodRegenTimer < 10f)
            return;
        m_foodRegenTimer = 0f;
        float regen = 0f;
        foreach (Food food in m_foods)
            regen += food.m_item.m_shared.m_foodRegen;
        if (regen <= 0f)
            return;
        float multiplier = 1f;
        m_seman.ModifyHealthRegen(ref multiplier);
        Heal(regen * multiplier, true);
    }

    // Encumbrance drains stamina; regeneration waits for the delay after spending and stops while
    // encumbered, floating, attacking, dodging or wall running.
    public void UpdateStats(float dt)
    {
        if (InIntro() || IsTeleporting())
            return;
        if (IsEncumbered())
            m_stamina = Mathf.Max(0f, m_stamina - m_encumberedStaminaDrain * dt * Game.m_staminaRate);
        m_staminaRegenTimer -= dt;
        float max = GetMaxStamina();
        bool blocked = IsEncumbered() || IsSwimming() && !IsOnGround() || InAttack() || InDodge() || m_wallRunning;
        if (!blocked && m_staminaRegenTimer <= 0f && m_stamina < max)
        {
            float regen = m_staminaRegen + (1f - m_stamina / max) * m_staminaRegen * m_staminaRegenTimeMultiplier;
            float multiplier = 1f;
            m_seman.ModifyStaminaRegen(ref multiplier);
            regen *= multiplier;
            if (IsBlocking())
                regen *= 0.8f;
            m_stamina = Mathf.Min(max, m_stamina + regen * dt * Game.m_staminaRegenRate);
        }
        if (m_nview != null && m_nview.IsValid())
            m_nview.GetZDO().Set(ZDOVars.s_stamina, m_stamina);
        m_eitrRegenTimer -= dt;
        float maxEitr = GetMaxEitr();
        if (m_eitrRegenTimer <= 0f && m_eitr < maxEitr)
        {
            float eitrMultiplier = 1f;
            m_seman.ModifyEitrRegen(ref eitrMultiplier);
            m_eitr = Mathf.Min(maxEitr, m_eitr + m_eiterRegen * eitrMultiplier * dt);
        }
    }

    public bool CheckRun(Vector3 moveDir, float dt)
    {
        if (!m_run)
            return false;
        float drain = m_runStaminaDrain * dt * Game.m_moveStaminaRate;
        if (drain > 0f && !HaveStamina(drain))
        {
            m_run = false;
            return false;
        }
        UseStamina(drain);
        return true;
    }

    public float GetDodgeStaminaUse() => m_dodgeStaminaUsage;

    public void UseEitr(float eitr)
    {
        if (eitr <= 0f)
            return;
        m_eitr = Mathf.Max(0f, m_eitr - eitr);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    // Resting for the rest delay grants Rested, timed by comfort.
    public void UpdateEnvStatusEffects(float dt)
    {
        if (!m_resting)
        {
            m_restTimer = 0f;
            return;
        }
        if ((m_restTimer += dt) < m_restDelay)
            return;
        m_restTimer = 0f;
        var rested = (SE_Rested)m_seman.AddStatusEffect(m_restedEffect, true);
        rested.UpdateTTL(m_comfortLevel);
    }

    // A placement input with a tool in the right hand spends the tool's stamina.
    public void UpdatePlacement(bool takeInput, float dt)
    {
        ItemDrop.ItemData tool = GetRightItem();
        if (takeInput && tool != null)
            UseStamina(tool.m_shared.m_attack.m_attackStamina);
    }

    public void OnSneaking(float dt) => UseStamina(m_sneakStaminaDrain * dt * Game.m_moveStaminaRate);

    // Strokes cost stamina that falls with the swim skill; out of stamina, the player drowns.
    public void OnSwimming(Vector3 targetVel, float dt)
    {
        if (targetVel.magnitude > 0.1f)
            UseStamina(Mathf.Lerp(m_swimStaminaDrainMinSkill, m_swimStaminaDrainMaxSkill, GetSkillFactor(Skills.SkillType.Swim)) * dt * Game.m_moveStaminaRate);
        if (m_stamina > 0f)
            return;
        var hit = new HitData { m_hitType = HitData.HitType.Drowning };
        hit.m_damage.m_damage = GetMaxHealth() * 0.05f * dt;
        Damage(hit);
    }

    /// <summary>
    /// The discover and qualityLevel arguments are ignored in this stub, whereas the game uses
    /// qualityLevel to pick how much each requirement needs at that quality.
    /// </summary>
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount)
    {
        int met = 0;
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem == null)
                continue;
            ItemDrop.ItemData wanted = requirement.m_resItem.m_itemData;
            if (m_inventory.CountItems(wanted.m_shared.m_name, wanted.m_quality, true) >= requirement.m_amount * amount)
                met++;
            else if (!piece.m_requireOnlyOneIngredient)
                return false;
        }
        return !piece.m_requireOnlyOneIngredient || met > 0;
    }
}
