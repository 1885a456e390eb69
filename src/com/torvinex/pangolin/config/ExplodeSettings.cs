/*
 * Holds range, damage and a minimum and maximum delay for an explosion and serialises them under
 * keys 1 to 4, skipping other keys. Write omits each field while it equals its initial value, so a
 * default instance writes nothing.
 */
using raksha;
using System;
using System.Linq;


namespace com.torvinex.pangolin.config {
  public class ExplodeSettings : RakshaItem {

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float Range;

    [System.ComponentModel.DefaultValueAttribute(0f)]
    public float Damage;

    [System.ComponentModel.DefaultValueAttribute(3)]
    public int MinDelayDamage = 3;

    [System.ComponentModel.DefaultValueAttribute(10)]
    public int MaxDelayDamage = 10;

    public ExplodeSettings() {}
    public ExplodeSettings(RakshaRoot root) : base(root) {}

    protected override void ReadKey(int _key, ProtoInput _input) {
      switch(_key) {
      case 1:
        Range = _input.ReadFloat();
        break;
      case 2:
        Damage = _input.ReadFloat();
        break;
      case 3:
        MinDelayDamage = _input.ReadIntZ();
        break;
      case 4:
        MaxDelayDamage = _input.ReadIntZ();
        break;
      default:
        _input.Skip();
        break;
      }
    }

    public override void Write(ProtoOutput _output) {
      if(Range != 0f) {
        _output.Write((uint)1, Range);
      }
      if(Damage != 0f) {
        _output.Write((uint)2, Damage);
      }
      // The delays use the Z read and write variants on both sides and default to 3 and 10; for
      // example, MinDelayDamage 5 is written under key 3 while MaxDelayDamage 10 is left out and
      // restored from the initializer.
      if(MinDelayDamage != 3) {
        _output.WriteZ((uint)3, MinDelayDamage);
      }
      if(MaxDelayDamage != 10) {
        _output.WriteZ((uint)4, MaxDelayDamage);
      }
    }

  }




}
