/*
 * Pairs a boolean value with an environment name and an environment group and serialises the three
 * fields under keys 1 to 3. ReadKey skips any other key, and Write omits empty strings and a false
 * value, so a new instance reading the output gets empty strings and false for whatever was left
 * out.
 */
using raksha;
using System.Linq;


namespace com.torvinex.pangolin.config {
  public class EnvironmentBool : RakshaItem {

    [System.ComponentModel.DefaultValueAttribute("")]
    public string environment = string.Empty;

    [System.ComponentModel.DefaultValueAttribute("")]
    public string envGroup = string.Empty;

    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool value;

    public EnvironmentBool() {}
    public EnvironmentBool(RakshaRoot root) : base(root) {}

    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        environment = _input.ReadString();
        break;
      case 2:
        envGroup = _input.ReadString();
        break;
      case 3:
        value = _input.ReadBool();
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
      if(value) {
        _output.Write((uint)3, value);
      }
    }

  }




}
