/*
 * Holds five achievement id strings as compile-time constants in one static class, which code
 * reads by name and never instantiates.
 */
using UnityEngine;

public static class GalvodorConstants
{
    public const string achievement_test5 = "ACHIEVEMENT_TEST5_ID";
    public const string achievement_test = "ACHIEVEMENT_TEST_ID";
    public const string achievement_test2 = "ACHIEVEMENT_TEST2_ID";
    public const string achievement_test3 = "ACHIEVEMENT_TEST3_ID";
    public const string achievement_test4 = "ACHIEVEMENT_TEST4_ID";
}
