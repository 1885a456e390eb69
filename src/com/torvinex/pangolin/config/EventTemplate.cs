/*
 * Describes one timed event: display texts, four timestamps, ordered missions, reward overrides,
 * hangar sprites, intro and outro flows and pickup currencies. These fields are serialised by key
 * through ReadKey and Write. Text fields store only translation ids; the matching properties look
 * each one up in the LangConfig database when read, and EventMissions resolves its id list through
 * GameConfig on first use. JsonIgnore keeps these computed properties out of JSON, so only the id
 * fields are serialised there. Write omits fields that hold their initial values, except id and
 * EventMissions_id, which are always written.
 */
using raksha;
using System.Linq;
using com.torvinex.sharedlang;


namespace com.torvinex.pangolin.config {
  public class EventTemplate : RakshaItem {

    

    public string id = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string Name_id = string.Empty;

    /// <summary>
    /// Not cached: each read performs a fresh lookup with whatever Name_id holds at that moment, so
    /// a changed id takes effect on the next access.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public Translation Name {
      get {
        return GetDb<LangConfig>().GetTranslationById(Name_id);
      }
    }

    [System.ComponentModel.DefaultValueAttribute("")]
    public string Desc_id = string.Empty;

    /// <summary>
    /// Resolved the same way as Name, from Desc_id.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public Translation Desc {
      get {
        return GetDb<LangConfig>().GetTranslationById(Desc_id);
      }
    }

    /// <summary>
    /// Property that refers to the ShowDate of the event, when the event will be shown on gameplay as the event page. 
    /// Should be active until EndDate and after showdate.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0L)]
    public long ShowDate;

    /// <summary>
    /// Start date of the event - important 
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0L)]
    public long StartDate;

    /// <summary>
    /// End Date is the date when the event will be ended all missions will be over.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0L)]
    public long EndDate;

    /// <summary>
    /// Hide date is the date when event should be completely hiddens from gameplay and from list
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0L)]
    public long HideDate;

    /// <summary>
    /// Initialised to Sequence to match the attribute; Write tests against Sequence, so only other
    /// mission types are stored under key 9.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(EventMissionType.Sequence)]
    public EventMissionType MissionType = EventMissionType.Sequence;

    /// <summary>
    /// Cache for EventMissions; null means the ids have not yet been resolved.
    /// </summary>
    private MissionTemplate[] _EventMissions;

    /// <summary>
    /// The serialised form of the mission list: ReadKey fills it from key 10 and Write always emits
    /// it, while the MissionTemplate objects are derived from it.
    /// </summary>
    public string[] EventMissions_id = new string[0];

    [JsonFx.Json.JsonIgnore]
    public MissionTemplate[] EventMissions {
      // Resolves EventMissions_id through GameConfig only while the cache is null; after that,
      // reads return the cached array as it stands.
      get {
        if(_EventMissions == null) {
          _EventMissions = GetDb<GameConfig>().GetMissionDatabaseList(EventMissions_id);
        }
        return _EventMissions;
      }
      // Keeps both representations in step: the ids are rebuilt from each template's id via
      // _GetListIds and the given array becomes the cache, so a later Write emits exactly these
      // missions.
      set {
        EventMissions_id = _GetListIds<MissionTemplate>(value, (MissionTemplate o) => o.id);
        _EventMissions = value;
      }
    }

    public RewardWeightingOverride[] RewardWeightingOverrides = new RewardWeightingOverride[0];

    [System.ComponentModel.DefaultValueAttribute("")]
    public string Image = string.Empty;

    /// <summary>
    /// Defaults to false, so Write stores key 13 only for an enabled event.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool Enabled;

    [System.ComponentModel.DefaultValueAttribute(0)]
    public int MinPlayerLevel;

    /// <summary>
    /// Sprite for the character in the hangar, exists until changed with other event. 
    /// It's name has to be the following: sprite + character + nameOfSprite like spriteCharacterEarth_04
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string CharacterSprite = string.Empty;

    /// <summary>
    /// Character's background sprite for hangar scene, exists until changed with other event.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string CharacterBgSprite = string.Empty;

    /// <summary>
    /// Changes the sprite of the vehicle in the hangar screen. 
    /// Its actually sprite of the vehicle exists as object.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string VehicleSprite = string.Empty;

    /// <summary>
    /// Defaults to true; Write stores key 18 only when this is false, and a reader that never sees
    /// that key keeps true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool MustGoOnlineToStart = true;

    /// <summary>
    /// A sprite added on the mission item in the mission screen, usually this sprite looks like a sticker added on top of the mission item.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string MissionStampSprite = string.Empty;

    /// <summary>
    /// Holds only the translation id; the text comes from the AllMissionsCompleted property below.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string AllMissionsCompleted_id = string.Empty;

    [JsonFx.Json.JsonIgnore]
    public Translation AllMissionsCompleted {
      get {
        return GetDb<LangConfig>().GetTranslationById(AllMissionsCompleted_id);
      }
    }

    [System.ComponentModel.DefaultValueAttribute("")]
    public string EventEnded_id = string.Empty;

    /// <summary>
    /// Like the other translation properties, returns a fresh lookup on every read and is excluded
    /// from JSON.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public Translation EventEnded {
      get {
        return GetDb<LangConfig>().GetTranslationById(EventEnded_id);
      }
    }

    [System.ComponentModel.DefaultValueAttribute(null)]
    public OnboardingFlowTemplate IntroFlow;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public OnboardingFlowTemplate OutroFlow;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string PickupCurrency_General = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string PickupCurrency1 = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string PickupCurrency2 = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string PickupCurrency3 = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string EventVehiclePrefab = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string EventBigVehiclePrefab = string.Empty;

    public EventTemplate() {}
    public EventTemplate(RakshaRoot root) : base(root) {}

    /// <summary>
    /// Key 8 has no case and is skipped along with any unknown key. Every case overwrites its field
    /// outright, so a key seen twice keeps its last value.
    /// </summary>
    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        id = _input.ReadString();
        break;
      case 2:
        Name_id = _input.ReadString();
        break;
      case 3:
        Desc_id = _input.ReadString();
        break;
      case 4:
        ShowDate = _input.ReadLong();
        break;
      case 5:
        StartDate = _input.ReadLong();
        break;
      case 6:
        EndDate = _input.ReadLong();
        break;
      case 7:
        HideDate = _input.ReadLong();
        break;
      case 9:
        // The enum is carried as an unsigned integer; Write uses the matching uint cast.
        MissionType = (EventMissionType)_input.ReadUint();
        break;
      case 10:
        // Only the ids are replaced here; the _EventMissions cache is left as it is.
        EventMissions_id = _input.ReadStrings();
        break;
      case 11:
        RewardWeightingOverrides = (RewardWeightingOverride[])_input.ReadObjects(typeof(RewardWeightingOverride));
        break;
      case 12:
        Image = _input.ReadString();
        break;
      case 13:
        Enabled = _input.ReadBool();
        break;
      case 14:
        MinPlayerLevel = _input.ReadInt();
        break;
      case 15:
        CharacterSprite = _input.ReadString();
        break;
      case 16:
        CharacterBgSprite = _input.ReadString();
        break;
      case 17:
        VehicleSprite = _input.ReadString();
        break;
      case 18:
        MustGoOnlineToStart = _input.ReadBool();
        break;
      case 19:
        MissionStampSprite = _input.ReadString();
        break;
      case 20:
        AllMissionsCompleted_id = _input.ReadString();
        break;
      case 21:
        EventEnded_id = _input.ReadString();
        break;
      case 22:
        IntroFlow = (OnboardingFlowTemplate)_input.ReadObject(typeof(OnboardingFlowTemplate));
        break;
      case 23:
        OutroFlow = (OnboardingFlowTemplate)_input.ReadObject(typeof(OnboardingFlowTemplate));
        break;
      case 24:
        PickupCurrency_General = _input.ReadString();
        break;
      case 25:
        PickupCurrency1 = _input.ReadString();
        break;
      case 26:
        PickupCurrency2 = _input.ReadString();
        break;
      case 27:
        PickupCurrency3 = _input.ReadString();
        break;
      case 28:
        EventVehiclePrefab = _input.ReadString();
        break;
      case 29:
        EventBigVehiclePrefab = _input.ReadString();
        break;
      default:
        _input.Skip();
        break;
      }
    }

    /// <summary>
    /// Emits keys in ascending order from 1 to 29, skipping 8. Dates and counts are omitted when
    /// zero, strings when null or empty, objects when null, and flags when equal to their initial
    /// values.
    /// </summary>
    public override void Write(ProtoOutput _output) {
      _output.Write((uint)1, id);
      if(!string.IsNullOrEmpty(Name_id)) {
        _output.Write((uint)2, Name_id);
      }
      if(!string.IsNullOrEmpty(Desc_id)) {
        _output.Write((uint)3, Desc_id);
      }
      // Example: an event with ShowDate 0 and StartDate set writes only key 5 of the two, and
      // reading it back leaves ShowDate at 0.
      if(ShowDate != 0L) {
        _output.Write((uint)4, ShowDate);
      }
      if(StartDate != 0L) {
        _output.Write((uint)5, StartDate);
      }
      if(EndDate != 0L) {
        _output.Write((uint)6, EndDate);
      }
      if(HideDate != 0L) {
        _output.Write((uint)7, HideDate);
      }
      if(MissionType != EventMissionType.Sequence) {
        _output.Write((uint)9, (uint)MissionType);
      }
      // Written unconditionally, unlike the other arrays, which are guarded by a null check.
      _output.Write((uint)10, EventMissions_id);
      if(RewardWeightingOverrides != null) {
        _output.Write((uint)11, RewardWeightingOverrides);
      }
      if(!string.IsNullOrEmpty(Image)) {
        _output.Write((uint)12, Image);
      }
      if(Enabled) {
        _output.Write((uint)13, Enabled);
      }
      if(MinPlayerLevel != 0) {
        _output.Write((uint)14, MinPlayerLevel);
      }
      if(!string.IsNullOrEmpty(CharacterSprite)) {
        _output.Write((uint)15, CharacterSprite);
      }
      if(!string.IsNullOrEmpty(CharacterBgSprite)) {
        _output.Write((uint)16, CharacterBgSprite);
      }
      if(!string.IsNullOrEmpty(VehicleSprite)) {
        _output.Write((uint)17, VehicleSprite);
      }
      if(!MustGoOnlineToStart) {
        _output.Write((uint)18, MustGoOnlineToStart);
      }
      if(!string.IsNullOrEmpty(MissionStampSprite)) {
        _output.Write((uint)19, MissionStampSprite);
      }
      if(!string.IsNullOrEmpty(AllMissionsCompleted_id)) {
        _output.Write((uint)20, AllMissionsCompleted_id);
      }
      if(!string.IsNullOrEmpty(EventEnded_id)) {
        _output.Write((uint)21, EventEnded_id);
      }
      if(IntroFlow != null) {
        _output.Write((uint)22, IntroFlow, true);
      }
      if(OutroFlow != null) {
        _output.Write((uint)23, OutroFlow, true);
      }
      if(!string.IsNullOrEmpty(PickupCurrency_General)) {
        _output.Write((uint)24, PickupCurrency_General);
      }
      if(!string.IsNullOrEmpty(PickupCurrency1)) {
        _output.Write((uint)25, PickupCurrency1);
      }
      if(!string.IsNullOrEmpty(PickupCurrency2)) {
        _output.Write((uint)26, PickupCurrency2);
      }
      if(!string.IsNullOrEmpty(PickupCurrency3)) {
        _output.Write((uint)27, PickupCurrency3);
      }
      if(!string.IsNullOrEmpty(EventVehiclePrefab)) {
        _output.Write((uint)28, EventVehiclePrefab);
      }
      if(!string.IsNullOrEmpty(EventBigVehiclePrefab)) {
        _output.Write((uint)29, EventBigVehiclePrefab);
      }
    }

  }




}
