/*
 * Reward holds a single reward of one kind, tagged by RewardType, and converts it to and from a
 * space-separated text form. Each constructor sets the tag and fills only the matching property;
 * the other kind properties stay null. Parse reads the type from the first token and builds the
 * reward from the tokens after it. SaveToString writes the same shape back. Pack and Badges
 * rewards carry their own key, count and cost through the nested RewardCommonInfo types.
 */
using System;

public class Reward
{
    /// <summary>
    /// Starts at none so the Paint setter can assign a real paint later, exactly once.
    /// </summary>
    private PaintManager.Paint paint = PaintManager.Paint.none;

    public Reward(CollectableItem item)
    {
        this.RewardType = ChestPlace.ChestType.Items;
        this.Item = item;
    }

    public Reward(CarPartsManager.CarPartInfo carPart)
    {
        this.RewardType = ChestPlace.ChestType.CarPart;
        this.CarPart = carPart;
    }

    public Reward(StaminaManager.StaminaDrop staminaDrop)
    {
        this.RewardType = ChestPlace.ChestType.Stamina;
        this.StaminaDrop = staminaDrop;
    }

    public Reward(PaintManager.Paint paint)
    {
        this.RewardType = ChestPlace.ChestType.Paint;
        this.paint = paint;
    }

    public Reward(BuffInfo buff)
    {
        this.RewardType = ChestPlace.ChestType.Buff;
        this.Buff = buff;
    }

    public Reward(PackRewardInfo packInfo)
    {
        this.RewardType = ChestPlace.ChestType.Pack;
        this.Pack = packInfo;
    }

    /// <summary>
    /// The tag comes from the currency info rather than a fixed value. SetRewardType has already
    /// mapped the key, so a Badges currency gives a Badges reward.
    /// </summary>
    public Reward(CurrencyRewardInfo currencyInfo)
    {
        this.RewardType = currencyInfo.RewardType;
        this.Currency = currencyInfo;
    }

    /// <summary>
    /// Shared key, count and cost holder. ToString writes them space-separated, which matches
    /// tokens 1 to 3 that Reward.Parse passes to the token constructors.
    /// </summary>
    public abstract class RewardCommonInfo<T>
    {
        public RewardCommonInfo(T rewardKey, int rewardCount, int rewardCost)
        {
            Key = rewardKey;
            Count = rewardCount;
            Cost = rewardCost;
        }

        /// <summary>
        /// Used by the token constructors, which set Key themselves and then fill Count and Cost
        /// through ParseCountAndCost.
        /// </summary>
        protected RewardCommonInfo()
        {
        }

        public T Key { get; protected set; }
        public int Count { get; private set; }
        public int Cost { get; private set; }

        /// <summary>
        /// Both tokens must parse as int, or it throws with the concrete type and both tokens in
        /// the message. Count and Cost change only when both succeed.
        /// </summary>
        protected void ParseCountAndCost(string countToken, string costToken)
        {
            int countInt, costInt;
            if (int.TryParse(countToken, out countInt) && int.TryParse(costToken, out costInt)) {
                Count = countInt;
                Cost = costInt;
            }
            else {
                throw new System.Exception("Failed to parse count or cost for reward: " + GetType() + " " + countToken + " " + costToken);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Key, Count, Cost);
        }
    }

    public class PackRewardInfo : RewardCommonInfo<string>
    {
        public PackRewardInfo(string rewardKey, int rewardCount, int rewardCost) : base(rewardKey, rewardCount, rewardCost)
        {
        }

        public PackRewardInfo(string tokenKey, string tokenCount, string tokenCost)
        {
            Key = tokenKey;
            ParseCountAndCost(tokenCount, tokenCost);
        }
    }

    public class CurrencyRewardInfo : RewardCommonInfo<InGameCurrencies>
    {
        public CurrencyRewardInfo(InGameCurrencies rewardKey, int rewardCount, int rewardCost) : base(rewardKey, rewardCount, rewardCost)
        {
            // Called after the base constructor has set Key, because SetRewardType switches on
            // Key.
            SetRewardType();
        }

        public CurrencyRewardInfo(string tokenKey, string tokenCount, string tokenCost)
        {
            Key = ParseKey(tokenKey);
            ParseCountAndCost(tokenCount, tokenCost);
            // Must follow the Key assignment on the line above. Otherwise it would switch on the
            // default key.
            SetRewardType();
        }

        public ChestPlace.ChestType RewardType { get; private set; }

        private void SetRewardType()
        {
            // Only Badges is mapped. Any other key throws, so every constructed CurrencyRewardInfo
            // has RewardType Badges.
            switch (Key)
            {
                case InGameCurrencies.Badges: RewardType = ChestPlace.ChestType.Badges; break;
                default: throw new Exception("Unexpected reward key for currency: " + Key);
            }
        }

