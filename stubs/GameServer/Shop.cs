// Stands in for the game's web server (stubs/GameServer), not rebuilt: licences, strat parts, shop bundles, team shares,
// coupons and gift cards (the game's /gogift_order and /my_orders, and the gift-card shop's own API that ShopAPI calls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Coupon
    {
        public string Code;
        public int Percent, OwnerId;
        public bool Used;
    }

    public sealed class GiftOrder
    {
        public int Id, Pin, UserId, Value;
        public string Token, Code;
        public DateTime ExpiresAt;
        public bool Finalized;
    }

    public static partial class Server
    {
        static readonly Dictionary<string, Coupon> coupons = new Dictionary<string, Coupon>();
        static readonly List<GiftOrder> giftOrders = new List<GiftOrder>();
        static readonly HashSet<string> shopSessions = new HashSet<string>();
        const string PackBought = "ChaseCredits bought";

        static Coupon NewCoupon(User u, int percent)
        {
            var coupon = new Coupon { Code = Code("DC" + percent), Percent = percent, OwnerId = u.Id };
            coupons[coupon.Code] = coupon;
            return coupon;
        }

        /// <summary>op 2 checks a coupon and op 3 uses it up; both want an unused code of this player.</summary>
        static JObject CouponOp(User u, Request r, Func<JObject> answer)
        {
            if (!coupons.TryGetValue(r["code"].Trim(), out Coupon coupon) || coupon.OwnerId != u.Id || coupon.Used) return Error("The coupon code is not valid.");
            coupon.Used = r.Int("op") == 3;
            return Merge(Success(coupon.Percent + "% coupon " + (coupon.Used ? "used." : "is valid.")), answer());
        }

        static JObject Licence(User u, Request r, bool gp)
        {
            double price = gp ? GpLicencePrice : RaceLicencePrice;
            if (gp ? u.GpLicence : u.RaceLicence) return J("status", "False", "error", "You already hold this licence.", "TotalBalance", u.Balance);
            if (r.Int("with_chase_credits") == 1 && !Charge(u, price, gp ? "GP licence" : "Race licence")) return J("status", "False", "error", "Not enough ChaseCredits.", "TotalBalance", u.Balance);
            if (gp) u.GpLicence = true;
            else u.RaceLicence = true;
            return J("status", "True", "TotalBalance", u.Balance);
        }

        static void MapShop()
        {
            On("/check_license", (u, r) => J("errorMessage", "", "RaceLicence", u.RaceLicence ? "True" : "False", "LicensePrice", RaceLicencePrice, "TotalBalance", u.Balance));
            On("/check_gp_license", (u, r) => J("status", "success", "GPLicence", u.GpLicence ? "True" : "False", "LicensePrice", GpLicencePrice, "TotalBalance", u.Balance));
            On("/purchase_license", (u, r) => Licence(u, r, false));
            On("/purchase_gp_license", (u, r) => Licence(u, r, true));

            On("/my_stratparts", (u, r) => Merge(J("status", "success"), JObject.FromObject(u.Parts.ToDictionary(p => p.Key, p => p.Value.ToString(CultureInfo.InvariantCulture)))));
            On("/stratpart_price", (u, r) => PartPrices.TryGetValue(r["piece"], out int price)
                ? J("status", "success", "TotalBalance", Math.Floor(u.Balance), "price", price)
                : Error("Unknown strat part " + r["piece"]));
            On("/add_stratpart", (u, r) =>
            {
                if (!PartPrices.TryGetValue(r["piece"], out int price)) return J("status", "False", "error", "Unknown strat part " + r["piece"], "TotalBalance", Math.Floor(u.Balance));
                if (!Charge(u, price, "Strat part " + r["piece"])) return J("status", "False", "error", "Not enough ChaseCredits.", "TotalBalance", Math.Floor(u.Balance));
                u.Parts[r["piece"]]++;
                return J("status", "True", "TotalBalance", Math.Floor(u.Balance), "count", u.Parts[r["piece"]]);
            });

            // op 0: bought in the app store, 1: bought for ChaseCredits, 2/3: check/use a coupon.
            On("/shop_all_stratparts", (u, r) =>
            {
                int op = r.Int("op");
                if (op >= 2) return CouponOp(u, r, () => J("total_balance", u.Balance));
                if (op == 1 && !Charge(u, BundlePrice, "All strat parts")) return Error("Not enough ChaseCredits.");
                foreach (var part in Bundle)
                {
                    u.Parts[part.Key] = Math.Max(u.Parts[part.Key], part.Value);
                }
                return Success("All strat parts added.", "total_balance", u.Balance);
            });
            // op 0/1: bought in the app store (3 or 6 million), 2/3: check/use a coupon.
            On("/shop_chase_credits", (u, r) =>
            {
                int op = r.Int("op");
                if (op >= 2) return CouponOp(u, r, () => J("total_balance", u.Balance));
                Credit(u, op == 0 ? 3000000 : 6000000, PackBought);
                return Success("ChaseCredits added.", "total_balance", u.Balance);
            });
            // op 0: bought in the app store, 1: bought for ChaseCredits, 2/3: check/use a coupon.
            On("/shop_team_share", (u, r) =>
            {
                int op = r.Int("op");
                if (op >= 2) return CouponOp(u, r, () => J("team_share", u.TeamShares, "total_balance", u.Balance));
                if (op == 1 && !Charge(u, TeamSharePriceCC, "Team share")) return Error("Not enough ChaseCredits.");
                u.TeamShares++;
                return Success("Team share added.", "team_share", u.TeamShares, "total_balance", u.Balance);
            });
            // type 0: full price; 1–3: a lower price and one unused coupon of the player's at 40/30/20 %.
            On("/team_share_purchase", (u, r) =>
            {
                int type = r.Int("type");
                if (type < 0 || type >= TeamSharePrices.Length) return Error("Unknown team share offer.");
                int percent = new[] { 0, 40, 30, 20 }[type];
                Coupon coupon = coupons.Values.FirstOrDefault(c => c.OwnerId == u.Id && !c.Used && c.Percent == percent);
                if (percent > 0 && coupon == null) return Error("This offer needs an unused " + percent + "% coupon.");
                if (!Charge(u, TeamSharePrices[type], "Team share")) return Error("Not enough ChaseCredits.");
                if (coupon != null) coupon.Used = true;
                u.TeamShares++;
                return Success("Team share bought.", "type", type, "totalTeamShare", u.TeamShares, "totalBalance", Math.Floor(u.Balance));
            });
            // disc_no 0 is the sponsor's one free coupon; the others are bought.
            On("/gpe_discount_coupon", (u, r) =>
            {
                if (!CouponOffers.TryGetValue(r.Int("disc_no"), out var offer)) return Error("Unknown coupon.");
                if (r.Int("disc_no") == 0 && u.SponsorCoupon) return Error("The sponsor coupon was already given.");
                if (!Charge(u, offer[1], offer[0] + "% coupon")) return Error("Not enough ChaseCredits.");
                u.SponsorCoupon |= r.Int("disc_no") == 0;
                Coupon coupon = NewCoupon(u, offer[0]);
                return Success("Your " + offer[0] + "% coupon code is " + coupon.Code + ".", "coupon_code", coupon.Code, "total_balance", u.Balance);
            });

            On("/gogift_order", (u, r) =>
            {
                int usd = r.Int("usd_amount");
                double price = Math.Round(usd * CcPerUsd);
                if (usd <= 0 || !Charge(u, price, "Gift card " + usd + " USD")) return Error(usd <= 0 ? "No amount." : "Not enough ChaseCredits for a " + usd + " USD gift card.");
                NewGiftOrder(u.Id, usd).Finalized = true;
                return Success("Gift card ordered.", "balance", u.Balance);
            });
            On("/my_orders", (u, r) => J("status", "success", "orders", new JArray(giftOrders.Where(o => o.UserId == u.Id).Select(o =>
                J("orderId", o.Id.ToString(CultureInfo.InvariantCulture), "expiresAt", o.ExpiresAt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    "giftcardUri", "https://giftcards.giftshop.example/giftcards/" + o.Code, "pin", o.Pin, "value", o.Value)))));
            prefixes["/giftcards/"] = r =>
            {
                GiftOrder order = giftOrders.FirstOrDefault(o => "/giftcards/" + o.Code == r.Path);
                return order == null ? Reply.Of("unknown gift card", 404) : Reply.Of("Gift card " + order.Code + ": " + order.Value + ", PIN " + order.Pin, 200, "text/html");
            };

            // The gift-card shop's own API (ShopAPI): a session from /auth, then products and orders with its cookie.
            Open("/auth", r =>
            {
                if (r["UserName"] == "" || r["Password"] == "") return Reply.Of("{\"ResponseStatus\":{\"Message\":\"Invalid UserName or Password\"}}", 401, "application/json");
                string session = Guid.NewGuid().ToString("N");
                shopSessions.Add(session);
                return J("SessionId", session, "UserName", r["UserName"]);
            });
            Open("/products", r => (object)ShopSession(r) ?? J("Products", new JArray(J("ProductId", GiftCardProductId, "Name", "Supergavekortet", "Values", new JArray(100, 200, 500)))));
            Open("/orders", r =>
            {
                Reply denied = ShopSession(r);
                if (denied != null) return denied;
                JArray items = JObject.Parse(Encoding.UTF8.GetString(r.Body))["OrderItems"] as JArray;
                if (items == null || items.Count == 0) return Reply.Of("{\"ResponseStatus\":{\"Message\":\"No order items\"}}", 400, "application/json");
                GiftOrder order = NewGiftOrder(0, items.Sum(i => (int)Number(i["ItemValue"]) * Math.Max(1, (int)Number(i["Quantity"]))));
                return J("OrderId", order.Id);
            });
            prefixes["/orders/"] = r =>
            {
                Reply denied = ShopSession(r);
                if (denied != null) return denied;
                string[] parts = r.Path.Split('/');
                GiftOrder order = parts.Length == 4 ? giftOrders.FirstOrDefault(o => o.Id.ToString(CultureInfo.InvariantCulture) == parts[2] || o.Token == parts[2]) : null;
                if (order == null || (parts[3] != "finalize" && parts[3] != "status") || (parts[3] == "status" && !order.Finalized)) return Reply.Of("{\"ResponseStatus\":{\"Message\":\"Unknown order\"}}", 404, "application/json");
                if (parts[3] == "finalize")
                {
                    order.Finalized = true;
                    return J("OrderId", order.Id, "OrderToken", order.Token);
                }
                return J("OrderId", order.Id, "Status", "Delivered", "ValueCodes", new JArray(J("ValueCode", order.Code, "ValueUrl", "https://giftcards.giftshop.example/giftcards/" + order.Code)));
            };
        }

        static GiftOrder NewGiftOrder(int userId, int value)
        {
            var order = new GiftOrder
            {
                Id = 1000 + giftOrders.Count + 1, UserId = userId, Value = value, Pin = random.Next(1000, 10000),
                Token = Guid.NewGuid().ToString("N"), Code = Code("GC"), ExpiresAt = DateTime.UtcNow.Date.AddYears(1)
            };
            giftOrders.Add(order);
            return order;
        }

        static Reply ShopSession(Request r) =>
            r.Cookies.TryGetValue("ss-id", out string session) && shopSessions.Contains(session) ? null : Reply.Of("{\"ResponseStatus\":{\"Message\":\"Not authenticated\"}}", 401, "application/json");
    }
}
