/// <summary>
/// Test outcomes ordered from CritFail at 0 up to CritSuccess at 3.
/// </summary>
public enum CriticalTestResult
{
  CritFail,
  Fail,
  Success,
  CritSuccess,
}
