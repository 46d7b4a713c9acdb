/*
 * Describes one offer target from config. The token RANDOM_COINS means a unit drawn at random when
 * the offer activates; any other value must name a unit bought with coins. The constructor throws
 * on anything else, CanBuyOfferUnit checks the manager's available units, and Get turns the target
 * into a concrete unit type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CoinsCreatureInfo
{
    #region fields

	private bool random;
	private CreatureTemplate.CreatureType creature;

    #endregion


    public CoinsCreatureInfo(string unitStr)
    {
		this.random = false;
		this.creature = CreatureTemplate.CreatureType.None;

		if(unitStr == "RANDOM_COINS")
		{
			this.random = true;
			return;
		}

		// Throws for names that fail to parse and for units with no buy condition or one priced in
		// another currency.
		if (!CreatureTemplate.ParseUnit(unitStr, out this.creature, true))
            throw new Exception("Failed to parse unit for rank offer: " + unitStr);
		var template = UnitsManager.Instance.GetCreature(this.creature);
		if (template.BuyCondition == null || template.BuyCondition.Currency != InGameCurrencies.Coins)
			throw new Exception("Can't use unit, coins unlock is null. " + this.creature);
    }

	#region properties

	public bool Random
	{
		get
		{
			return this.random;
		}
	}

	#endregion

	#region methods

	public bool CanBuyOfferUnit()
	{
		var available = OffersManager.Instance.GetUnitsAvailableForOffers();
		// A random target is satisfied by any available unit, a named one only by that exact unit.
		if(this.random)
			return available.Any();

		return available.Any(c => c.UnitId == this.creature);
	}

	public CreatureTemplate.CreatureType Get(IEnumerable<CreatureTemplate> availableForRandom)
	{
		if(this.random)
			return this.GetRandom(availableForRandom);

		return this.creature;
	}

	/// <summary>
	/// Returns None for a null or empty source. Range with integers excludes its upper bound, so
	/// three units give an index of 0, 1 or 2.
	/// </summary>
	private CreatureTemplate.CreatureType GetRandom(IEnumerable<CreatureTemplate> availableForRandom)
	{
		if(availableForRandom == null)
			return CreatureTemplate.CreatureType.None;
		var listRandom = availableForRandom.Select(t => t.UnitId).ToList();
		if(listRandom.Count < 1)
			return CreatureTemplate.CreatureType.None;
		return listRandom[UnityEngine.Random.Range(0, listRandom.Count)];
	}

	#endregion
}