        private InGameCurrencies ParseKey(string token)
        {
            try {
                // No ignoreCase argument, so the token must match the enum name's case. The
                // ArgumentException is rethrown with the token in the message.
                return (InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), token);
            } catch (ArgumentException) {
                throw new ArgumentException("Failed to parse currency type: " + token);
            }
        }
    }

    public ChestPlace.ChestType RewardType { get; private set; }
    public CollectableItem Item { get; private set; }
    public CarPartsManager.CarPartInfo CarPart { get; private set; }
    public StaminaManager.StaminaDrop StaminaDrop { get; private set; }
    public BuffInfo Buff { get; private set; }
    public PackRewardInfo Pack { get; private set; }
    public CurrencyRewardInfo Currency { get; private set; }
    /// <summary>
    /// Can be set only once, from none to a real paint. For example, a Reward built with Paint.none
    /// accepts Paint = some colour. A second assignment, or assigning none, throws
    /// InvalidOperationException.
    /// </summary>
    public PaintManager.Paint Paint
    {
        get { return paint; }
        set
        {
            if (paint != PaintManager.Paint.none || value == PaintManager.Paint.none) {
                throw new System.InvalidOperationException(
                    string.Format("Can not change paint from {0} to {1}", paint, value));
            }

            paint = value;
        }
    }

    /// <summary>
    /// Expects "Type key" for most kinds and "Type key count cost" for Pack and Badges. For
    /// example, "Badges Badges 5 1" becomes a CurrencyRewardInfo with key Badges, count 5 and cost
    /// 1. Items, CarPart, Stamina and Buff look up their data through the matching manager
    /// singleton.
    /// </summary>
    public static Reward Parse(string s)
    {
        // Splits on single spaces without dropping empties, so doubled spaces produce empty
        // tokens. A string with fewer tokens than its case reads throws IndexOutOfRangeException.
        var tokens = s.Split(new char[] { ' ' }, StringSplitOptions.None);
        ChestPlace.ChestType type;
        try {
            // The type token is matched ignoring case, unlike the key tokens parsed later.
            type = (ChestPlace.ChestType)Enum.Parse(typeof(ChestPlace.ChestType), tokens[0], true);
        } catch (ArgumentException) {
            throw new ArgumentException("Failed to parse ChestPlace.ChestType: " + tokens[0]);
        }

        switch (type)
        {
            case ChestPlace.ChestType.Items:
                var item = ItemStorage.Instance.GetAbstractItem(tokens[1]);
                return new Reward(item);
            case ChestPlace.ChestType.CarPart:
                CarPartId id;
                if (CarPartsManager.ParsePart(tokens[1], out id)) {
                    var carPart = CarPartsManager.Instance.GetCarPartInfo(id);
                    return new Reward(carPart);
                } else {
                    throw new ArgumentException("Failed to parse CarPart: " + tokens[1]);
                }
            case ChestPlace.ChestType.Stamina:
                StaminaManager.StaminaDropType dropType;
                if (StaminaManager.ParseStamina(tokens[1], out dropType, false)) {
                    var drop = StaminaManager.Instance.GetStaminaDrop(dropType);
                    return new Reward(drop);
                } else {
                    throw new ArgumentException("Failed to parse stamina: " + tokens[1]);
                }
            case ChestPlace.ChestType.Paint:
                PaintManager.Paint paint;
                if (PaintManager.ParsePaint(tokens[1], out paint)) {
                    return new Reward(paint);
                } else {
                    throw new ArgumentException("Failed to parse paint: " + tokens[1]);
                }
            case ChestPlace.ChestType.Buff:
                BuffManager.Type buffType;
                if (BuffManager.ParseBuff(tokens[1], out buffType, false)) {
                    var buff = BuffManager.Instance.GetBuffInfo(buffType);
                    return new Reward(buff);
                } else {
                    throw new ArgumentException("Failed to parse buff: " + tokens[1]);
                }
            case ChestPlace.ChestType.Pack:
                var packReward = new PackRewardInfo(tokens[1], tokens[2], tokens[3]);
                return new Reward(packReward);
            case ChestPlace.ChestType.Badges:
                var currencyReward = new CurrencyRewardInfo(tokens[1], tokens[2], tokens[3]);
                return new Reward(currencyReward);
            default: throw new ArgumentException("Unexpected ChestPlace.ChestType: " + type);
        }
    }

    /// <summary>
    /// Mirrors Parse: the type name, a space, then the kind's key. Pack and Badges add count and
    /// cost through RewardCommonInfo.ToString, so "Badges Badges 5 1" round-trips.
    /// </summary>
    public string SaveToString()
    {
        var result = RewardType.ToString() + ' ';

        switch (RewardType)
        {
            case ChestPlace.ChestType.Items: return result + Item.Id;
            case ChestPlace.ChestType.CarPart: return result + CarPart.Id;
            case ChestPlace.ChestType.Stamina: return result + StaminaDrop.DropType;
            case ChestPlace.ChestType.Paint: return result + Paint;
            case ChestPlace.ChestType.Buff: return result + Buff.BuffType;
            case ChestPlace.ChestType.Pack: return result + Pack.ToString();
            case ChestPlace.ChestType.Badges: return result + Currency.ToString();
            default: throw new ArgumentException("Unexpected ChestPlace.ChestType: " + RewardType);
        }
    }
}
