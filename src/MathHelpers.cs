using UnityEngine;

/// <summary>
/// A series of helper functions for math
/// </summary>
public static class MathHelpers
{
    /// <summary>
    /// Gets the number of digits in a given integer, useful for base 10 display
    /// </summary>
    /// <param name="number">the number to check</param>
    /// <returns></returns>
    public static int GetNumberOfDigits(this int number)
    {
        // The do-while counts zero as one digit, so 0 gives 1, 7 gives 1 and -123 gives 3.
        int num = Mathf.Abs(number);
        int digitCount = 0;
        do
        {
            digitCount++;
            num /= 10;
        }
        while (num >= 1);

        return digitCount;
    }
}
