/// <summary>
/// EvadeDimN has value N+2 and BlockDimN has value N+10, e.g. BlockDim1 is 11.
/// </summary>
public enum EffectLink
{
  None,
  Inspire,
  Cover,
  EvadeDim1,
  EvadeDim2,
  EvadeDim3,
  EvadeDim4,
  EvadeDim5,
  EvadeDim6,
  EvadeDim7,
  EvadeDim8,
  BlockDim1,
  BlockDim2,
  BlockDim3,
  BlockDim4,
  BlockDim5,
  BlockDim6,
  BlockDim7,
  BlockDim8,
  Intervene,
  Guarded,
  Defender,
  Defended,
  Skill1,
  Skill2,
  Skill3,
  Skill4,
  Obstacle,
}
