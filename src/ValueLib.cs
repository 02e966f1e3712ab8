/// <summary>
/// Wrap-around stepping for float and int values within an inclusive range.
/// </summary>
public class ValueLib
{
  //循環
  public static float cycric(float baseValue, float addValue, float startValue, float endValue)
  {
    // Overshoot jumps straight to the other end rather than carrying the remainder: base 9, add 3,
    // range 0 to 10 gives 0, not 1, and 0 minus 1 gives 10.
    baseValue += addValue;
    if (baseValue > endValue)
    {
      baseValue = startValue;
    }
    else if (baseValue < startValue)
    {
      baseValue = endValue;
    }
    return baseValue;
  }
  public static int cycric(int baseValue, int addValue, int startValue, int endValue)
  {
    baseValue += addValue;
    if (baseValue > endValue)
    {
      baseValue = startValue;
    }
    else if (baseValue < startValue)
    {
      baseValue = endValue;
    }
    return baseValue;
  }
}
