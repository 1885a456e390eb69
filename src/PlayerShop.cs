/*
 * Runs the rotating shop of time-limited bundles for one player profile and works out which
 * config-defined shop items are on offer right now. RefreshShop first expires timed records, which
 * can start a cooldown. Once the cooldown has passed, it fills free display slots with weighted
 * random picks. It then raises NewOffersAvailable when an active special offer is missing from the
 * last-seen id list. Item records and the cooldown start travel through the profile transfer
 * object, while the last-seen ids live in a separate JSON file under the persistent data path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using JsonFx.Json;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;


public class PlayerShop : IDisposable, IProfileComponent
{
    public const string PlayerShopLogChannel = "PlayerShop";
    
    /// <summary>
    /// The default value lies far in the past, so no cooldown runs until one is started or loaded.
    /// </summary>
    private DateTime shopCooldownStart;
    private PlayerProfile profile;
    /// <summary>
    /// When set, this replaces the configured cooldown in seconds; setting it to null restores the
    /// config value.
    /// </summary>
    private int? cooldownOverride;
    public static string PlayerShopCacheFilename = "/PlayerShop.json";
    /// <summary>
    /// Keyed by shop item id; each record holds a binary-encoded UTC show date and an index into
    /// the template's IapChest array.
    /// </summary>
    private Dictionary<string, ShopItemRecordTO> shopItemRecords = new Dictionary<string, ShopItemRecordTO>();
    /// <summary>
    /// Ids of the special offers that were active when new offers were last flagged.
    /// </summary>
    private List<string> lastSeenShopTemplateIds = new List<string>();
    public bool NewOffersAvailable {get;private set;}

    public PlayerShop(PlayerProfile profile)
    {
        this.profile = profile;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Expiring first frees slots and may start the cooldown that ActivateNewItems then honours;
    /// the new-offer check sees items activated in the same pass.
    /// </summary>
    public void RefreshShop()
    {
        HandleExpiredItems();
        ActivateNewItems();
        CheckShopForNewItems();
    }

    /// <summary>
    /// Nothing else in this class clears NewOffersAvailable.
    /// </summary>
    public void PlayerHasSeenOffer()
    {
        NewOffersAvailable = false;
    }

    public void SetCooldownOverride(int? seconds)
    {
        cooldownOverride = seconds;
    }

    private int GetTimeLimitedBundleCooldown()
    {
        if (cooldownOverride.HasValue)
        {
            return cooldownOverride.Value;
        }
        else
        {
            return GameConfigHandler.Instance.Data.ShopConfig.TimeLimitedBundleCooldown;
        }
    }
    
    /// <summary>
    /// Example: a display amount of 3 with one timed item active gives two picks. If more timed
    /// items are active than the display amount, the count is negative and the loop does not run. A
    /// picked item gets a fresh show date, so IsShopItemActive keeps it out of the later picks.
    /// </summary>
    private void ActivateNewItems()
    {
        if(GameConfigHandler.Instance.Data.ShopConfig == null)
            return;

        if(shopCooldownStart + TimeSpan.FromSeconds(GetTimeLimitedBundleCooldown()) > DateTime.UtcNow)//It's not time to start another bundle.
            return;
        
        var numTimedItemsActive = GetActiveShopItems().Count(si => si.Duration > 0);
        var numItemsToActivate = GameConfigHandler.Instance.Data.ShopConfig.TimeLimitedBundleDisplayAmount - numTimedItemsActive;
        
        Logger.InfoCh(PlayerShopLogChannel, "Shop status: active items:", numTimedItemsActive, "slots to fill:", numItemsToActivate);
        
        //Here we have some number of items we can pick!
        var somethingChanged = false;
        for (int i = 0; i < numItemsToActivate; i++)
        {
            somethingChanged |= TryActivateItem();
        }

        if (somethingChanged)
        {
            NewOffersAvailable = true;
            profile.MarkDirty();
        }
    }

    /// <summary>
    /// The list snapshot makes the scan and the saved ids come from one evaluation of the lazy
    /// query. A single unseen active special offer is enough: the flag is raised and the last-seen
    /// list is replaced with the current active special offers.
    /// </summary>
    private void CheckShopForNewItems()
    {
        var items = GetActiveShopItems().ToList();
        
        foreach (var item in items)
        {
            if (!item.IsSpecialOffer)
                continue;

            if (!lastSeenShopTemplateIds.Contains(item.Id))
            {
                NewOffersAvailable = true;
                SaveShopState(items);
                break;
            }
        }
    }
    

    private void SaveShopState(List<ShopItemTemplate> templates)
    {
        lastSeenShopTemplateIds.Clear();
        foreach (var template in templates)
        {
            if (template.IsSpecialOffer)
            {
                lastSeenShopTemplateIds.Add(template.Id);
            }
        }
    }

    /// <summary>
    /// Returns false when SelectWeighted yields null; the caller simply moves on to the next slot.
    /// </summary>
    private bool TryActivateItem()
    {
        //Use a weighted picker to choose a potential candidate.
        var potentialShopItemSelection = GameConfigHandler.Instance.Data.ShopItems
                                                          .Where(si => profile.Stats.CheckConditions(si.VisibleRequirement) && si.Duration>0 && !IsShopItemActive(si)
                                                                 // A bundle held back for an active subscription would not show, so it is not picked.
                                                                 && !si.IapChest.Where(ic => ic != null).SelectMany(ic => ic.chest.Rewards).OfType<SubscriptionReward>()
                                                                       .Any(sub => App.Instance.Profile.Subscriptions.IsSubscriptionConfigActive(sub.subscriptionConfig_id)));

        ShopItemTemplate selectedItem = GameSessionModel.SelectWeighted(potentialShopItemSelection, (template => template.Weighting));

        if (selectedItem != null)
        {
            ActivateItem(selectedItem); //Shove it in the shop.
            return true;
        }
        else
        {
            Logger.InfoCh(PlayerShopLogChannel, "Tried to activate shop item, but no valid choices were available.");
            return false;
        }
    }
    
    /// <summary>
    /// Only the id and show date are set, so the chest index stays whatever the record already
    /// holds.
    /// </summary>
    private void ActivateItem(ShopItemTemplate template)
    {
        var record = shopItemRecords.Ensure(template.Id);
        record.showDate = DateTime.UtcNow.ToBinary();
        record.shopItemId = template.Id;
        
        Logger.InfoCh(PlayerShopLogChannel, "Activated shop item", record.shopItemId, record.chestIndex, DateTime.FromBinary(record.showDate));
    }

    private ShopItemTemplate FindTemplate(string id)
    {
        return GameConfigHandler.Instance.Data.ShopItems.Find(si => si.Id == id);
    }
    
    /// <summary>
    /// Rebuilds the dictionary and drops records whose template is no longer in config. A timed
    /// record that has run out is reset to MinValue, which IsShopItemActive treats as inactive, and
    /// its chest index advances. Example: with three chests, index 0 becomes 1, and index 2 stays
    /// at 2 because of the clamp.
    /// </summary>
    private void HandleExpiredItems()
    {
        List<ShopItemRecordTO> items = shopItemRecords.Values.ToList();
        
        //Remove any records with invalid IDs.
        items.RemoveAll(record => FindTemplate(record.shopItemId) == null);

        shopItemRecords = new Dictionary<string, ShopItemRecordTO>(); //Start a new records.
        
        foreach (var record in items)
        {
            var template = FindTemplate(record.shopItemId);
            if (template.Duration > 0)
            {
                // The MinValue check skips records already reset, so a spent bundle is not
                // advanced again on each refresh.
                if (record.showDate > DateTime.MinValue.ToBinary() &&
                    DateTime.FromBinary(record.showDate) + TimeSpan.FromSeconds(template.Duration) < DateTime.UtcNow)
                {
                    //Spent bundle.
                    record.showDate = DateTime.MinValue.ToBinary(); //Mark as invalid.
                    record.chestIndex = Mathf.Clamp(record.chestIndex + 1, 0, template.IapChest.Length - 1); //Increase its level only if chests are specified
                    Logger.InfoCh(PlayerShopLogChannel, "Shop item expired. Chest index is now:", record.chestIndex, record.shopItemId);

                    //Just drop it if the bundle only has one chest
                    if (template.IapChest.Length > 1)
                    {
                        // Keeping the record carries the advanced chest index into the next time
                        // the bundle is picked.
                        shopItemRecords[record.shopItemId] = record;
                    }

                    // MaybeStartCooldown only starts a cooldown when none is running, so the first
                    // expiry in a pass sets the start time.
                    MaybeStartCooldown();
                    continue;
                }
            }

            shopItemRecords[record.shopItemId] = record;
            //Keep this item around and re-add it to the records.
        }
        
        profile.MarkDirty();
    }

    private void MaybeStartCooldown()
    {
        //Only do anything if we're not already on a cooldown
        if(shopCooldownStart + TimeSpan.FromSeconds(GetTimeLimitedBundleCooldown()) < DateTime.UtcNow)
        {
            Logger.InfoCh(PlayerShopLogChannel, "Starting shop cooldown");
            shopCooldownStart = DateTime.UtcNow;
        }
        else
        {
            Logger.InfoCh(PlayerShopLogChannel, "Cooldown already in progress, not changing cooldown.");
        }
    }

    /// <summary>
    /// A later record with a duplicate shopItemId overwrites an earlier one.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        /* Load cooldown */
        shopCooldownStart = DateTime.FromBinary(userProfile.ShopCooldownStart);
        Logger.InfoCh(PlayerShopLogChannel, "Shop loaded. cooldown started at:", shopCooldownStart);

        /* Load records*/
        shopItemRecords = new Dictionary<string, ShopItemRecordTO>();
        foreach (ShopItemRecordTO record in userProfile.ShopItemRecords)
        {
            shopItemRecords[record.shopItemId] = record;
            
            Logger.InfoCh(PlayerShopLogChannel, "id", record.shopItemId, "show date", DateTime.FromBinary(record.showDate), "chest index", record.chestIndex);
        }

        LoadShopCache();
    }

    /// <summary>
    /// A missing or empty file leaves the list empty. A read or parse exception is only logged, so
    /// every active special offer then counts as unseen.
    /// </summary>
    private void LoadShopCache()
    {
        lastSeenShopTemplateIds = new List<string>();

        string path = Application.persistentDataPath + PlayerShopCacheFilename;
        
        try
        {
            if (!File.Exists(path))
                return;

            string importedJson = File.ReadAllText(path);

            if (string.IsNullOrEmpty(importedJson))
                return;

            var lastLoaded = JsonReader.Deserialize<string[]>(importedJson);
            lastSeenShopTemplateIds.AddRange(lastLoaded);
        }
        catch (Exception e)
        {
            Logger.WarnCh(PlayerShopLogChannel, "Exception when reading from shop cache:", e.Message);
        }
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        /* Save cooldown */
        userProfile.ShopCooldownStart = shopCooldownStart.ToBinary();
        
        /* Save records*/
        userProfile.ShopItemRecords = shopItemRecords.Values.ToArray();


        SaveShopCache();
    }

    /// <summary>
    /// A failed write is only logged, so the next load reads whatever the file held before.
    /// </summary>
    private void SaveShopCache()
    {
        try
        {
            string json = JsonWriter.Serialize(lastSeenShopTemplateIds);
            string path = Application.persistentDataPath + PlayerShopCacheFilename;
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            Logger.WarnCh(PlayerShopLogChannel, "Exception when saving shop cache:", e.Message);
        }
    }

    /// <summary>
    /// With no record this returns MinValue; a record reset by expiry yields MinValue plus the
    /// duration.
    /// </summary>
    public DateTime GetExpiryTime(ShopItemTemplate shopItem)
    {
        if (shopItemRecords.TryGetValue(shopItem.Id, out var record))
        {
            return DateTime.FromBinary(record.showDate) + TimeSpan.FromSeconds(shopItem.Duration);
        }

        return DateTime.MinValue;
    }
    
    /// <summary>
    /// Example: a record index of 4 on a two-chest item clamps to slot 1, and an item with no
    /// record uses slot 0. A null slot is logged and returned as null.
    /// </summary>
    public InAppPurchaseChestTemplate GetIapChestTemplate(ShopItemTemplate shopItem)
    {
        if (shopItem.IapChest == null || shopItem.IapChest.Length == 0)
            return null;
        
        int chestIndex = 0;
        //Determine the level of the shop
        if (shopItemRecords.TryGetValue(shopItem.Id, out var record))
        {
            chestIndex = Mathf.Clamp(record.chestIndex, 0, shopItem.IapChest.Length-1);
        }
        
        var iapChestTemplate = shopItem.IapChest[chestIndex];
        if (iapChestTemplate == null)
        {
            Logger.ErrorCh(PlayerShopLogChannel, 29, "Shop item had null IapChest entry in slot:", chestIndex, shopItem.Id);
        }

        return iapChestTemplate;
    }

    /// <summary>
    /// The subscription check comes first, so even a permanent item reads as inactive while one of
    /// its subscriptions is active. A timed item without a record is never active.
    /// </summary>
    private bool IsShopItemActive(ShopItemTemplate template)
    {
        /* Not to offer bundles that already have an active subscription */
        var subscriptionRewards = template.IapChest.Where(ic => ic != null).SelectMany(ic => ic.chest.Rewards).OfType<SubscriptionReward>();
        if (subscriptionRewards.Any())
        {
            if (subscriptionRewards.Any(sub => App.Instance.Profile.Subscriptions.IsSubscriptionConfigActive(sub.subscriptionConfig_id)))
            {
                return false;
            }
        }

        if (template.Duration <= 0)
            return true; //Active items are always active.
        
        if (shopItemRecords.TryGetValue(template.Id, out var record))
        {
            return DateTime.FromBinary(record.showDate) + TimeSpan.FromSeconds(template.Duration) > DateTime.UtcNow;
        }

        return false;
    }
    
    /// <summary>
    /// The query is lazy, so each enumeration rechecks visibility and activity against the current
    /// records and clock.
    /// </summary>
    public IEnumerable<ShopItemTemplate> GetActiveShopItems()
    {
        return GameConfigHandler.Instance.Data.ShopItems.Where(
            si => profile.Stats.CheckConditions(si.VisibleRequirement)
               && IsShopItemActive(si));
    }

}
