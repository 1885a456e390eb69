/*
 * Names a feature and whether it is on, read and written under keys 1 and 2 with other keys
 * skipped. Write always emits id but emits enabled only when true, so a missing key 2 reads back
 * as false.
 */
using raksha;
using System.Linq;


namespace com.torvinex.pangolin.config {
  public class FeatureFlag : RakshaItem {

    

    public string id = string.Empty;

    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool enabled;

    public FeatureFlag() {}
    public FeatureFlag(RakshaRoot root) : base(root) {}

    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        id = _input.ReadString();
        break;
      case 2:
        enabled = _input.ReadBool();
        break;
      default:
        _input.Skip();
        break;
      }
    }

    public override void Write(ProtoOutput _output) {
      _output.Write((uint)1, id);
      if(enabled) {
        _output.Write((uint)2, enabled);
      }
    }

  }




}
