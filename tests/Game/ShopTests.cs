/*
 * Exercises the shop screens after sign-up: strat parts, the bundle, team shares, licences,
 * tickets, coupons, ChaseCredits packs, gift cards and ad rewards. Each test checks both the
 * message texts and the balances and inventories kept on Communication. Every test starts from the
 * sign-up balance of 10,000,000 ChaseCredits, and the expected figures are that balance minus or
 * plus each step. InAppStore.Paid decides whether a store purchase completes, so tests switch it
 * on and off around the purchases they want refused or granted.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The shops from the player's scene 0 against the game server, signed up with its starting
    /// balance: strat parts, bundle, team share, licence, tickets, coupons, ChaseCredits packs
    /// through the app store, gift cards and ad rewards.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// Unlike the school tests, this prefix adds no wait after sign-up.
        /// </summary>
        static string[] SignedUp(params string[] commands) => GameSession.SignUp.Concat(commands).ToArray();

        [Fact]
        public void StratPartIsBoughtFromBothShopsAndTheCarouselWithinItsLimit()
        {
            using (var game = new GameSession())
            {
                // Pack 1 in the first shop costs 100,000, which leaves 9,900,000. A second try
                // hits the one-per-player limit. Pack 3 in the other shop takes 300,000, which
                // leaves 9,600,000. The carousel purchase priced at 300,000 brings the balance
                // text to 9,300,000.
                string output = game.Play(SignedUp(
                    "call ShopController.Button_StratParts 1",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "call ShopController.Button_StratParts 1",
                    "get ShopController.descriptionText.text",
                    "call GD_ShopController.Button_StratParts 3",
                    "frames 20",
                    "get GD_ShopController.descriptionText.text",
                    "set StratPartsShop.gameObject.activeSelf true",
                    "frames 20",
                    "call StratPartsShop.isPurchased StratPartsShop.availableStratPieces.3",
                    "call StratPartsShop.CheckForPriceAndBalance",
                    "frames 20",
                    "get StratPartsShop.priceTxt.text",
                    "call StratPartsShop.BuyStratPart",
                    "frames 20",
                    "call StratPartsShop.CheckForPriceAndBalance",
                    "frames 20",
                    "get StratPartsShop.balanceTxt.text",
                    "get Communication.MyStratpartsPaid",
                    "call StratPartsShop.RemoveStratPiece StratPartsShop.availableSPs.transform.1 DOUBLE_TURN",
                    "get Communication.MyStratpartsPaid",
                    "set Communication.InfoControl.isInternet false",
                    "call ShopController.Button_StratParts 0",
                    "get ShopController.titleText.text",
                    "set Communication.InfoControl.isInternet true",
                    "set Communication.InfoControl.ChaseCredits 100000",
                    "call GD_ShopController.Button_StratParts 0",
                    "get GD_ShopController.titleText.text"));
                Assert.Contains("descriptionText.text = EXTRA_FUEL stratpart is Successfully bought in 100000cc.\nRemaing Account balance: 9,900,000 cc", output);
                Assert.Contains("descriptionText.text = Can't add more EXTRA_FUEL.You can only it 1 times.", output);
                Assert.Contains("Remaing Account balance: 9,600,000 cc", output);
                Assert.Contains("StratPartsShop.priceTxt.text = 300000\n", output);
                Assert.Contains("StratPartsShop.balanceTxt.text = 9300000\n", output);
                // Both 300,000 purchases show up as DOUBLE_TURN: 2. RemoveStratPiece takes one
                // away, leaving 1.
                Assert.Contains("MyStratpartsPaid = 2 items: EXTRA_FUEL: 1, DOUBLE_TURN: 2", output);
                Assert.Contains("MyStratpartsPaid = 2 items: EXTRA_FUEL: 1, DOUBLE_TURN: 1", output);
                Assert.Contains("ShopController.titleText.text = Network Connection Error", output);
                Assert.Contains("GD_ShopController.titleText.text = Insuficiant Balance!", output);
            }
        }

        [Fact]
        public void ChaseCreditsPacksAreRefusedUnpaidThenGrantedOnceAndPayTheBundle()
        {
            using (var game = new GameSession())
            {
                // The first pack-2 attempt runs with Paid unset and must be refused with the
                // loading panel hidden. Once Paid is true, packs 2 and 0 go through. Then Paid is
                // set back to false before the bundle, which is paid in ChaseCredits.
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.Shop_Menu_Btn shop",
                    "call ShopController.Purchase_Btn_ChaseCredits 2",
                    "frames 20",
                    "get MainMenu_Controller.Shop_Messege_Panel.transform.3.gameObject.TMP_Text.text",
                    "get ShopController.loadingPanel.activeSelf",
                    "set InAppStore.Paid true",
                    "call ShopController.Purchase_Btn_ChaseCredits 2",
                    "frames 20",
                    "call ShopController.Purchase_Btn_ChaseCredits 0",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "get Communication.InfoControl.ChaseCredits",
                    "set InAppStore.Paid false",
                    "call ShopController.Purchase_Btn_Stratparts 1",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "get Communication.MyStratpartsPaid",
                    "get Communication.InfoControl.ChaseCredits"));
                Assert.Contains("TMP_Text.text = The store purchase was not completed.", output);
                Assert.Contains("ShopController.loadingPanel.activeSelf = False", output);
                Assert.Contains("descriptionText.text = Successfully Purchased 3 Million ChaseCredits", output);
                // 10,000,000 plus 3,000,000 from pack 0 leaves 6,000,000 for pack 2, which gives
                // 19,000,000. The 18,000,000 bundle then leaves 1,000,000.
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1.9E+07", output);
                Assert.Contains("18 Million ChaseCredits\n\nTotal Balance: 1,000,000", output);
                Assert.Contains("MyStratpartsPaid = 9 items: DOUBLE_TURN: 2, EXTRA_FUEL: 1", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1000000\n", output);
            }
        }

        [Fact]
        public void TicketsLicenceAndCouponAreBoughtWithChaseCreditsUntilTheBalanceRunsOut()
        {
            using (var game = new GameSession())
            {
                // Two tickets are bought from the main menu panel. The licence is bought only on
                // the true call. The coupon and team share are bought with what remains, and
                // finally a ticket is tried from the shop panel.
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.Shop_Menu_Btn shop",
                    "call MainMenu_Controller.Shop_Buy_GP_Event_Ticket true",
                    "frames 20",
                    "click MainMenu_Controller.Shop_Buy_GPET_Panel.transform.3.0.0.1.6",
                    "frames 20",
                    "call MainMenu_Controller.Shop_Buy_GP_Event_Ticket true",
                    "frames 20",
                    "click MainMenu_Controller.Shop_Buy_GPET_Panel.transform.3.0.0.3.6",
                    "frames 20",
                    "get MainMenu_Controller.Shop_Messege_Panel.transform.3.gameObject.TMP_Text.text",
                    "call ShopController.Button_BuyRaceLicense false",
                    "get Communication.InfoControl.Has_Race_Licence",
                    "call ShopController.Button_BuyRaceLicense true",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "get Communication.InfoControl.Has_Race_Licence",
                    "call ShopController.Button_DiscountCoupon 1",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "get Communication.InfoControl.ChaseCredits",
                    "call ShopController.Button_TeamShare 0",
                    "frames 20",
                    "get ShopController.descriptionText.text",
                    "call ShopController.Button_Buy_GPTicket true",
                    "frames 20",
                    "click ShopController.Shop_Buy_GPET_Panel.transform.3.0.0.1.6",
                    "get ShopController.descriptionText.text"));
                Assert.Matches("TMP_Text.text = Ticket bought for Spring Grand Prix heat 2.\nTicket Code: <b><color=lime>GP2-[0-9]+</color></b>\nRoom Title: <b><color=lime>Spring Grand Prix heat 2</color>", output);
                Assert.Contains("Communication.InfoControl.Has_Race_Licence = False", output);
                // The balance is 3,000,000 after the licence. The coupon then takes it to
                // 1,000,000, which is too little for the team share and the second-shop ticket.
                Assert.Contains("You have bought Race License.\nPlayer Account Balance: 3,000,000 cc", output);
                Assert.Contains("Communication.InfoControl.Has_Race_Licence = True", output);
                Assert.Matches("descriptionText.text = Your 20% coupon code is DC20-[0-9]+.", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1000000\n", output);
                Assert.Contains("descriptionText.text = Not enough ChaseCredits.", output);
                Assert.Contains("descriptionText.text = \nNot Enough Chase Credits to Buy GP Event Ticket", output);
            }
        }

        [Fact]
        public void CouponIsCheckedPaidInTheStoreAndUsedUp()
        {
            using (var game = new GameSession())
            {
                // The first Play buys a coupon and pulls its code out of the CouponCodes.0
                // readout. The second Play continues the same game, so that coupon is still held.
                string coupon = Regex.Match(game.Play(SignedUp("call ShopController.Button_DiscountCoupon 0", "frames 20", "get Communication.InfoControl.CouponCodes.0")),
                    "CouponCodes.0 = (\\S+)").Groups[1].Value;
                // The same team-share-with-coupon steps are run three times: unpaid, paid, and
                // paid again with the coupon already used.
                string[] teamShareWithCoupon = { "call ShopController.Purchase_Btn_TeamShare 2", "set ShopController.couponCode_InputField.text " + coupon, "click ShopController.couponCodePanelConfirmButton", "frames 20" };
                string output = game.Play(new[] { "frames 30", "call MainMenu_Controller.Shop_Menu_Btn shop" }
                    .Concat(teamShareWithCoupon).Concat(new[] { "get MainMenu_Controller.Shop_Messege_Panel.transform.3.gameObject.TMP_Text.text", "set InAppStore.Paid true" })
                    .Concat(teamShareWithCoupon).Concat(new[] { "get ShopController.descriptionText.text", "get Communication.InfoControl.teamShare" })
                    .Concat(teamShareWithCoupon).Concat(new[] { "get ShopController.descriptionText.text" }).ToArray());
                Assert.Contains("TMP_Text.text = The store purchase was not completed.", output);
                Assert.Contains("descriptionText.text = Successfully Purchased One TeamShare with Code: " + coupon + "\n\nTotal TeamShares: 1", output);
                Assert.Contains("Communication.InfoControl.teamShare = 1", output);
                // InAppStore.Paid is still true for the third attempt, so this refusal comes from
                // the coupon having been used, not from the store.
                Assert.Contains("descriptionText.text = The coupon code is not valid.", output);
            }
        }

        [Fact]
        public void GiftCardIsOrderedThroughTheGameServerAndTheShopClient()
        {
            using (var game = new GameSession())
            {
                // The order button is clicked once before the terms toggle is set and once after.
                // Only the second click places an order.
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.Shop_Menu_Btn reward",
                    "call ShopAPIServer.BtnProductDetails 30",
                    "click ShopAPIServer.productPlaceOrderButton",
                    "get ShopAPIServer.messageDescription.text",
                    "set ShopAPIServer.productToggle.isOn true",
                    "click ShopAPIServer.productPlaceOrderButton",
                    "frames 30",
                    "get ShopAPIServer.confirmMessageText.text",
                    "get ShopAPIServer.confirmPinText.text",
                    "click ShopAPIServer.redeemButton",
                    "call ShopAPI.BtnProductDetails 100",
                    "set ShopAPI.productsDetailsPanel.3.3.gameObject.Toggle.isOn true",
                    "click ShopAPI.productsDetailsPanel.3.4",
                    "wait 3",
                    "get ShopAPI.productsConfirmPanel.3.2.gameObject.Text.text"));
                Assert.Contains("messageDescription.text = You have to agree GoGift terms to get voucher code.", output);
                // The balance is shown as 5,000,000 for the first order, which is expected to get
                // order ID 1001.
                Assert.Contains("Available Balance: <color=orange><b>5,000,000</b></color>CC\nPurchased GlobalGiftCard30USD\nOrder ID: 1001", output);
                // Only the four-digit PIN and the start of the redeem link are pinned down. The
                // card code's digits are matched by pattern.
                Assert.Matches("confirmPinText.text = PIN Code: [0-9]{4}\nOpenURL: https://giftcards.giftshop.example/giftcards/GC-", output);
                Assert.Matches("Text.text = Redeem Code: GC-[0-9]+", output);
            }
        }

        [Fact]
        public void WatchedAdsGrantTheRewardsOfTheRewardScenesAndTheShop()
        {
            using (var game = new GameSession())
            {
                // Scene 24 is loaded additively so that its GDManager runs alongside the main
                // menu.
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.Shop_RewardCC_Btn",
                    "frames 5",
                    "call ShopRewardCC.Btn_WatchAds",
                    "get ShopRewardCC.titleText.text",
                    "get Communication.InfoControl.ChaseCredits",
                    "call SceneManager.LoadScene 24 Additive",
                    "frames 5",
                    "call GDManager.Btn_WatchAds true",
                    "get Communication.InfoControl.reward_gpTicket",
                    "call GDManager.Btn_WatchAds false",
                    "frames 20",
                    "get GDManager.titleText.text",
                    "get Communication.InfoControl.CouponCodes",
                    "call GD_ShopController.Button_License",
                    "frames 20",
                    "get Communication.InfoControl.Has_Race_Licence",
                    "call GD_ShopController.Button_ChaseCredits",
                    "frames 20",
                    "get Communication.InfoControl.ChaseCredits"));
                Assert.Contains("ShopRewardCC.titleText.text = ChaseCredits Rewarded!", output);
                // One watched ad adds 50,000, taking 10,000,000 to 10,050,000. The second-shop
                // ChaseCredits button adds another 50,000, giving 10,010,000.
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1.0005E+07", output);
                Assert.Contains("Communication.InfoControl.reward_gpTicket = True", output);
                Assert.Contains("GDManager.titleText.text = Discount Coupon Rewarded", output);
                // The coupon from the ad is the only coupon held, so the list reads 1 item.
                Assert.Matches("CouponCodes = 1 items: DC20-[0-9]+", output);
                Assert.Contains("Communication.InfoControl.Has_Race_Licence = True", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1.001E+07", output);
            }
        }
    }
}
