/*
 * Static data for two families of numbered packs, supply packs and coin packs, each a run of four
 * ProductId values starting at FirstProductId. CommonPacks converts between a product id and its
 * index by offset from the first id and uses that index to read discounts and amounts. Subclasses
 * supply the count, the first id, the chest type and the source of amounts. Each family has one
 * shared instance reached through the static properties.
 */
using static ChestPlace;

namespace Billing
{
	public static class InAppUtils
	{
		public static InAppUtils.SupplyPacks SupplyPacksInfo
		{
			get
			{
				return InAppUtils.supplyPacks;
			}
		}

		public static InAppUtils.CoinPacks CoinPacksInfo
		{
			get
			{
				return InAppUtils.coinPacks;
			}
		}

		private static InAppUtils.SupplyPacks supplyPacks = new InAppUtils.SupplyPacks();

		private static InAppUtils.CoinPacks coinPacks = new InAppUtils.CoinPacks();

		public abstract class CommonPacks
		{
			public abstract int IAPCount { get; }

			public abstract int[] BundleDiscount { get; }

			public abstract ProductId FirstProductId { get; }

			public abstract ChestType ChestType { get; }

			public abstract int GetAmount(ProductId productId);

			public ProductId GetProductId(int index)
			{
				// The index is added to the first id, e.g. coin packs with index 2 give CoinPack1
				// + 2, so the family's ids must be consecutive enum values.
				return (ProductId)((int)this.FirstProductId + index);
			}

			public int GetIndex(ProductId productId)
			{
				// There is no range check, and an id outside the family gives an index that makes
				// the array lookups throw; call IsValidProductId first.
				return (int)(productId - this.FirstProductId);
			}

			public int GetDiscount(ProductId productId)
			{
				// Example: SupplyPack3 gives index 2, which gives -33.
				return this.BundleDiscount[this.GetIndex(productId)];
			}

			public bool IsValidProductId(ProductId productId)
			{
				// The valid range is half-open, from FirstProductId up to but not including
				// FirstProductId + IAPCount.
				return productId >= this.FirstProductId && productId < this.FirstProductId + this.IAPCount;
			}
		}

		public class SupplyPacks : InAppUtils.CommonPacks
		{
			public override int IAPCount
			{
				get
				{
					return 4;
				}
			}

			public override int[] BundleDiscount
			{
				get
				{
					return InAppUtils.SupplyPacks.BundleDiscountArray;
				}
			}

			public override ProductId FirstProductId
			{
				get
				{
					return ProductId.SupplyPack1;
				}
			}

			public override ChestType ChestType
			{
				get
				{
					return ChestType.Pack;
				}
			}

			public override int GetAmount(ProductId productId)
			{
				// Amounts come by index, e.g. SupplyPack4 gives index 3, which gives 25.
				return InAppUtils.SupplyPacks.AmountsInBundleArray[this.GetIndex(productId)];
			}

			private static readonly int[] AmountsInBundleArray = new int[]
			{
				1,
				4,
				10,
				25
			};

			/// <summary>
			/// There is one discount per pack, in index order; the first pack has none and larger
			/// packs have larger negative values.
			/// </summary>
			private static readonly int[] BundleDiscountArray = new int[]
			{
				0,
				-25,
				-33,
				-40
			};
		}

		public class CoinPacks : InAppUtils.CommonPacks
		{
			public override int IAPCount
			{
				get
				{
					return 4;
				}
			}

			public override int[] BundleDiscount
			{
				get
				{
					return InAppUtils.CoinPacks.BundleDiscountArray;
				}
			}

			public override ProductId FirstProductId
			{
				get
				{
					return ProductId.CoinPack1;
				}
			}

			public override ChestType ChestType
			{
				get
				{
					return ChestType.Coins;
				}
			}

			public override int GetAmount(ProductId productId)
			{
				// Coin amounts are read from the shop on each call rather than from a local table.
				return global::Shop.Instance.GetCoinPackAmount(this.GetIndex(productId));
			}

			private static readonly int[] BundleDiscountArray = new int[]
			{
				0,
				-25,
				-33,
				-40
			};
		}
	}
}
