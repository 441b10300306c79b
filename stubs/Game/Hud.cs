// Stand-in for the game's assembly: Hud, the food slots and stat numbers (plain, only what Larder calls or patches).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public Image[] m_foodBars = new Image[0];
    public Image[] m_foodIcons = new Image[0];
    public TMP_Text[] m_foodTime = new TMP_Text[0];
    public TMP_Text m_healthText;
    public TMP_Text m_staminaText;
    public TMP_Text m_eitrText;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
            return;
        UpdateFood(player);
        UpdateHealth(player);
        UpdateStamina(player, Time.deltaTime);
        UpdateEitr(player, Time.deltaTime);
    }

    // Shows a bar and an icon per eaten food, and its minutes left.
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();
        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            bool used = i < foods.Count;
            m_foodIcons[i].gameObject.SetActive(used);
            if (i < m_foodBars.Length)
                m_foodBars[i].gameObject.SetActive(used);
            if (i < m_foodTime.Length)
                m_foodTime[i].text = used ? Math.Ceiling(foods[i].m_time / 60f) + "m" : "";
        }
    }

    public void UpdateHealth(Player player)
    {
        if (m_healthText != null)
            m_healthText.text = Math.Ceiling(player.GetHealth()).ToString();
    }

    public void UpdateStamina(Player player, float dt)
    {
        if (m_staminaText != null)
            m_staminaText.text = Math.Ceiling(player.GetStamina()).ToString();
    }

    public void UpdateEitr(Player player, float dt)
    {
        if (m_eitrText != null)
            m_eitrText.text = Math.Ceiling(player.GetEitr()).ToString();
    }
}
