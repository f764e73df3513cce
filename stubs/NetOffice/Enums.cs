// Stands in for the enums of NetOffice (the .NET wrapper of Office's COM automation) that are
// used here: NetOffice.OfficeApi.Enums.MsoTriState and NetOffice.WordApi.Enums, with Office's
// values.
namespace NetOffice.OfficeApi.Enums
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}

namespace NetOffice.WordApi.Enums
{
    public enum WdInformation
    {
        wdActiveEndPageNumber = 3,
    }

    public enum WdGoToItem
    {
        wdGoToBookmark = -1,
        wdGoToPage = 1,
    }

    public enum WdGoToDirection
    {
        wdGoToNext = 2,
        wdGoToPrevious = 3,
    }

    public enum WdStatistic
    {
        wdStatisticPages = 2,
    }
}
