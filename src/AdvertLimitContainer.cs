/// <summary>
/// The six operators pair up as opposites: lt/ge, gt/le, eq/ne.
/// </summary>
public enum AdvertLimitCompareType
{
    lt, //Less than (<)
    gt, //Greater than (>)
    le, //Less than or equal (<=)
    ge, //Greater than or equal (>=)
    eq, //Equal to (==)
    ne  //Not Equal to (!=)
};

public enum AdvertLimitType
{
    timeout, 
    timeWindowBlock,
};
