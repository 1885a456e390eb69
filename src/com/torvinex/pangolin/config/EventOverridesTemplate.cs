using raksha;
using System.Linq;
using com.torvinex.sharedlang;


namespace com.torvinex.pangolin.config {
  /// <summary>
  /// Visual and flow overrides for an event. Key numbers do not follow declaration order:
  /// ExternalLinkUrl is 13 and the flows are 14 and 15. Reordering fields is harmless, but
  /// renumbering a key breaks stored data.
  /// </summary>
  public class EventOverridesTemplate : RakshaItem {

    

    public string id = string.Empty;

    /// <summary>
    /// Override strings are dropped when null or empty. An empty value therefore cannot be stored
    /// as an explicit "clear"; it reads back the same as unset.
    /// </summary>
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

    /// <summary>
    /// Background image of the event like the type of the character in the event story. It occurs in the hangar only.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string BackgroundImage = string.Empty;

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
    /// A sprite added on the mission item in the mission screen, usually looks like an image added on top of the mission item in the mission
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string MissionStampSprite = string.Empty;

    /// <summary>
    /// Null means no intro flow. The key is then left out and reads back as null.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(null)]
    public OnboardingFlowTemplate IntroFlow;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public OnboardingFlowTemplate OutroFlow;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string ExternalLinkUrl = string.Empty;

    public EventOverridesTemplate() {}
    public EventOverridesTemplate(RakshaRoot root) : base(root) {}

    /// <summary>
    /// Unknown keys are skipped. Absent keys keep the string.Empty or null initializers.
    /// </summary>
    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        id = _input.ReadString();
        break;
      case 2:
        PickupCurrency_General = _input.ReadString();
        break;
      case 3:
        PickupCurrency1 = _input.ReadString();
        break;
      case 4:
        PickupCurrency2 = _input.ReadString();
        break;
      case 5:
        PickupCurrency3 = _input.ReadString();
        break;
      case 6:
        EventVehiclePrefab = _input.ReadString();
        break;
      case 7:
        EventBigVehiclePrefab = _input.ReadString();
        break;
      case 8:
        BackgroundImage = _input.ReadString();
        break;
      case 9:
        CharacterSprite = _input.ReadString();
        break;
      case 10:
        CharacterBgSprite = _input.ReadString();
        break;
      case 11:
        VehicleSprite = _input.ReadString();
        break;
      case 12:
        MissionStampSprite = _input.ReadString();
        break;
      case 13:
        ExternalLinkUrl = _input.ReadString();
        break;
      case 14:
        IntroFlow = (OnboardingFlowTemplate)_input.ReadObject(typeof(OnboardingFlowTemplate));
        break;
      case 15:
        OutroFlow = (OnboardingFlowTemplate)_input.ReadObject(typeof(OnboardingFlowTemplate));
        break;
      default:
        _input.Skip();
        break;
      }
    }

    /// <summary>
    /// Both null and empty strings are dropped, so either one reads back as string.Empty.
    /// </summary>
    public override void Write(ProtoOutput _output) {
      // id is written unconditionally, so every record carries key 1.
      _output.Write((uint)1, id);
      if(!string.IsNullOrEmpty(PickupCurrency_General)) {
        _output.Write((uint)2, PickupCurrency_General);
      }
      if(!string.IsNullOrEmpty(PickupCurrency1)) {
        _output.Write((uint)3, PickupCurrency1);
      }
      if(!string.IsNullOrEmpty(PickupCurrency2)) {
        _output.Write((uint)4, PickupCurrency2);
      }
      if(!string.IsNullOrEmpty(PickupCurrency3)) {
        _output.Write((uint)5, PickupCurrency3);
      }
      if(!string.IsNullOrEmpty(EventVehiclePrefab)) {
        _output.Write((uint)6, EventVehiclePrefab);
      }
      if(!string.IsNullOrEmpty(EventBigVehiclePrefab)) {
        _output.Write((uint)7, EventBigVehiclePrefab);
      }
      if(!string.IsNullOrEmpty(BackgroundImage)) {
        _output.Write((uint)8, BackgroundImage);
      }
      if(!string.IsNullOrEmpty(CharacterSprite)) {
        _output.Write((uint)9, CharacterSprite);
      }
      if(!string.IsNullOrEmpty(CharacterBgSprite)) {
        _output.Write((uint)10, CharacterBgSprite);
      }
      if(!string.IsNullOrEmpty(VehicleSprite)) {
        _output.Write((uint)11, VehicleSprite);
      }
      if(!string.IsNullOrEmpty(MissionStampSprite)) {
        _output.Write((uint)12, MissionStampSprite);
      }
      if(!string.IsNullOrEmpty(ExternalLinkUrl)) {
        _output.Write((uint)13, ExternalLinkUrl);
      }
      if(IntroFlow != null) {
        _output.Write((uint)14, IntroFlow, true);
      }
      if(OutroFlow != null) {
        _output.Write((uint)15, OutroFlow, true);
      }
    }

  }




}
