/*
 * Defines the purchasable products with their store ids, granted value and price in cents, and
 * fetches their live store details. requestProductData sends both id lists to IAP and, in the
 * callback, pairs each returned entry with its definition's value and cost, yielding
 * FetchedProduct records for the handler.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;

namespace Store {
	public static class Data {
		/// <summary>
		/// COIN_PACKS and WORLD_PACKS add up to the nine entries of COINS.
		/// </summary>
		public static readonly int COIN_PACKS = 4;
		public static readonly int WORLD_PACKS = 5;
		public class ProductDef {
			public readonly string iOsId;
			public readonly string androidId;
			public readonly int value;
			public readonly int cost; // In cents

			public ProductDef(string iOsId, string androidId, int value, int cost) {
				this.iOsId = iOsId;
				this.androidId = androidId;
				this.value = value;
				this.cost = cost;
			}

			/// <summary>
			/// Uses one id for both platforms, so id returns that same value.
			/// </summary>
			public ProductDef(string id, int value, int cost) : this(id, id, value, cost) { }

			/// <summary>
			/// Returns the Android id, which is used when matching fetched products.
			/// </summary>
			public string id { get { return this.androidId; } }
		}
		public static readonly ProductDef[] COINS = new ProductDef[] {
			new ProductDef("com.beltelor.slicethecheese.inapp.coins_pack_1000", 3000, 99),
			new ProductDef("com.beltelor.slicethecheese.inapp.coins_pack_3000", 11000, 299),
			new ProductDef("com.beltelor.slicethecheese.inapp.coins_pack_10000", 30000, 699),
			new ProductDef("com.beltelor.slicethecheese.inapp.coins_pack_50000", 100000, 1499),
			new ProductDef("com.beltelor.slicethecheese.inapp.world_2", 2, 99),
			new ProductDef("com.beltelor.slicethecheese.inapp.world_3", 3, 99),
			new ProductDef("com.beltelor.slicethecheese.inapp.world_4", 4, 99),
			new ProductDef("com.beltelor.slicethecheese.inapp.world_5", 5, 99),
			new ProductDef("com.beltelor.slicethecheese.inapp.world_6", 6, 99)
		};

		public class FetchedProduct {
			public readonly string title;
			public readonly string id;
			public readonly string price;
			public readonly string description;
			public readonly int value;
			public readonly int cost;
			
			public FetchedProduct(IAPProduct iap, int value, int cost) {
				title = iap.title;
				id = iap.productId;
				price = iap.price;
				description = iap.description;
				this.value = value;
				this.cost = cost;
			}
			
			public FetchedProduct(string title, string id, string price, string description, int value, int cost) {
				this.title = title;
				this.id = id;
				this.price = price;
				this.description = description;
				this.value = value;
				this.cost = cost;
			}
			
			public override string ToString() {
				// Cost is shown in dollars, so 299 cents prints as c:$2.99.
				return string.Format("IAP[{1}|title:{0}|p:{2}|c:${5}|v:{3}|{4}]",
					title, id, price, value, description, ((double)cost)/100);
			}
		}
	}

	public static class DataExtensions {

		public static void requestProductData(this Data.ProductDef[] productsDef, System.Action<Data.FetchedProduct[]> handler) {
			IAP.requestProductData(
				productsDef.map(p => p.iOsId),
				productsDef.map(p => p.androidId),
				(list) => {
				// Entries are built in productsDef order, not in the order the store returned
				// them; each one is found by matching the definition's Android id against
				// productId.
				var fetched = new Data.FetchedProduct[list.Count];

				for (var i = 0; i < list.Count; i++) {
					var id = productsDef[i].id;
					var found = list.Find(p => p.productId == id);
					// Value and cost come from the local definition, while title, price and
					// description come from the store.
					fetched[i] = new Data.FetchedProduct(found, productsDef[i].value, productsDef[i].cost);
				}

				handler(fetched);
			});
		}
	}
}
