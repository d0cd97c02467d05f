/// <summary>
/// Blood kinds. RedBlood is zero, so it is the default when no value is set.
/// </summary>
public enum BloodType
{
  RedBlood,
  YellowBlood,
  GreenBlood,
  OrangeBlood,
  BlueBlood,
  Dust,
  CrystalFragments,
  Sparks,
  Spectral,
  Gas,
  NoBlood,
  BoneFragments,
  BlackOoze,
}
