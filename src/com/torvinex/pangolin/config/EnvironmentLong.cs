/*
 * Pairs a 64-bit value with an environment name and group, read and written under keys 1 to 3 with
 * unknown keys skipped. Write leaves out empty strings and a zero value; for example, value 0 with
 * only environment set produces just key 1, and a reader starting from a new instance sees value 0
 * again.
 */
using raksha;
using System.Linq;


namespace com.torvinex.pangolin.config {
  public class EnvironmentLong : RakshaItem {

    [System.ComponentModel.DefaultValueAttribute("")]
    public string environment = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string envGroup = string.Empty;

    [System.ComponentModel.DefaultValueAttribute(0L)]
    public long value;

    public EnvironmentLong() {}
    public EnvironmentLong(RakshaRoot root) : base(root) {}

    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        environment = _input.ReadString();
        break;
      case 2:
        envGroup = _input.ReadString();
        break;
      case 3:
        value = _input.ReadLong();
        break;
      default:
        _input.Skip();
        break;
      }
    }

    public override void Write(ProtoOutput _output) {
      if(!string.IsNullOrEmpty(environment)) {
        _output.Write((uint)1, environment);
      }
      if(!string.IsNullOrEmpty(envGroup)) {
        _output.Write((uint)2, envGroup);
      }
      if(value != 0L) {
        _output.Write((uint)3, value);
      }
    }

  }




}
