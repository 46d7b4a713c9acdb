/*
 * Holds shared color constants and lookup tables keyed by game enums, plus helpers that change
 * alpha, set a particle system's start color and fade particles out with a tween. Color32 literals
 * convert implicitly to Color when assigned, so each byte from 0 to 255 becomes a float from 0 to
 * 1. Static readonly fields initialize in the order they are written, so a derived value must come
 * after every field it reads.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class Colors
{
	public static readonly Color MoneyText = new Color32 (0xFF, 0xFF, 0x66, 0xFF);
	public static readonly Color MoneyTextInsufficient = new Color32 (0xFF, 0x33, 0x33, 0xFF);
	public static readonly Color GreenAvailableText = new Color32(0x78, 0xCF, 0x0E, 0xFF);
	public static readonly Color ZombiepediaFade = new Color32 (0x82, 0x96, 0x8c, 0xFF);
	public static readonly Color AdsBackground = Color.white;
	public static readonly Color FadeBlack = new Color32(0, 0, 0, 153);
	public static readonly Color FreezeEffectColor = new Color32(204, 255, 255, 255);
	/// <summary>
	/// Keeps the RGB of FreezeEffectColor and sets alpha to 0.5. This works only because
	/// FreezeEffectColor is declared above; moved below, it would read a zeroed color.
	/// </summary>
	public static readonly Color FreezeEffectColorHidden = ChangeAlpha(FreezeEffectColor, 0.5f);
	/// <summary>
	/// Alpha 0 makes this fully transparent, and it holds the same value as TransparantWhite.
	/// </summary>
	public static readonly Color DefaultUnitColor = new Color32(255, 255, 255, 0);
	public static readonly Color TransparantWhite = new Color32 (255, 255, 255, 0);
	public static readonly Color GrayOutlineText = new Color32 (73, 82, 79, 128);
	public static readonly Color DarkOutlineText = new Color32 (45, 51, 48, 128);
	
	public static readonly Dictionary<LeaderBoardPanel.PanelType, Color> LBPanelColors = new Dictionary<LeaderBoardPanel.PanelType, Color>()
	{
		{ LeaderBoardPanel.PanelType.Even, new Color32(102, 102, 102, 51) },
		{ LeaderBoardPanel.PanelType.Uneven, new Color32(102, 102, 102, 77) },
		{ LeaderBoardPanel.PanelType.Me, new Color32(102, 153, 51, 204) },
	};


	public enum LBPanelsTextColorsEnum
	{
		GeneralMe,
		TotalMe,
		GeneralOther,
		TotalOther
	}
	public static readonly Dictionary<LBPanelsTextColorsEnum, Color32> LBPanelTextColors = new Dictionary<LBPanelsTextColorsEnum, Color32>()
	{
		{ LBPanelsTextColorsEnum.GeneralMe, new Color32(255, 255, 255, 255) },
		{ LBPanelsTextColorsEnum.TotalMe, new Color32(255, 102, 255, 255) },
		{ LBPanelsTextColorsEnum.GeneralOther, new Color32(153,153, 153, 255) },
		{ LBPanelsTextColorsEnum.TotalOther, new Color32(212, 92, 220, 255) }
	};

	
	public enum PutItemPanelColorsEnum
	{
		badgesPanelBG,
		badgesIconBG,
		commonPanelBG,
		commonIconBG,
		selectedPanelBG
	}
	
	public static readonly Dictionary<PutItemPanelColorsEnum, Color> PutItemPanelColors = new Dictionary<PutItemPanelColorsEnum, Color>()
	{
		{ PutItemPanelColorsEnum.badgesPanelBG, new Color32(247, 190, 21, 255) },
		{ PutItemPanelColorsEnum.badgesIconBG, new Color32(252, 175, 21, 255) },
		{ PutItemPanelColorsEnum.commonPanelBG, new Color32(190, 190, 174, 255) },
		{ PutItemPanelColorsEnum.commonIconBG, new Color32(196, 173, 162, 255) },
		{ PutItemPanelColorsEnum.selectedPanelBG, new Color32(146, 150, 133, 255) }
	};

	/// <summary>
	/// Coins reuses MoneyText, so changing that constant also changes the coin color here.
	/// </summary>
	public static readonly Dictionary<InGameCurrencies, Color> InGameCurrenciesColors = new Dictionary<InGameCurrencies, Color>()
	{
		{InGameCurrencies.Coins, MoneyText},
		{InGameCurrencies.Badges, new Color32(255, 255, 255, 255)}
	};

	public static readonly Dictionary<WaterManager.Resource, Color> ActiveBattleButtonColors = new Dictionary<WaterManager.Resource, Color>()
	{
		{WaterManager.Resource.Water, new Color32(102, 255, 255, 255)},
		{WaterManager.Resource.Rage, new Color32(255, 51, 153, 255)}
	};	
	
	public static readonly Dictionary<WaterManager.Resource, Color> InActiveBattleButtonColors = new Dictionary<WaterManager.Resource, Color>()
	{
		{WaterManager.Resource.Water, new Color32(59, 93, 86, 255)},
		{WaterManager.Resource.Rage, new Color32(97, 42, 60, 255)}
	};

	public static readonly Dictionary<WaterManager.Resource, Color> BlinkingBarColors = new Dictionary<WaterManager.Resource, Color>()
	{
		{WaterManager.Resource.Water, new Color32(0, 157, 239, 255)},
		{WaterManager.Resource.Rage, new Color32(194, 2, 2, 255)}
	};

	public static readonly Dictionary<BuffManager.Type, Color> BuffColors = new Dictionary<BuffManager.Type, Color>()
	{
		{BuffManager.Type.EnhancedTeam, new Color32(255, 0, 0, 255)},
		{BuffManager.Type.ImprovedGenerator, new Color32(0, 157, 239, 255)}
	};

	/// <summary>
	/// Maps a source color to its replacement. Color32 keys compare on all four byte channels, so a
	/// lookup hits only on an exact match.
	/// </summary>
	public static readonly Dictionary<Color32, Color32> ZombiepediaUnitParamsRepaint = new Dictionary<Color32, Color32>
	{
		{new Color32(73, 86, 81, 255), new Color32(37, 32, 34, 255)},
		{new Color32(107, 118, 114, 255), new Color32(80, 80, 80, 255)}
	};

	/// <summary>
	/// Only keys 0 to 3 exist, so reading any other int with the indexer throws
	/// KeyNotFoundException; TryGetValue avoids that.
	/// </summary>
	public static readonly Dictionary<int, Color32> MissionComplexitiesColors = new  Dictionary<int, Color32>
	{
		{0, new Color32(121, 207, 2, 255)},
		{1, new Color32(204, 207, 206, 255)},
		{2, new Color32(217, 85, 46, 255)},
		{3, new Color32(255, 103, 247, 255)}
	};

	/// <summary>
	/// Color is a struct, so the argument is left untouched and a new value carries the replaced
	/// alpha.
	/// </summary>
	public static Color ChangeAlpha (Color color, float alpha)
	{
		return new Color (color.r, color.g, color.b, alpha);
	}

	/// <summary>
	/// Plain assignment of a Color already copies it; this builds the same copy channel by channel.
	/// </summary>
	public static Color Clone (Color color)
	{
		return new Color (color.r, color.g, color.b, color.a);
	}

	/// <summary>
	/// startColor is a MinMaxGradient struct, so it is read, changed and then assigned back to the
	/// main module for the change to reach the system.
	/// </summary>
	public static void SetParticlesStartColor (ParticleSystem system, Color color)
	{
		var main = system.main;
		var startColor = main.startColor;
		startColor.color = color;
		main.startColor = startColor;
	}

	/// <summary>
	/// Tweens only the alpha of the start color to 0 over duration, writing each step through
	/// SetParticlesStartColor, then calls onComplete. Start color applies to particles as they are
	/// emitted, so particles already alive keep their color. The tweener is returned so the caller
	/// can kill or chain it.
	/// </summary>
	public static Tweener HideParticles (ParticleSystem system, float duration, TweenCallback onComplete)
	{
		return DOTween.ToAlpha(
				() => system.main.startColor.color,
				(x) => SetParticlesStartColor(system, x),
				0f,
				duration)
					  .OnComplete(onComplete);
	}

	#region ShaderPropertyIDs
	/// <summary>
	/// The property ID is resolved once during static initialization, so shader calls can pass an
	/// int.
	/// </summary>
	public static readonly ShaderProperty LerpColor = new ShaderProperty("_LerpColor");

	/// <summary>
	/// Wraps the int from Shader.PropertyToID so a property name is hashed only once.
	/// </summary>
	public class ShaderProperty
	{
		private int id;
		public ShaderProperty(string name)
		{
			id = Shader.PropertyToID(name);
		}

		public int Id
		{
			get
			{
				return id;
			}
		}
	}
	#endregion
}
