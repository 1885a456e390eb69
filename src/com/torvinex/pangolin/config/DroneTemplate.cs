/*
 * Holds one drone's configuration record and converts it to and from a keyed binary stream through
 * ProtoInput and ProtoOutput. ReadKey is called with each key found in the input and assigns the
 * matching field, while unrecognised keys are skipped so the rest of the stream still parses.
 * Write always emits id, and emits every other field only when it differs from its initial value.
 * A reader that starts from a new instance therefore gets those same values back for anything
 * omitted. The key numbers in ReadKey and Write must match pair by pair.
 */
using raksha;
using System.Linq;
using com.torvinex.sharedlang;


namespace com.torvinex.pangolin.config {
  public class DroneTemplate : RakshaItem {

    

    /// <summary>
    /// Identifier of the record; unlike the other fields it has no default attribute, and Write
    /// emits it even when empty.
    /// </summary>
    public string id = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string name = string.Empty;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public Resource unlock_cost;

    /// <summary>
    /// Starts as an empty array rather than null, so code iterating it needs no null check until
    /// ReadKey or a caller replaces it.
    /// </summary>
    public WeaponHardpointItem[] weaponHardpoints = new WeaponHardpointItem[0];

    /// <summary>
    /// The attribute, the initializer and the literal compared in Write all hold the same path, so
    /// changing one without the others makes Write store or drop key 6 differently from what a
    /// reader assumes.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("Sprites/Explosions/DroneExplosion_01")]
    public string explosionPrefab = "Sprites/Explosions/DroneExplosion_01";

    [System.ComponentModel.DefaultValueAttribute("")]
    public string prefab = string.Empty;

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float worldSize;

    public UpgradeItem[] upgradeOptions = new UpgradeItem[0];

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float horizontalOffset;

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float duration;

    /// <summary>
    /// Defaults to true, so Write stores key 15 only when this is false.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool permanent = true;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public VehicleUnlockRequirementOtherVehicle requireOtherVehicle;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public VehicleUnlockRequirementPlayerLevel requirePlayerLevel;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public VehicleUnlockRequirementStat requireStat;

    /// <summary>
    /// Has no initializer, so it starts at the enum's zero value, which is exactly the value Write
    /// compares against before storing key 19.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(DronePlacementType.Linear)]
    public DronePlacementType placementType;

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float verticalOffset;

    public ColorTemplate[] colors = new ColorTemplate[0];

    [System.ComponentModel.DefaultValueAttribute(null)]
    public DroneChargeSystem droneChargeSystem;

    [System.ComponentModel.DefaultValueAttribute(null)]
    public DroneBuffSystem droneBuffSystem;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string blurryImage = string.Empty;

    public DroneTemplate() {}
    public DroneTemplate(RakshaRoot root) : base(root) {}

    /// <summary>
    /// Dispatches one key from the input to its field; keys 3, 7, 8 and 10 have no case and, like
    /// any other unknown key, go to Skip. Each case replaces the whole field, so a repeated key
    /// keeps the last value read.
    /// </summary>
    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        id = _input.ReadString();
        break;
      case 2:
        name = _input.ReadString();
        break;
      case 4:
        unlock_cost = (Resource)_input.ReadObject(typeof(Resource));
        break;
      case 5:
        weaponHardpoints = (WeaponHardpointItem[])_input.ReadObjects(typeof(WeaponHardpointItem));
        break;
      case 6:
        explosionPrefab = _input.ReadString();
        break;
      case 9:
        prefab = _input.ReadString();
        break;
      case 11:
        worldSize = _input.ReadFloat();
        break;
      case 12:
        upgradeOptions = (UpgradeItem[])_input.ReadObjects(typeof(UpgradeItem));
        break;
      case 13:
        horizontalOffset = _input.ReadFloat();
        break;
      case 14:
        duration = _input.ReadFloat();
        break;
      case 15:
        permanent = _input.ReadBool();
        break;
      case 16:
        requireOtherVehicle = (VehicleUnlockRequirementOtherVehicle)_input.ReadObject(typeof(VehicleUnlockRequirementOtherVehicle));
        break;
      case 17:
        requirePlayerLevel = (VehicleUnlockRequirementPlayerLevel)_input.ReadObject(typeof(VehicleUnlockRequirementPlayerLevel));
        break;
      case 18:
        requireStat = (VehicleUnlockRequirementStat)_input.ReadObject(typeof(VehicleUnlockRequirementStat));
        break;
      case 19:
        // The enum travels as an unsigned integer: ReadUint here and a uint cast in Write.
        placementType = (DronePlacementType)_input.ReadUint();
        break;
      case 20:
        verticalOffset = _input.ReadFloat();
        break;
      case 21:
        colors = (ColorTemplate[])_input.ReadObjects(typeof(ColorTemplate));
        break;
      case 22:
        droneChargeSystem = (DroneChargeSystem)_input.ReadObject(typeof(DroneChargeSystem));
        break;
      case 23:
        droneBuffSystem = (DroneBuffSystem)_input.ReadObject(typeof(DroneBuffSystem));
        break;
      case 24:
        blurryImage = _input.ReadString();
        break;
      default:
        _input.Skip();
        break;
      }
    }

    /// <summary>
    /// Writes fields in ascending key order. Reference fields and arrays are written whenever they
    /// are non-null, while strings are omitted when null or empty and numbers when zero.
    /// </summary>
    public override void Write(ProtoOutput _output) {
      _output.Write((uint)1, id);
      if(!string.IsNullOrEmpty(name)) {
        _output.Write((uint)2, name);
      }
      if(unlock_cost != null) {
        _output.Write((uint)4, unlock_cost, true);
      }
      if(weaponHardpoints != null) {
        _output.Write((uint)5, weaponHardpoints);
      }
      // Example: with the initial path nothing is written for key 6, but any other path, including
      // an empty string, is written.
      if(explosionPrefab != "Sprites/Explosions/DroneExplosion_01") {
        _output.Write((uint)6, explosionPrefab);
      }
      if(!string.IsNullOrEmpty(prefab)) {
        _output.Write((uint)9, prefab);
      }
      if(worldSize != 0f) {
        _output.Write((uint)11, worldSize);
      }
      if(upgradeOptions != null) {
        _output.Write((uint)12, upgradeOptions);
      }
      if(horizontalOffset != 0f) {
        _output.Write((uint)13, horizontalOffset);
      }
      if(duration != 0f) {
        _output.Write((uint)14, duration);
      }
      if(!permanent) {
        _output.Write((uint)15, permanent);
      }
      if(requireOtherVehicle != null) {
        _output.Write((uint)16, requireOtherVehicle, true);
      }
      if(requirePlayerLevel != null) {
        _output.Write((uint)17, requirePlayerLevel, true);
      }
      if(requireStat != null) {
        _output.Write((uint)18, requireStat, true);
      }
      if(placementType != default(DronePlacementType)) {
        _output.Write((uint)19, (uint)placementType);
      }
      if(verticalOffset != 0f) {
        _output.Write((uint)20, verticalOffset);
      }
      if(colors != null) {
        _output.Write((uint)21, colors);
      }
      if(droneChargeSystem != null) {
        _output.Write((uint)22, droneChargeSystem, true);
      }
      if(droneBuffSystem != null) {
        _output.Write((uint)23, droneBuffSystem, true);
      }
      if(!string.IsNullOrEmpty(blurryImage)) {
        _output.Write((uint)24, blurryImage);
      }
    }

  }




}
